/*
 * Appends each log entry and strategy state change to two bounded queues, a general one and an APP
 * one. Each queue drops its oldest item once it reaches LOGINFOS_APP_MAX, and a lock keeps the
 * check and the add together. A SYMBS reload hook sits here too.
 */
using Core.BelveLia.APPJson;
using Logger;
using System.Collections.Concurrent;
using static Logger.MCLogger;

namespace Core.PELRATOR
{
    public partial class PELRATOR
    {
        /// <summary>
        /// If _logInfos is null, the entry is dropped from both queues, not only the first.
        /// </summary>
        private void Logger_OnWritten_ForAPPRecord(LogInfo log)
        {
            lock (_logInfosForAPPLocker)
            {
                if (_logInfos == null)
                    return;
                if (_logInfos.Count >= LOGINFOS_APP_MAX)
                {
                    LogInfo logInfo;
                    _logInfos.TryDequeue(out logInfo);
                }
                _logInfos.Enqueue(log);

                if (_logInfosForAPP.Count >= LOGINFOS_APP_MAX)
                {
                    LogInfo logInfo;
                    _logInfosForAPP.TryDequeue(out logInfo);
                }
                _logInfosForAPP.Enqueue(log);
            }
        }

        /// <summary>
        /// Follows the same rule: a null _strategyLogs skips both queues.
        /// </summary>
        void StrategyStateChangedForAPPRecord(StrategyLog_ForAPP slog)
        {
            lock (_strategyLogInfosForAPPLocker)
            {
                if (_strategyLogs == null)
                    return;
                if (_strategyLogs.Count >= LOGINFOS_APP_MAX)
                {
                    StrategyLog_ForAPP log;
                    _strategyLogs.TryDequeue(out log);
                }
                _strategyLogs.Enqueue(slog);

                if (_strategyLogsForAPP.Count >= LOGINFOS_APP_MAX)
                {
                    StrategyLog_ForAPP log;
                    _strategyLogsForAPP.TryDequeue(out log);
                }
                _strategyLogsForAPP.Enqueue(slog);
            }
        }

        /// <summary>
        /// Rereads the SYMBS files synchronously on the calling thread.
        /// </summary>
        private void OnReloadSymbClick()
        {
            DatafeedSYMBSLoader.Reload();
        }
    }
}
