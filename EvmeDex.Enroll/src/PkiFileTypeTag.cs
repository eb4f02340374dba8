/*
 * Tags a PKI file as certificate or certificate request, with Unknown as zero.
 */
namespace EvmeDex.Enroll
{
	public enum PkiFileTypeTag
	{
		Unknown = 0,
		Certificate = 1,
		CertificateRequest = 2
	}
}
