/*
 * Certificate request reasons, from NewUser to ResponsibilityTransfer, with explicit values 0 to
 * 5.
 */
namespace EvmeDex.Enroll.Interfaces
{
	public enum CertificateRequestReason
	{
		NewUser = 0,
		NewCertificate = 1,
		Prolongation = 2,
		UnscheduledReplacement = 3,
		UserInfoAlteration = 4,
		ResponsibilityTransfer = 5,
	}
}
