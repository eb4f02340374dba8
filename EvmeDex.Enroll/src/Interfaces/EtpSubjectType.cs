/*
 * ETP subject kinds, where zero means NotSpecified and one means Competitor.
 */
namespace EvmeDex.Enroll.Interfaces
{
	public enum EtpSubjectType
	{
		NotSpecified = 0,
		Competitor = 1,
	}
}
