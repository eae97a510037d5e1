using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Core.Strategy
{
    /// <summary>
    /// An action rule: the condition that puts a strategy on the shelves and the one that takes it
    /// off. A condition is "field op number" terms joined by ';', all of which must hold, where the
    /// field is a value of the strategy's signal (e.g. "MarketPosition" or a KPI key) and op one
    /// of &gt;=, &lt;=, &gt;, &lt;, ==, !=. An empty condition never holds.
    /// </summary>
    public class RulePair
    {
        private static readonly string[] Operators = { ">=", "<=", "!=", "==", ">", "<" };

        public string Name { get; set; } = "";

        public string OnShelvesRule { get; set; } = "";

        public string OffShelvesRule { get; set; } = "";

        public bool IsOnShelvesMet(IDictionary<string, string> values) => IsMet(OnShelvesRule, values);

        public bool IsOffShelvesMet(IDictionary<string, string> values) => IsMet(OffShelvesRule, values);

        /// <summary>
        /// A term on a field the signal lacks, or whose value is not a number, does not hold.
        /// A malformed term throws FormatException.
        /// </summary>
        public static bool IsMet(string rule, IDictionary<string, string> values)
        {
            if (string.IsNullOrWhiteSpace(rule))
                return false;

            foreach (string term in rule.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string op = null;
                int at = -1;
                foreach (string candidate in Operators)
                {
                    at = term.IndexOf(candidate, StringComparison.Ordinal);
                    if (at > 0)
                    {
                        op = candidate;
                        break;
                    }
                }
                if (op == null)
                    throw new FormatException($"規則格式錯誤:{term}");

                string field = term.Substring(0, at).Trim();
                if (!double.TryParse(term.Substring(at + op.Length).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double limit))
                    throw new FormatException($"規則格式錯誤:{term}");

                if (!values.TryGetValue(field, out string text) ||
                    !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return false;

                bool holds;
                switch (op)
                {
                    case ">=": holds = value >= limit; break;
                    case "<=": holds = value <= limit; break;
                    case "!=": holds = value != limit; break;
                    case "==": holds = value == limit; break;
                    case ">": holds = value > limit; break;
                    default: holds = value < limit; break;
                }
                if (!holds)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rule pairs kept under keyPath (HKCU), one value per pair: its name, holding
        /// "on-rule|off-rule".
        /// </summary>
        public static List<RulePair> Load(string keyPath)
        {
            var pairs = new List<RulePair>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                if (key == null)
                    return pairs;
                foreach (string name in key.GetValueNames())
                {
                    string[] rules = (key.GetValue(name)?.ToString() ?? "").Split('|');
                    pairs.Add(new RulePair
                    {
                        Name = name,
                        OnShelvesRule = rules[0],
                        OffShelvesRule = rules.Length > 1 ? rules[1] : ""
                    });
                }
            }
            return pairs;
        }

        /// <summary>
        /// Replaces the pairs kept under keyPath with these.
        /// </summary>
        public static void Save(string keyPath, IEnumerable<RulePair> pairs)
        {
            Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                foreach (RulePair pair in pairs)
                {
                    if (!string.IsNullOrWhiteSpace(pair.Name))
                        key.SetValue(pair.Name, pair.OnShelvesRule + "|" + pair.OffShelvesRule);
                }
            }
        }
    }
}
