/*
 * This parses and builds "key=value" pairs separated by '|', such as "a=1|b=2", and keeps them in
 * a dictionary. SetFields merges into the existing fields instead of replacing them, so Clear must
 * be called for a fresh set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// 用MessageBuilder 組合帳號資訊
    /// </summary>
    public class MessageBuilder
    {
        private Dictionary<string, string> Fields;
        public string LastMessage { get; private set; }

        public MessageBuilder()
        {
            Fields = new Dictionary<string, string>();
        }

        public MessageBuilder(string message)
            : this()
        {
            this.SetFields(message);
        }


        /// <summary>
        /// The getter returns null for a missing key. The setter ignores null or empty keys and
        /// overwrites an existing key.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                if (!Fields.TryGetValue(key, out value))
                    return null; else return value;
            }

            set
            {
                if (string.IsNullOrEmpty(key))
                    return;

                if (Fields.ContainsKey(key))
                    Fields[key] = value;
                else Fields.Add(key, value);
            }
        }

        public void SetFields(string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            string key, value;
            LastMessage = message;
            // Only the first '=' splits a field. "x=a=b|b=|c" gives x = "a=b" and b = "", skips
            // "c" because it has no '=', and drops empty segments.
            string[] fields = message.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string f in fields)
            {
                int p0 = f.IndexOf('=');
                if (p0 != -1)
                {
                    key = f.Substring(0, p0);

                    if (++p0 < f.Length)
                        value = f.Substring(p0);
                    else
                        value = string.Empty;

                    this[key] = value;
                }
            }
        }

        public void Clear()
        {
            Fields.Clear();
        }

        /// <summary>
        /// The pairs are written in dictionary enumeration order. Values that contain '|' or '=' do
        /// not round-trip through SetFields.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> f in Fields)
            {
                if (sb.Length == 0)
                    sb.AppendFormat("{0}={1}", f.Key, f.Value);
                else
                    sb.AppendFormat("|{0}={1}", f.Key, f.Value);
            }
            return sb.ToString();
        }
    }
}
