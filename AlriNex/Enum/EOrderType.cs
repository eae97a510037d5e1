/*
 * Order types; Stop and StopLimit wait in stop books until triggered.
 */
using System;

namespace AlriNex.Enum
{
    public enum EOrderType
    {
        Market,
        Limit,
        Stop,
        StopLimit
    }
}
