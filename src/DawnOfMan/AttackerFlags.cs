/*
 * Bit flags OnSight (1) and WeighByTargeters (2) combine; None means neither is set.
 */
using System;

namespace DawnOfMan
{
    [Flags]
    public enum AttackerFlags
    {
        None = 0,
        OnSight = 1,
        WeighByTargeters = 2,
    }
}
