/*
 * Declares two flag enums. In each, Default is made from other members: all three use kinds in
 * one, and Itself alone in the other.
 */
using System;

namespace EvmeDex
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | Instantiated,
        Access = 1,
        Assign = 2,
        Instantiated = 4
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
