/*
 * Implements the engine factory by returning PairedEngine.GetInstance for the given symbol.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public class PairedEngineFactory: IMatchEngineFactory
    {
        public IMatchEngine GetEngineInstance(string symbol)
        {
            return PairedEngine.GetInstance(symbol);
        }
    }
}
