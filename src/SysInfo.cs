/*
 * Finds a local hard disk through a WMI query and builds a document-capture folder on it, creating
 * each missing level and caching every path in instance fields. The constructor is private, so the
 * static instance field is the single shared object, and the cached paths last for the life of the
 * process.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.IO;

namespace DockMLibrary
{
    public sealed class SysInfo
    {
        private string HARD_DISK = null;
        private string BWS = null;
        private string BWS_SERVR = null;
        private string BWS_SERVR_DOC_C =null;

        public static readonly SysInfo instance = new SysInfo();
        private SysInfo()
        {
        }

        /// <summary>
        /// Builds the disk path plus \brimswebservice\server\dc one level at a time; for example,
        /// with drive D: chosen the result is D:\brimswebservice\server\dc. Returns null if any
        /// step throws.
        /// </summary>
        public string GetDocumentCapturePath()
        {
            string List = null;
            try
            {
                if (HARD_DISK == null) GetHardDisk();
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS))
                        Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR))
                        Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_DOC_C == null)
                {
                    BWS_SERVR_DOC_C = BWS_SERVR + "\\dc";
                    if (!Directory.Exists(BWS_SERVR_DOC_C))
                        Directory.CreateDirectory(BWS_SERVR_DOC_C);
                }
                List = BWS_SERVR_DOC_C;
            }
            catch (Exception err)
            {
                // Forget the folders, so the next call makes the missing ones again.
                BWS = BWS_SERVR = BWS_SERVR_DOC_C = null;
                Log.WriteLog(err.Message);
            }
            return List;
        }
        /// <summary>
        /// Picks the last drive the query returns, so with C: and D: the disk is D:. An empty list
        /// makes list[count - 1] throw, which GetDocumentCapturePath catches and logs.
        /// </summary>
        public string GetHardDisk()
        {
            if (HARD_DISK == null)
            {
                List<string> list = GetHardDisks();
                int count = list.Count;
                string temp = list[count - 1];
                HARD_DISK = temp;
            }
            return HARD_DISK;
        }
        private List<string> GetHardDisks()
        {
            SelectQuery query = new SelectQuery("select * from win32_logicaldisk where DriveType=3"); // 2 means searching floppy(A,B), 3 means searching all hard   
            List<String> list = new List<String>();
            using (ManagementObjectSearcher search = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection disks = search.Get())
            foreach (ManagementObject mo in disks)
            {
                // Each ManagementObject is disposed right after its DeviceID is read.
                using (mo) list.Add(mo["DeviceID"].ToString());
            }
            return list;
        } 
    }
}
