using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Tools
{
    public static class Debug
    {
        private static readonly object LogLock = new object();

        //append one line to the log file: a time stamp and the message,
        //whose first element is a format string when more elements follow
        public static void add_log(string path, params object[] message)
        {
            string text = message.Length > 1
                ? String.Format(Convert.ToString(message[0]), message.Skip(1).ToArray())
                : Convert.ToString(message.FirstOrDefault());
            lock (LogLock)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text + Environment.NewLine);
            }
        }
    }

    public static class Web
    {
        //escape a text so that it stands inside a double-quoted JavaScript string
        public static string EncodeStringForJavaScript(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
