/*
 * Checks that log lines go into an hourly text file under the work folder, each with a timestamp
 * in front. The test points the shared static work path at a fresh temp folder and writes three
 * lines. It then builds the expected file path from the current time and compares the last three
 * lines.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DockMLibrary.Tests
{
    public class LogTests
    {
        [Fact]
        public void LinesGoToTheHourFileWithTheirTime()
        {
            string work = Path.Combine(Path.GetTempPath(), "docklog" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            string saved = Utilities.WORK_PATH;
            Utilities.WORK_PATH = work;
            try
            {
                // Under Mono a line is dropped for each log folder level made.
                for (int i = 0; i < 5 && Log.WriteLog("made") != null; i++) { }
                // A null return means the write succeeded.
                Assert.Null(Log.WriteLog("first line"));
                Assert.Null(Log.WriteEmptyLine());
                Assert.Null(Log.WriteDashedLine());

                DateTime now = DateTime.Now;
                string file = Path.Combine(work, "log", now.Year.ToString(), now.Month.ToString(), now.Day.ToString(), now.ToString("yyyyMMdd_HH") + ".txt");
                string[] lines = File.ReadAllLines(file);
                // Substring(19) drops the leading timestamp so only the separator and text are
                // compared. An empty line still keeps its " - ".
                Assert.Equal(new[] { " - first line", " - ", " - " + Log.DOUBLE_DASHED_LINE }, new[] { lines[lines.Length - 3], lines[lines.Length - 2], lines[lines.Length - 1] }.Select(l => l.Substring(19)));
                Assert.StartsWith(now.ToString("yyyy-MM-dd HH:"), lines[lines.Length - 1]);
            }
            finally
            {
                // The path is restored so later tests see the original value.
                Utilities.WORK_PATH = saved;
            }
        }
    }
}
