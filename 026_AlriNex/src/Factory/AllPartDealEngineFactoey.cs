/*
 * Implements IMatchEngineFactory by handing each symbol to AllPartDealEngine.GetInstance and
 * returning its engine.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public class AllPartDealEngineFactoey : IMatchEngineFactory
    {
        public IMatchEngine GetEngineInstance(string symbol)
        {
            return AllPartDealEngine.GetInstance(symbol);
        }
    }
}
