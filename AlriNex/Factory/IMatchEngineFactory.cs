/*
 * Contract for looking up an IMatchEngine by symbol; each implementation picks one engine class.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public interface IMatchEngineFactory
    {
        IMatchEngine GetEngineInstance(string symbol);
    }
}
