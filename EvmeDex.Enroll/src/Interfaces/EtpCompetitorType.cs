/*
 * ETP competitor kinds, where zero means NotSpecified.
 */
namespace EvmeDex.Enroll.Interfaces
{
	public enum EtpCompetitorType
	{
		NotSpecified = 0,
		JuridicalPerson = 1,
		NaturalPerson = 2,
		SoleProprietor = 3,
	}
}
