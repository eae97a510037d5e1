using System;
using System.Collections.Generic;
using System.IO;

namespace Core.GlobalData
{
    /// <summary>
    /// Process-wide values shared by the order engine, the brokers and the host side: the
    /// application registry path, the running folder, web permissions, notification targets and
    /// the trader/strategy symbol maps.
    /// </summary>
    public class GlobalData
    {
        private static readonly GlobalData _instance = new GlobalData();

        public static GlobalData GetInstance()
        {
            return _instance;
        }

        private GlobalData()
        {
        }

        /// <summary>
        /// Registry path (under HKCU) of the running brand.
        /// </summary>
        public string ApplicationRegPath { get; set; } = "";

        /// <summary>
        /// Folder of the running assembly, ending with a separator.
        /// </summary>
        public string RunningDirectoryPath
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(GlobalData).Assembly.Location);
                return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
            }
        }

        public string LogDefaultPath { get; set; } = "";

        /// <summary>
        /// Set from the log setting's WriteWashLog when it is loaded or changed.
        /// </summary>
        public bool IsWriteWashLog { get; set; }

        public bool VerifyOnStart { get; set; }

        public bool StrategyPermissions { get; set; }

        public bool FenviviaPlusPermissions { get; set; }

        public string DiscordWebhook { get; set; } = "";

        public string TelegramAPI { get; set; } = "";

        public string TelegramChatID { get; set; } = "";

        /// <summary>
        /// MC trader id to its symbol name, filled by CreateTrader.
        /// </summary>
        public Dictionary<int, string> TraderMCSymbols { get; } = new Dictionary<int, string>();

        /// <summary>
        /// "symbol_strategy" to the MC trader id that runs it.
        /// </summary>
        public Dictionary<string, int> StrategySymbolTraderIDs { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Extra features each product kind is sold with. No kind is granted one here, so every
        /// feature stays off until a kind is listed.
        /// </summary>
        private readonly Dictionary<MCKind, EBonusFeature[]> _bonusFeatures = new Dictionary<MCKind, EBonusFeature[]>();

        public bool HasPermission(MCKind kind, EBonusFeature feature)
        {
            EBonusFeature[] features;
            return _bonusFeatures.TryGetValue(kind, out features) && Array.IndexOf(features, feature) >= 0;
        }
    }
}
