/*
 * Time-in-force values; SlowPairedEngine books ROD leftovers and cancels IOC and FOK leftovers.
 */
using System;

namespace AlriNex.Enum
{
    public enum ETimeInForce
    {
        IOC,
        ROD,
        FOK
    }
}
