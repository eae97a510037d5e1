/*
 * Enums shared by the messaging code: how a topic is matched, with a display description on each
 * value, and the result codes that messenger operations return.
 */
using System.ComponentModel;

namespace AlveNia.Net
{
    public enum ETopicMatchType
    {
        [DescriptionAttribute("完全相同")]
        FullyMatched = 0,
        [DescriptionAttribute("包含")]
        Include = 1,
        [DescriptionAttribute("不包含")]
        NoMatch = 2,
    }
    public enum SolRtnCode
    {
        SOLCLIENT_OK = 0,
        SOLCLIENT_WOULD_BLOCK = 1,
        SOLCLIENT_IN_PROGRESS = 2,
        SOLCLIENT_NOT_READY = 3,
        SOLCLIENT_EOS = 4,
        SOLCLIENT_NOT_FOUND = 5,
        SOLCLIENT_NOEVENT = 6,
        SOLCLIENT_INCOMPLETE = 7,
        SOLCLIENT_ROLLBACK = 8,
        /// <summary>
        /// The only negative code; every other code is zero or above, with zero for success.
        /// </summary>
        SOLCLIENT_FAIL = -1
    }
}
