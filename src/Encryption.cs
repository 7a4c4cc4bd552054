/*
 * Wraps the Key class from the Encryption.Keys namespace in calls that return text and report
 * exceptions through an out string. DeMixData applies decryption to a ';'-separated list.
 */
using System;
using System.Collections.Generic;

namespace DockMLibrary
{
    class Encryption
    {
        public string Endata(string data, out string error)
        {
            error = null;

            string output = "";
            try
            {
                // global:: is required because, inside DockMLibrary, the name Encryption resolves
                // to this class rather than to the namespace. On an exception the method returns
                // "" and puts the message in error.
                global::Encryption.Keys.Key key = new global::Encryption.Keys.Key();
                output = key.Encryption(512, data);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return output;
        }

        public string Dedata(string data, out string error)
        {
            error = null;

            string output = "";
            try
            {
                global::Encryption.Keys.Key key = new global::Encryption.Keys.Key();
                output = key.Decryption(512, data);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return output;
        }

        /// <summary>
        /// Discards the error, so a failed decryption shows only as an empty result.
        /// </summary>
        public string Dedata(string data)
        {
            string error = null;

            return Dedata(data, out error);
        }

        public string DeMixData(string inData)
        {
            string outData = "";

            // Each ';'-separated piece is decrypted on its own, and the pieces are rejoined in
            // order with ';'. For example, "a;b" yields two decrypted values separated by one ';'.
            // A piece that fails becomes "", so the number of separators is kept.
            string[] sa = inData.Split(';');

            List<string> list = new List<string>();
            foreach (string s in sa)
            {
                string error;
                string inp = Dedata(s, out error);
                list.Add(inp);
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    outData += ";";

                outData += list[i];
            }

            return outData;
        }
    }
}
