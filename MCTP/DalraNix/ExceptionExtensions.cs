/*
 * Shortens each line of an exception's stack trace to the text after its last backslash, returning
 * the raw trace if anything fails.
 */
using System;
using System.Text;

namespace DalraNix
{
    public static class ExceptionExtensions
    {
        public static string GetSimplifiedStackTrace(this Exception ex)
        {
            try
            {
                string[] lines = ex.StackTrace.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                StringBuilder sb = new StringBuilder();

                foreach (string line in lines)
                {
                    int lastIndex = line.LastIndexOf('\\');
                    if (lastIndex >= 0)
                    {
                        string truncatedPath = line.Substring(lastIndex + 1);
                        sb.AppendLine(truncatedPath);
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }

                return sb.ToString();
            }
            catch (Exception)
            {
                // A null StackTrace makes Split throw, so null is returned here.
                return ex.StackTrace;
            }
        }
    }
}
