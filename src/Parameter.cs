/*
 * Builds a fixed list of connection-setting entries and passes each through Encryption.Endata,
 * then feeds that output to Encryption.Dedata. Both results are kept in lists that stay
 * index-aligned with the input.
 */
namespace DockMLibrary
{
    using System.Collections.Generic;

    class Parameter
    {
        /// <summary>
        /// These lists are instance fields, so every checkData call appends another sixteen entries
        /// and then walks the whole input list again. A second call adds 32 more results to each
        /// output list, bringing each to 48.
        /// </summary>
        List<string> inputData     = new List<string>();
        List<string> encodeData    = new List<string>();
        List<string> decodeData    = new List<string>();

        public void checkData() {
            inputData.Add(@"Driver={SQL Server}");
            inputData.Add(@"Server=dataserver.example");
            inputData.Add(@"Database=MinovioMobile");
            inputData.Add(@"UID=sa");
            inputData.Add(@"PWD=<PASSWORD>");

            inputData.Add(@"Server=dataserver.example");
            inputData.Add(@"Database=Brims");
            inputData.Add(@"UID=sa");
            inputData.Add(@"PWD=<PASSWORD>");

            inputData.Add(@"Driver={iSeries Access ODBC DRIVER}");
            inputData.Add(@"System=10.10.10.201");
            inputData.Add(@"System=10.10.10.202");
            inputData.Add(@"DSN=AS400");
            inputData.Add(@"UID=<USER>");
            inputData.Add(@"PWD=<PASSWORD>");
            inputData.Add(@"Protocol=TCPIP");
            Encryption     enc = new Encryption();
            // Each call writes its error text to mErr through out, and the next call overwrites
            // it, so after the loop only the last Dedata result remains.
            string           mErr;
            foreach (string t in inputData) {
                string encodedString = enc.Endata(t, out mErr);
                string decodedString = enc.Dedata(encodedString, out mErr);
                encodeData.Add(encodedString);
                decodeData.Add(decodedString);
            }//for t
            // c0 and c1 are equal after the loop, since every input adds exactly one entry to each
            // list.
            int  c0 = encodeData.Count;
            int  c1 = decodeData.Count;
        }//checkData() 

    }//class Parameter
}//namespace DockMLibrary
