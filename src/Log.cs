/*
 * Appends timestamped text lines to hourly log files under a dated folder tree. WriteLog builds
 * the file name through GetLogFileName, which also hands the folder to Utilities.CheckPath, and
 * calls Write only when that check returns null. Problems are reported as returned strings rather
 * than thrown exceptions.
 */
namespace DockMLibrary
{
    using System;
    using System.IO;

    public class Log
    {
        public const  string DOUBLE_DASHED_LINE = "=========================================================================================";
        //
        // Get Log Full Path
        //
        public static string GetLogFullPath()
        {
            string filePath = Utilities.GetLogPath();
            // Folders nest year, month and day below Utilities.GetLogPath() with no zero padding,
            // so month three is folder "3", not "03". Backslash separators make this a
            // Windows-style path.
            string path = filePath + @"\" + DateTime.Now.Year.ToString() + @"\" + DateTime.Now.Month.ToString() + @"\" + DateTime.Now.Day.ToString();
            return path;
            
        }//GetLogFullPath()
        //
        // Get Log File Name
        //
        public static string GetLogFileName(ref string mError)
        {
            // mError is reset and then replaced by CheckPath's return value. The file name is
            // returned even when that value reports a problem.
            mError = null;
            string path = GetLogFullPath();
            mError = Utilities.CheckPath(path);
            // One file per hour: the 24-hour HH part means every write between 14:00 and 14:59
            // shares a file ending in _14.txt.
            string fileName = path + @"\" + DateTime.Now.ToString("yyyyMMdd_HH") + ".txt";
            return fileName;
        }//GetLogFileName()
        //
        // Write Log
        //
        public static string WriteLog(string message)
        {
            string mErr = null;
            string fileName = GetLogFileName(ref mErr);
            // A non-null CheckPath result skips the write and is returned unchanged.
            if (mErr != null)
                return mErr;
            mErr = Write(fileName, message);
            return mErr;

        }//WriteLog()
        //
        // Write EmptyLine
        //
        public static string WriteEmptyLine()
        {
            string mErr = null;
            // Writes a line holding only the timestamp and the " - " separator. WriteLog's return
            // value is not passed on, so this method yields null.
            WriteLog(String.Empty);
            return mErr;

        }//WriteEmptyLine()
        //
        // Write Dashed Line 
        //
        public static string WriteDashedLine()
        {
        string mErr = null;
        // The dashed line gets the same timestamp prefix as any other message.
        WriteLog(DOUBLE_DASHED_LINE);
        return mErr;

        }//WriteDashedLine()
        
        
        private static string Write(string filename, string message)
        {
            string      mErr = null;
            StreamWriter sw  = null;
        try{
                // Both branches open the file for appending or create it. The StreamWriter
                // constructor is reached only when the file does not yet exist.
                if (File.Exists(filename))
                {
                    sw = File.AppendText(filename);
                }
                else
                {
                    sw = new StreamWriter(filename);
                }
                // Each line starts with a yyyy-MM-dd HH:mm:ss stamp, then " - ", then the message.
                string s = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " - " + message;
                sw.Flush();
                sw.WriteLine(s);
            }
            catch (Exception ex)
            {
                // Failures are caught and returned as a message, never thrown. WriteLog passes
                // this value back to its caller.
                mErr = ex.Message;
            }
            finally
            {
                // Closing in finally flushes the line and releases the file handle even when
                // writing threw, so the next call in the same hour can open the file again.
                if (sw != null){
                    sw.Close();
                }
            }
            return mErr;
        }//Write()

    }
}
