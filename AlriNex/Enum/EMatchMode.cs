/*
 * Matching modes; SlowPairedEngine passes Paired to its base constructor.
 */
using System;

namespace AlriNex.Enum
{
    public enum EMatchMode
    {
        Market,
        Paired,
        AllDeal
    }
}
