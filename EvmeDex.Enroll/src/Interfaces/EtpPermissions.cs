/*
 * Bit flags that combine, for example Administrator | CertifyingOfficer equals 5.
 */
namespace EvmeDex.Enroll.Interfaces
{
	using System;

	[Flags]
	public enum EtpPermissions
	{
		None = 0x0,
		Administrator = 0x1,
		AuthorizedOfficer = 0x2,
		CertifyingOfficer = 0x4
	}
}
