/*
 * Implements the engine factory by returning MarketEngine.GetInstance for the given symbol.
 */
using AlriNex.MatchEngine;
namespace AlriNex.Factory
{
    public class MarketEngineFactory : IMatchEngineFactory
    {
        public IMatchEngine GetEngineInstance(string symbol)
        {
            return MarketEngine.GetInstance(symbol);
        }
    }
}
