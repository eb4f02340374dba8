/*
 * Provides the gateway URL, the gateway calls timeout and a web proxy manager.
 */
namespace EvmeDex.Enroll.Client
{
	public interface IGatewayProxySettingsProvider
	{
		string GetGatewayUrl();

		int GetGatewayCallsTimeout();

		IWebProxyManager GetWebProxyManager();
	}
}
