/*
 * Carries one dock record as plain strings and serves both as the JSON shape exchanged with
 * callers and as the row shape of the SaveDockLocal table. AddDate and AddTime hold yyyyMMdd and
 * HHmmss text, which DockUpdateMsLocal compares as numbers.
 */
using System;

namespace DockMLibrary.Local
{
    public class DockLocalObject
    {
        public string Customer { get; set; }
        public string TelNo { get; set; }
        public string Guid { get; set; }
        public string Trm { get; set; }
        public string User { get; set; }
        public string Unit { get; set; }
        public string Trip { get; set; }
        public string Type { get; set; }
        public string Method { get; set; }
        public string ProNo { get; set; }
        public string DestTrm { get; set; }
        public string Pcs { get; set; }
        public string Skid { get; set; }
        public string Wt { get; set; }
        public string Data { get; set; }
        public string AddDate { get; set; }
        public string AddTime { get; set; }
       
    }
}
