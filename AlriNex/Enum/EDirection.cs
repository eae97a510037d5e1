/*
 * Order side, buy or sell, used for books and deal reports.
 */
using System;

namespace AlriNex.Enum
{
    public enum EDirection
    {
        Buy,
        Sell
    }
}
