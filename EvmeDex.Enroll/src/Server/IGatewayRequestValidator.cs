/*
 * Checks that a CA request matches its form, or that a certificate request matches the certificate
 * it renews.
 */
namespace EvmeDex.Enroll.Server
{
	using JetBrains.Annotations;
	using EvmeDex.Asn1;
	using EvmeDex.Enroll.Interfaces;

	public interface IGatewayRequestValidator
	{
		void EnsureRequestDataEquality([NotNull] CaRequest caRequest, [NotNull] RequestForm requestForm);

		void EnsureRequestDataEquality([NotNull] CertificateRequest certRequest, [NotNull] Certificate certToRenew);
	}
}
