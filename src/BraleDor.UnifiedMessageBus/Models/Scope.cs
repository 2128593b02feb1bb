/*
 * Bit flags for how far a message reaches. Bit 1 is unused, All sets the low eight bits, and the
 * later names are aliases that share values.
 */
using System;

namespace BraleDor.UnifiedMessageBus.Models
{
    [Flags]
    public enum Scope
    {
        Unknown = 0,
        Application = 2,
        LocalMachine = 4,
        Global = 8,

        All = 255,

        None = Unknown,
        InterProcess = Application,
        Local = LocalMachine,
        Shared = Global,
        External = Global
    }
}
