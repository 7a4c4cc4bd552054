using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DockMLibrary;
using DockMLibrary.Local;

namespace DockExample
{
    /// <summary>
    /// Plays the web service's part: loads the settings once, then runs the job named on the
    /// command line with its arguments and prints the answer.
    ///   DockExample.exe GetUser 4165550101
    ///   DockExample.exe GetLoadHeader 4165550101 "{\"Trm\":\"TOR\",\"Door\":\"12\"}"
    ///   DockExample.exe UploadDocImage TOKEN 6 "UNIT1;damaged" @photo.jpg   (@file: its bytes in Base64)
    ///   DockExample.exe UploadDocCaptureInfo body.txt
    ///   DockExample.exe WriteLog "a line"
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: DockExample.exe JOB [ARGUMENT ...]");
                return 2;
            }
            string config = ConfigData.GetConfigData();
            if (config != "OK")
            {
                Console.WriteLine("Error");
                Console.WriteLine(config);
                return 1;
            }
            string job = args[0];
            string[] values = args.Skip(1).Select(a => a.StartsWith("@") ? Convert.ToBase64String(File.ReadAllBytes(a.Substring(1))) : a).ToArray();
            object answer;
            if (job == "UploadDocCaptureInfo")
            {
                using (FileStream stream = File.OpenRead(values[0]))
                    answer = new MultiPartDataPro().UploadDocCaptureInfo(stream);
            }
            else if (job == "WriteLog")
            {
                answer = Log.WriteLog(values[0]);
            }
            else
            {
                object target = job == "GetData" || job == "SetData" ? (object)new DockLocal() : new Process();
                MethodInfo method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == job && m.GetParameters().Length == values.Length && m.GetParameters().All(p => p.ParameterType == typeof(string)));
                if (method == null)
                {
                    Console.WriteLine("Unknown job or wrong number of arguments: " + job);
                    return 2;
                }
                answer = method.Invoke(target, values);
            }
            Result result = answer as Result;
            if (result == null)
            {
                // The string jobs answer null for success, else the error.
                result = new Result();
                if (answer != null)
                {
                    result.Title = "Error";
                    result.Detail.Add((string)answer);
                }
            }
            Console.WriteLine(result.Title);
            foreach (string line in result.Detail)
                Console.WriteLine(line);
            return result.Title == "OK" ? 0 : 1;
        }
    }
}
