namespace EvmeDex
{
	using System.Collections.Generic;

	/// <summary>
	/// Defines a static class for providing built-in customized orders of distinguished name attributes.
	/// </summary>
	public static class DnAttributesOrdering
	{
		/// <summary>
		/// Defines an order of attributes commonly used by Kontur's certification authorities.
		/// </summary>
		public static readonly List<Oid> TelnoVik = new List<Oid>
		{
			KnownDnAttributes.FssSubdivisionCode,
			KnownDnAttributes.FssInsurantRegNumber,
			KnownDnAttributes.Inn,
			KnownDnAttributes.EmailAddress,
			KnownDnAttributes.Country,
			KnownDnAttributes.State,
			KnownDnAttributes.Locality,
			KnownDnAttributes.Organization,
			KnownDnAttributes.OrganizationalUnit, 
			KnownDnAttributes.CommonName,
			KnownDnAttributes.UnstructuredAddress,
			KnownDnAttributes.UnstructuredName,
			KnownDnAttributes.Title,
			KnownDnAttributes.Surname,
		};
	}
}
