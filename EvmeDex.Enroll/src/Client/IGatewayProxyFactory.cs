/*
 * Supplies the enrollment gateway proxy, a program updates checker, and an HTTP URL for a resource
 * id.
 */
namespace EvmeDex.Enroll.Client
{
	using EvmeDex.Enroll.Interfaces;

	public interface IGatewayProxyFactory
	{
		string GetResourceHttpUrl(string resourceId);

		ICertificateEnrollmentGateway GetGatewayProxy();

		IProgramUpdatesChecker GetProgramUpdatesChecker();
	}
}
