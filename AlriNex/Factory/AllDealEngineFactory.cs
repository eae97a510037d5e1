/*
 * Implements the engine factory by returning AllDealEngine.GetInstance for the given symbol.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public class AllDealEngineFactory
        : IMatchEngineFactory
    {
        public IMatchEngine GetEngineInstance(string symbol)
        {
            return AllDealEngine.GetInstance(symbol);
        }
    }
}
