/*
 * Writes diagnostic entries as single text lines appended to a log file, plugging into the
 * diagnostics base class through its formatting and output overrides. FormatMessage builds each
 * line and PerformLog appends it. GetLogFileName works out the file again on every call and is
 * shared by PerformLog and ClearLog.
 */
using System;
using System.IO;

namespace ELROVAN.TelneZo.EVNETRA
{
    // Implement a logging class
    public partial class FileTraceLogger : GalvoMex.ELROVANDiagnostics
    {
        /// <summary>
        /// Null or empty selects the default file beside the application's base directory; any
        /// other value is used as the file name as given.
        /// </summary>
        private string _path;

        public FileTraceLogger()
        : this(string.Empty) { }

        public FileTraceLogger(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Joins the timestamp (yyyyMMdd HH:mm:ss.fff), severity, the caller type's short name and
        /// the message, each separated by a single space.
        /// </summary>
        protected override string FormatMessage(LogEntry entry, string separator)
        {
            string[] logTexts = new string[7];
            logTexts[0] = entry.Timestamp.ToString("yyyyMMdd HH:mm:ss.fff");
            logTexts[1] = " ";
            logTexts[2] = entry.Severity.ToString();
            logTexts[3] = " ";
            logTexts[4] = entry.CallerType.Name;
            logTexts[5] = " ";
            logTexts[6] = entry.Message;

            return String.Concat(logTexts);
        }

        protected override void PerformLog(string formattedLogMessage)
        {
            try
            {
                using (FileStream fs = new FileStream(GetLogFileName(), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                {
                    // Moving to the end makes each call append rather than overwrite from the
                    // start, and only a newly created file, where the writer starts at position
                    // zero, gets the UTF-8 byte order mark.
                    fs.Seek(0, SeekOrigin.End);
                    StreamWriter sw = new StreamWriter(fs, System.Text.Encoding.UTF8);
                    sw.WriteLine(formattedLogMessage);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // If there's something wrong with our logger, well, just skip logging this message.
                // Cannot prevent this from happening since we cannot log it if something wrong happens while logging.
            }
        }

        /// <summary>
        /// Unlike PerformLog, this catches nothing, so a failed delete (for example, the file is
        /// open elsewhere) reaches the caller.
        /// </summary>
        public void ClearLog()
        {
            string fileName = GetLogFileName();
            if (!File.Exists(fileName)) return;

            File.Delete(fileName);
        }

        private string GetLogFileName()
        {
            string LogFileName = _path;
            if (String.IsNullOrEmpty(_path))
            {
                LogFileName = AppDomain.CurrentDomain.BaseDirectory;
                // BaseDirectory normally ends in a separator, so GetDirectoryName only strips it:
                // C:\app\ gives C:\app, and the log becomes C:\app\PFXA6Command.log.
                LogFileName = Path.GetDirectoryName(LogFileName);
                LogFileName = Path.Combine(LogFileName, "PFXA6Command.log");
            }
            return LogFileName;
        }
    }
}
