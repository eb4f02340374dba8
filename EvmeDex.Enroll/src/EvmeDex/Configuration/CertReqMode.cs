/*
 * Certificate request modes with explicit, fixed values 0 through 4.
 */
namespace EvmeDex.Configuration
{
	public enum CertReqMode
	{
		Universal = 0,
		KeClient = 1,
		KeGovAgency = 2,
		V3 = 3,
		OfflineV3 = 4,
	}
}
