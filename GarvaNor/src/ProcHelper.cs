/*
 * Builds and starts external programs through the shell and can ask for administrator rights.
 */
using System.Diagnostics;

namespace GarvaNor
{
    /// <summary>
    /// 額外應用程式的啟動與停止
    /// </summary>
    public class ProcHelper
    {
        public static Process Build(string procName, string args, ProcessWindowStyle windowStyle, bool runInAdmin)
        {
            // Verb and WindowStyle need UseShellExecute to be true. The "runas" verb makes Windows
            // ask for elevation, while an empty verb opens the program normally.
            Process retVal = new Process
            {
                StartInfo = { UseShellExecute = true, FileName = procName, Arguments = args, WindowStyle = windowStyle, Verb = runInAdmin ? "runas" : "" }
            };
            return retVal;
        }

        /// <summary>
        /// 開啟一個外部執行緒
        /// </summary>
        public static Process StartUp(string procName, string args, ProcessWindowStyle windowStyle, bool runInAdmin)
        {
            Process retVal = Build(procName, args, windowStyle, runInAdmin);
            // Start throws if the file can't be found or the user declines the elevation prompt.
            retVal.Start();
            return retVal;
        }

        /// <summary>
        /// 開啟一個外部執行緒
        /// </summary>
        /// <param name="procName">執行檔路徑</param>
        /// <param name="args">參數</param>
        /// <returns></returns>
        public static Process StartUp(string procName, string args, ProcessWindowStyle windowStyle)
        {
            return StartUp(procName, args, windowStyle, false);
        }

        /// <summary>
        /// 開啟一個外部執行緒
        /// </summary>
        /// <param name="procName">執行檔路徑</param>
        /// <param name="args">參數</param>
        /// <returns></returns>
        public static Process StartUp(string procName, string args)
        {
            // Set up like Build with a normal window and no elevation.
            Process retVal = new Process
            {
                StartInfo = { UseShellExecute = true, FileName = procName, Arguments = args, WindowStyle = ProcessWindowStyle.Normal }
            };
            retVal.Start();
            return retVal;
        }

        public static string CurrentProcName
        {
            get
            {
                // The name comes without a path or the .exe extension.
                return Process.GetCurrentProcess().ProcessName;
            }
        }
    }
}
