namespace EvmeDex.Enroll.Client
{
	using System.Net;
	using JetBrains.Annotations;
	using EvmeDex.Configuration;

	/// <summary>
	/// Adds reading of the user's proxy settings and repair of them after a network error to the
	/// proxy factory.
	/// </summary>
	public interface IWebProxyManager : IWebProxyFactory
	{
		/// <summary>
		/// Returns the user defined proxy server settings.
		/// </summary>
		/// <returns>The user defined proxy server settings.</returns>
		[NotNull]
		WebProxySettings GetProxySettings();

		/// <summary>
		/// Repairs the user defined proxy server settings if the specified <see cref="WebException" />
		/// peculiarities allow, and returns a value indicating whether the proxy settings were adjusted.
		/// </summary>
		/// <param name="error">The <see cref="WebException" /> describing problems with Web agency availability.</param>
		/// <returns>True if the proxy settings were adjusted and the operation should be retried, or false otherwise.</returns>
		bool UpdateProxySettings([CanBeNull] WebException error);
	}
}
