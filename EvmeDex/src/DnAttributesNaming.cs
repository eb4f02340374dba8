namespace EvmeDex
{
	using System.Collections.Generic;

	/// <summary>
	/// Defines a static class for providing built-in dictionaries that convert the OID
	/// of a distinguished name attribute to its short name.
	/// </summary>
	/// <remarks>
	/// <para>Strings of form "OID.1.2.3" signify the absence of a strict standard on the
	/// corresponding attribute.</para>
	/// <para>
	/// http://msdn.microsoft.com/en-us/library/aa377177.aspx.
	/// </para>
	/// <para>
	/// http://support.microsoft.com/kb/293480.
	/// </para>
	/// <para>
	/// http://support.microsoft.com/kb/298338.
	/// </para>
	/// </remarks>
	public static class DnAttributesNaming
	{
		/// <summary>
		/// Defines a dictionary that converts attribute OIDs to short names recognized by Microsoft platforms.
		/// </summary>
		public static readonly Dictionary<Oid, string> Microsoft = new Dictionary<Oid, string>
		{
			{KnownDnAttributes.CommonName, "CommonName"},
			{KnownDnAttributes.Country, "Country"},
			{KnownDnAttributes.DeviceSerialNumber, "DeviceSerialNumber"},
			{KnownDnAttributes.DomainComponent, "DomainComponent"},
			{KnownDnAttributes.EmailAddress, "EMail"},
			{KnownDnAttributes.GivenName, "GivenName"},
			{KnownDnAttributes.Initials, "Initials"},
			{KnownDnAttributes.Locality, "Locality"},
			{KnownDnAttributes.Organization, "Organization"},
			{KnownDnAttributes.OrganizationalUnit, "OrgUnit"},
			{KnownDnAttributes.State, "State"},
			{KnownDnAttributes.Surname, "SurName"},
			{KnownDnAttributes.Title, "Title"},
			{KnownDnAttributes.UnstructuredAddress, "UnstructuredAddress"},
			{KnownDnAttributes.UnstructuredName, "UnstructuredName"},

			{KnownDnAttributes.Inn, string.Format("OID.{0}", KnownDnAttributes.Inn.Value)},
			{KnownDnAttributes.FssInsurantRegNumber, string.Format("OID.{0}", KnownDnAttributes.FssInsurantRegNumber.Value)},
			{KnownDnAttributes.FssSubdivisionCode, string.Format("OID.{0}", KnownDnAttributes.FssSubdivisionCode.Value)},
		};

		/// <summary>
		/// Defines a dictionary that converts attribute OIDs to short names used in xenroll.dll.
		/// </summary>
		public static readonly Dictionary<Oid, string> XEnroll = new Dictionary<Oid, string>
		{
			{KnownDnAttributes.CommonName, "CN"},
			{KnownDnAttributes.Country, "C"},
			{KnownDnAttributes.DeviceSerialNumber, "DeviceSerialNumber"},
			{KnownDnAttributes.DomainComponent, "DC"},
			{KnownDnAttributes.EmailAddress, "E"},
			{KnownDnAttributes.GivenName, "G"},
			{KnownDnAttributes.Initials, "I"},
			{KnownDnAttributes.Locality, "L"},
			{KnownDnAttributes.Organization, "O"},
			{KnownDnAttributes.OrganizationalUnit, "OU"},
			{KnownDnAttributes.State, "S"},
			{KnownDnAttributes.Surname, "SN"},
			{KnownDnAttributes.Title, "T"},
			{KnownDnAttributes.UnstructuredAddress, string.Format("OID.{0}", KnownDnAttributes.UnstructuredAddress.Value)},
			{KnownDnAttributes.UnstructuredName, string.Format("OID.{0}", KnownDnAttributes.UnstructuredName.Value)},

			{KnownDnAttributes.Inn, string.Format("OID.{0}", KnownDnAttributes.Inn.Value)},
			{KnownDnAttributes.FssInsurantRegNumber, string.Format("OID.{0}", KnownDnAttributes.FssInsurantRegNumber.Value)},
			{KnownDnAttributes.FssSubdivisionCode, string.Format("OID.{0}", KnownDnAttributes.FssSubdivisionCode.Value)},
		};
	}
}
