/*
 * Implements the engine factory by returning AllPartDealEngine.GetInstance for the given symbol.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public class AllPartDealEngineFactoey:IMatchEngineFactory
    {
        public IMatchEngine GetEngineInstance(string symbol)
        {
            return AllPartDealEngine.GetInstance(symbol);
        }
    }
}
