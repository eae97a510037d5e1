/*
 * This joins values into one string, writing each as its formatted text followed by the \x01
 * separator, for PersistentSplitter to read back.
 */
using System.Text;

namespace Core.BaseImplMCTP.Tools
{
    /// <summary>
    /// For OrderToken.PID
    /// </summary>
    public class PersistentBuilder
    {
        protected StringBuilder Builder_ = new StringBuilder();

        /// <summary>
        /// 結果字串
        /// </summary>
        public override string ToString()
        {
            return Builder_.ToString();
        }

        /// <summary>
        /// 附加資料
        /// </summary>
        public void Append(object arg)
        {
            // Every value, including the last, is followed by \x01, so Append(5) then Append("ab")
            // gives "5\x01ab\x01". A null argument formats as empty.
            Builder_.AppendFormat("{0}\x01", arg);
        }
    }
}
