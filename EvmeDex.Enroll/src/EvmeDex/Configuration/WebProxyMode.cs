/*
 * Proxy handling choices: automatic, user defined or disabled, valued 0 to 2.
 */
namespace EvmeDex.Configuration
{
	public enum WebProxyMode
	{
		Automatic = 0,
		UserDefined = 1,
		Disabled = 2
	}
}
