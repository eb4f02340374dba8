/*
 * Bit flags where Active combines New, Pending and Examined, giving 7.
 */
namespace EvmeDex.Enroll.Interfaces
{
	using System;

	[Flags]
	public enum RequestFormState
	{
		Any = 0x0,
		New = 0x1,
		Pending = 0x2,
		Examined = 0x4,
		Active = New | Pending | Examined,
		Archived = 0x8
	}
}
