using System.Collections.Generic;

namespace Core.Setting.OrderGroupList
{
    /// <summary>
    /// The symbol text of an order setting and the placeholders in it. A placeholder is a value
    /// wrapped in its marker character: "$name$" names a symbol group, "#M1#" a switch-month mode
    /// and "@TXO+2@" a strike-price mode.
    /// </summary>
    public class SymbolMod
    {
        public const char CHARACTER_GROUP = '$';
        public const char CHARACTER_SWITCH_MONTH = '#';
        public const char CHARACTER_STRIKE_PRICE = '@';

        public string Original { get; private set; }

        public Dictionary<SymbolSettingType, string> Modes { get; } = new Dictionary<SymbolSettingType, string>();

        public SymbolMod(string original)
        {
            Original = original ?? "";
            AddMode(SymbolSettingType.Group, CHARACTER_GROUP);
            AddMode(SymbolSettingType.SwitchMonth, CHARACTER_SWITCH_MONTH);
            AddMode(SymbolSettingType.StrikePrice, CHARACTER_STRIKE_PRICE);
        }

        private void AddMode(SymbolSettingType type, char marker)
        {
            int start = Original.IndexOf(marker);
            int end = start < 0 ? -1 : Original.IndexOf(marker, start + 1);
            if (end > start + 1)
                Modes[type] = Original.Substring(start + 1, end - start - 1);
        }

        public override string ToString()
        {
            return Original;
        }
    }
}
