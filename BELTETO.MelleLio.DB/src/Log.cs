/*
 * Appends timestamped lines to text files in a log folder under the application base directory,
 * creating the folder when needed. ERROR messages go to errlog.log and every other type goes to
 * info.log. Before each append, a file already larger than rotation_size is renamed with a
 * timestamp suffix, so the write starts a fresh file.
 */
using System;
using System.Text;
using System.IO;

namespace BELTETO.MelleLio.DB
{
    public class Log
    {
        /// <summary>
        /// 内部ログファイルのローテーションのサイズ
        /// </summary>
        public static int rotation_size = 10 * 1024 * 1024;

        /// <summary>
        /// Names the folder that is combined with the application base directory to form LogPath.
        /// </summary>
        public static string LOG_FOLDER = "log";
        public static string MessageType_ERROR = "ERROR";
        public static string MessageType_WARN = "WARN";
        public static string MessageType_LOG = "LOG";
        public static string MessageType_INFO = "INFO";

        /// <summary>
        /// UTF-8 without a byte order mark.
        /// </summary>
        protected static System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
        public static string LogPath
        {
            get { return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, LOG_FOLDER); }
        }


        /// <summary>
        /// The infoType check ignores case, so "error" also goes to errlog.log.
        /// </summary>
        public static void WriteLine(string info, string infoType) // infoType = ERROR|WARN|LOG|INFO ほか
        {
            // 外部ファイルに記録
            string fileName;
            if (string.Equals(infoType, MessageType_ERROR, StringComparison.OrdinalIgnoreCase))
            {
                fileName = "errlog.log";
            }
            else
            {
                fileName = "info.log";
            }
            Write(fileName, info, infoType);
        }

        public static void Write(string fileName, string info, string infoType)
        {
            var dir = Path.Combine(LogPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            var fullPath = Path.Combine(dir, fileName);
            //ログファイルのローテーション
            FileInfo fInfo = new FileInfo(fullPath);
            // Size is checked before appending, so one write can push a file past the limit and
            // rotation happens on the next write. For example, info.log becomes info_ followed by
            // the current yyyyMMddHHmmss stamp and .log.
            if (fInfo.Exists && fInfo.Length > rotation_size)
            {
                File.Move(fullPath, Path.Combine(fInfo.Directory.FullName, fInfo.Name.Substring(0, fInfo.Name.Length - fInfo.Extension.Length) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + fInfo.Extension));
            }

            if (string.IsNullOrEmpty(infoType))
            {
                infoType = string.Empty;
            }
            // Each line reads "[yyyy/MM/dd HH:mm:ss.fff]TYPE:info". A null or empty type leaves
            // nothing before the colon.
            File.AppendAllText(fullPath, "[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "]" + infoType + ":" + info + Environment.NewLine, enc);
        }
    }
}
