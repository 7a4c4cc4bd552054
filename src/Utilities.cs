/*
 * Resolves and creates the service's folders and offers small file-copy and string helpers.
 * GetWorkPath caches a work folder under the user's Personal folder in the static WORK_PATH and
 * makes sure it exists on every call. The log, ini and tmp getters only append their suffix and
 * don't create those subfolders. CheckPath builds a missing path one level at a time through
 * CreateDir, which also grants the current Windows user full control on each folder it makes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.AccessControl;

namespace DockMLibrary
{
    public class Utilities
    {
        /// <summary>
        /// Empty means not yet resolved; GetWorkPath fills it on first use, and a value assigned
        /// earlier is used as it stands.
        /// </summary>
        public static string WORK_PATH = "";
        public const string DATA_PATH = "\\clkit\\service\\Dock";
        public const string LOG_PATH = "\\log";
        public const string INI_PATH = "\\ini";
        public const string TMP_PATH = "\\tmp";

        public static string GetWorkPath()
        {
            if (String.IsNullOrEmpty(WORK_PATH))
            {
                string folderPath = Environment
                         .GetFolderPath(Environment.SpecialFolder.Personal);
                WORK_PATH = folderPath + DATA_PATH;
            }
            CheckPath(WORK_PATH);
            return WORK_PATH;
        }

        public static string GetLogPath()
        {
            string root = GetWorkPath();
            string mPath = root + LOG_PATH;
            return mPath;
        }

        public static string GetIniPath()
        {
            string root = GetWorkPath();
            string mPath = root + INI_PATH;
            return mPath;
        }

        public static string GetTmpPath()
        {
            string root = GetWorkPath();
            string mPath = root + TMP_PATH;
            return mPath;
        }

        /// <summary>
        /// Returns null when the path exists or every missing level was created; otherwise it stops
        /// at the first failing level and returns that CreateDir error. "C:\a\b" starts at "C:" and
        /// creates "C:\a", then "C:\a\b". A UNC path "\\srv\share\x" splits into two empty fields
        /// first, so it starts at "\\srv" and continues with share. A missing path with no
        /// backslash throws, since paths[1] doesn't exist.
        /// </summary>
        public static String CheckPath(String mPath)
        {
            String err = null;
            if (!Directory.Exists(mPath))
            {
                String[] paths = mPath.Split('\\');
                String tmpPath = paths[0];
                int rootLvl = 1;
                if (String.IsNullOrEmpty(paths[1])) {
                    tmpPath = "\\\\" + paths[2];
                    rootLvl = 3;
                }

                for (int i = rootLvl; i < paths.Length; i++)
                {
                    tmpPath = tmpPath + "\\" + paths[i];
                    if (!Directory.Exists(tmpPath))
                    {
                        err = CreateDir(tmpPath);
                        if (err != null)
                        {
                            break;
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Creates the folder, then adds an allow rule giving the account running the process full
        /// control. An exception in either step becomes an error string, so the folder may already
        /// exist when an error is returned.
        /// </summary>
        public static String CreateDir(String mPath)
        {
            String err = null;
            try
            {
                Directory.CreateDirectory(mPath);
                DirectorySecurity dSecurity = Directory.GetAccessControl(mPath);
                dSecurity.AddAccessRule(new FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().Name, 
                    FileSystemRights.FullControl, AccessControlType.Allow));
                Directory.SetAccessControl(mPath, dSecurity);
            }
            catch (Exception ex)
            {
                err = "CheckPath - Error: " + ex.Message;
            }
            return err;
        }

        /// <summary>
        /// File.Copy runs without overwrite, so an existing destination file comes back as an error
        /// instead of being replaced.
        /// </summary>
        public static String CopyFile(String mScrFile, String mDestFile)
        {
            String err = null;
            try
            {
                File.Copy(mScrFile, mDestFile);
            }
            catch (Exception ex)
            {
                err = "CopyFile - Error: " + ex.Message;
            }
            return err;
        }

        /// <summary>
        /// Replaces each character that isn't an ASCII letter, digit or whitespace with the string
        /// MatchEvaluator returns for it. "Café (1)!" becomes "Caf 9101": é is dropped, the
        /// parentheses become 9 and 0, and ! becomes 1.
        /// </summary>
        public static String RepalceSpecialSymbol(string input)
        {
            string pattern = @"[^a-zA-Z0-9\s]";
            string evaluator = Regex.Replace(input,
                            pattern,
                            new MatchEvaluator(MatchEvaluator));

            return evaluator;
        }

        /// <summary>
        /// Each match is a single character. The ten symbols !@#$%^&amp;*() map to the digits 1
        /// through 9 and then 0, in that order; quotes and every other symbol map to empty text,
        /// which removes them.
        /// </summary>
        private static string MatchEvaluator(Match match)
        {
            char symbol = match.Value[0];
            switch (symbol)
            {
                case '!':
                    {
                        return "1";
                    }
                case '@':
                    {
                        return "2";
                    }
                case '#':
                    {
                        return "3";
                    }
                case '$':
                    {
                        return "4";
                    }
                case '%':
                    {
                        return "5";
                    }
                case '^':
                    {
                        return "6";
                    }
                case '&':
                    {
                        return "7";
                    }
                case '*':
                    {
                        return "8";
                    }
                case '(':
                    {
                        return "9";
                    }
                case ')':
                    {
                        return "0";
                    }
                case '\'':
                    {
                        return "";
                    }
                case '"':
                    {
                        return "";
                    }
            }
            return "";
        }
    }
}
