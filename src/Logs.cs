/*
 * Appends UTC-timestamped lines to one log file in the user's roaming application-data folder and
 * creates that folder on first use. Every write passes through Log(string), which holds a single
 * lock while it checks the file size, rotates the file and appends, so writers in this process
 * don't interleave. When the file grows past 1 MiB, it is renamed with a timestamp suffix, and a
 * background task deletes all but the newest renamed copy. Write failures are shown in a message
 * box instead of being thrown.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Forms;

namespace JaldaRel.Utils
{
    public static class Logs
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Cached full path, null until the LogFile getter first runs.
        /// </summary>
        private static string _logFile = null;
        private static string LogFile
        {
            get
            {
                if (_logFile == null)
                {
                    string dir = Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"braveBex\Outlook Folder Backup");
                    if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                    _logFile = Path.Combine(dir, "FullLogs.log");          
                }
                return _logFile;
            }
        }

        public static void StartupLog()
        {
            // Builds one multi-line entry, so the startup details share a single timestamp.
            StringBuilder sbBuilder = new StringBuilder();
            sbBuilder.AppendFormat("Startup: {0}", Environment.NewLine);
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            
            sbBuilder.AppendFormat("Lib version: {0}{1}", v.ToString(), Environment.NewLine);
            sbBuilder.AppendFormat("OS info: {0}{1}", Environment.OSVersion.ToString(), Environment.NewLine);
            sbBuilder.AppendFormat("Outlook x64: {0}{1}", Environment.Is64BitProcess ? "yes" : "no", Environment.NewLine);
            sbBuilder.AppendFormat("x64 bit: {0}{1}", Environment.Is64BitOperatingSystem ? "yes" : "no", Environment.NewLine);
               
            Logs.Log(sbBuilder.ToString());
        }

        public static void Log(Exception ex)
        {
            Log(ex.ToString());
        }

        /// <summary>
        /// Message is a format string, so literal braces must be doubled, and a bad format throws
        /// here, outside the try below.
        /// </summary>
        public static void Log(string Message, params object[] args)
        {
            Log(string.Format(Message, args));
        }

        public static void Log(string Message)
        {            
            try
            {
                lock (_lock)
                {
                    FileInfo fileInfo = new FileInfo(LogFile);
                    // The size is checked before appending, so the file can exceed 1048576 bytes
                    // by one message.
                    if (fileInfo.Exists && fileInfo.Length > 1048576)
                    {
                        // The suffix is _old_ plus a fixed-width yyyyMMddHHmmss UTC stamp, so
                        // rotated names sort by time as plain text.
                        File.Move(LogFile, string.Format("{0}_old_{1}", LogFile, DateTime.UtcNow.ToString("yyyyMMddHHmmss")));
                        // Pruning runs outside the lock, and nothing waits for it.
                        Task.Factory.StartNew(() => 
                        {
                            CheckForOldLogFiles();
                        });
                    }
                    File.AppendAllText(LogFile, string.Format("{0} => {1}{2}", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"), Message, Environment.NewLine));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Cannot write to log file. Message:{0}{1}{0}{0}{2}", Environment.NewLine, Message, e.ToString()));
            }
        }

        private static void CheckForOldLogFiles()
        {
            try
            {
                string oldLogFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"braveBex\Outlook Folder Backup\");
                DirectoryInfo directoryInfo = new DirectoryInfo(oldLogFilesPath);
                FileInfo[] files = directoryInfo.GetFiles("FullLogs.log_old*");
 
                // Sorts by full name in descending order, which puts the newest rotated file
                // first.
                Array.Sort(files, (f1, f2) =>
                {
                    return f1.FullName.CompareTo(f2.FullName) * -1;
                });

                // Starting at index 1 keeps only the newest rotated file.
                for (int i = 1; i < files.Length; i++)
                {
                    files[i].Delete();
                }
            }
            catch { }
        }
    }
}
