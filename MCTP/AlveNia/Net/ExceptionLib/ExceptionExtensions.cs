/*
 * Extension method that shortens an exception's stack trace by dropping the directory part of each
 * frame's source path.
 */
using System;
using System.Text;

namespace AlveNia.Net.ExceptionLib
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
                    int index = line.LastIndexOf('\\');
                    if (index >= 0)
                    {
                        string fileName = line.Substring(index + 1);
                        sb.AppendLine(fileName);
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
                // A null StackTrace makes Split throw, so this returns null in that case.
                return ex.StackTrace;
            }
        }
    }
}
