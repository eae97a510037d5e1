/*
 * Implements the engine factory by returning SlowPairedEngine.GetInstance for the given symbol.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public class SlowPairedEngineFactory : IMatchEngineFactory
    {
        public IMatchEngine GetEngineInstance(string symbol)
        {
            return SlowPairedEngine.GetInstance(symbol);
        }
    }
}
