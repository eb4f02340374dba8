/*
 * Installs a certificate into either a store location chosen by a flag or a given key container.
 */
namespace EvmeDex.Enroll
{
	using JetBrains.Annotations;
	using PInvoke.CryptoApi;
	using Asn1;

	public interface IPersonalCertificateInstaller
	{
		void InstallCertificate([NotNull] Certificate certificate, bool useLocalMachineStore);

		void InstallCertificate([NotNull] Certificate certificate, [NotNull] KeyContainerDescriptor keyContainer);
	}
}
