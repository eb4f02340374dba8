/*
 * Single-bit role flags from 1 to 32, and ExecutiveAndChiefAccountant is bit 4, not Executive |
 * ChiefAccountant (3).
 */
namespace EvmeDex.Enroll.Interfaces
{
	using System;

	[Flags]
	public enum SubjectSignatureQualification
	{
		None = 0,
		Executive = (1 << 0),
		ChiefAccountant = (1 << 1),
		ExecutiveAndChiefAccountant = (1 << 2),
		AuthorizedRepresentative = (1 << 3),
		SoleProprietor = (1 << 4),
		ResponsibleExecutor = (1 << 5),
	}
}
