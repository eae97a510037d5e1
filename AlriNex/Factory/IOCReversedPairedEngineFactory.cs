/*
 * Implements the engine factory by returning IOCReversedPairedEngine.GetInstance for the given
 * symbol.
 */
using AlriNex.MatchEngine;

namespace AlriNex.Factory
{
    public class IOCReversedPairedEngineFactory : IMatchEngineFactory
    {

        public IMatchEngine GetEngineInstance(string symbol)
        {
            return IOCReversedPairedEngine.GetInstance(symbol);
        }
    }
}
