/*
 * Parses a multipart form body from a stream into text parts (dataParas) and binary parts
 * (fileParas). Parser treats the first line starting with "--" as the boundary. GetPartData then
 * reads one part, picks text or file handling from its first header line, and recurses while the
 * part ends at a line exactly equal to the boundary. A shared byte counter, offset, is advanced by
 * both ReadLine overloads and lets GetFileData cut the file bytes exactly out of a raw copy. One
 * instance parses one stream, since offset and the lists are never reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DockMLibrary.MultiPartData
{
    public class MultiPart
    {
        private int offset = 0;
        private string contentType = "Content-Type: ";
        private string contentDisp = "Content-Disposition: ";
        private string textPlain = "text/plain";

        public List<DataPara> dataParas = new List<DataPara>();
        public List<FilePara> fileParas = new List<FilePara>();

        public void Parser(Stream stream)
        {
            //Read the first boundary
            string str = ReadLine(stream);
            while (str != null && !str.StartsWith("--"))
            {
                str = ReadLine(stream);
            }
            //Read the DataPara
            string boundary = str;
            // If the stream ends before any line starts with "--", nothing is parsed and both
            // lists stay empty.
            if (boundary == null)
            {
                return;
            }
            GetPartData(stream, boundary);
        }

        private void GetPartData(Stream stream, string boundary)
        {
            string str = ReadLine(stream);
            if (str == null)
            {
                return;
            }
            // When the first header is Content-Type, the part is text only for text/plain. A part
            // whose first header is Content-Disposition is always stored as a FilePara. Any other
            // first line stops parsing.
            if(str.StartsWith(contentType))
            {
                string strType = str.Substring(contentType.Length);
                if(strType.StartsWith(textPlain))
                {
                    DataPara dataPara = new DataPara();
                    dataParas.Add(dataPara);
                    str = GetDataPara(stream, boundary, dataPara);
                }
                else
                {
                    FilePara filePara = new FilePara();
                    fileParas.Add(filePara);
                    str = GetFilePara(stream, boundary, filePara);
                }
            }
            else if(str.StartsWith(contentDisp))
            {
                FilePara filePara = new FilePara();
                fileParas.Add(filePara);
                string strName = str.Substring(contentDisp.Length);

                string[] strSubs = strName.Split(';');
                // The file name comes from the third ;-separated segment. For form-data;
                // name="file"; filename="a.jpg" that segment is filename="a.jpg", which yields
                // a.jpg.
                if (strSubs.Length > 2)
                    filePara.FileName = strSubs[2].Split('=')[1].Replace("\"", "");
                str = GetFileData(stream, boundary, filePara);
            }

            // The closing boundary ends with an extra "--", so it fails this exact comparison and
            // ends the recursion; each further part adds one level of recursion.
            if (str == boundary)
            {
                GetPartData(stream, boundary);
            }
        }

        private string GetDataPara(Stream stream, string boundary, DataPara dataPara)
        {
            string str = ReadLine(stream);
            if(str != null && str.StartsWith(contentDisp))
            {
                string strName = str.Substring(contentDisp.Length);
                // Takes the text after the first = and removes the quotes, so name="data" gives
                // data.
                dataPara.Name = strName.Split('=')[1].Replace("\"", "");
            }
            //Blank line
            str = ReadLine(stream);
            //Read data
            str = ReadLine(stream);
            // Value lines are joined with no separator, so a value spread over lines "ab" and "cd"
            // becomes "abcd". The boundary line that stops the loop is returned to GetPartData.
            StringBuilder strData = new StringBuilder();
            while(str != null && !str.StartsWith(boundary))
            {
                strData.Append(str);
                str = ReadLine(stream);
            }
            dataPara.Data = strData.ToString();
            return str;
        }

        private string GetFilePara(Stream stream, string boundary, FilePara filePara)
        {
            string str = ReadLine(stream);
            if(str != null && str.StartsWith(contentDisp))
            {
                string strName = str.Substring(contentDisp.Length);

                string[] strSubs = strName.Split(';');
                if (strSubs.Length > 2)
                    filePara.FileName = strSubs[2].Split('=')[1].Replace("\"", "");
            }
            
            str = GetFileData(stream, boundary, filePara);

            return str;
        }
        
        private string GetFileData(Stream stream, string boundary, FilePara filePara)
        {
            // Discards one line, normally the blank line after the headers; pos then marks the
            // offset where the file bytes begin.
            string str = ReadLine(stream);

            MemoryStream fileStream = new MemoryStream();

            filePara.pos = offset;

            str = ReadLine(stream, fileStream);

            while (str != null && !str.StartsWith(boundary))
            {
                str = ReadLine(stream, fileStream);
            }

            if (str == null)
            {
                fileStream.Close();
                throw new InvalidDataException("Multipart boundary not found.");
            }

            // Every byte from pos onward, including the boundary line, was counted into offset.
            // Subtracting the boundary text and 4 bytes (the CR LF before the boundary and the one
            // ending it) leaves the file length. For 100 data bytes and a 40-character boundary
            // line, offset grows by 100 + 2 + 40 + 2 = 144, and 144 - 40 - 4 = 100.
            filePara.len = offset - filePara.pos - str.Length - 4;
            if (filePara.len < 0 || filePara.len > fileStream.Length)
            {
                fileStream.Close();
                throw new InvalidDataException("Invalid multipart file length.");
            }
            //Get the file data
            byte[] bytes = fileStream.ToArray();
            // The bytes come from the raw copy rather than from decoded lines, so CR and LF bytes
            // inside the file survive and UTF-8 decoding does not touch the content.
            byte[] mydata = new byte[filePara.len];
            Array.Copy(bytes, 0, mydata, 0, mydata.Length);

            filePara.Data = mydata;
            fileStream.Close();

            return str;
        }

        /// <summary>
        /// Reads bytes up to and including LF and returns the text before it, decoded as UTF-8. CR
        /// bytes are dropped wherever they occur. Returns null only when the stream is already at
        /// its end, and a last line without LF is returned as read. Each consumed byte, LF
        /// included, adds one to offset.
        /// </summary>
        public string ReadLine(Stream stream)
        {
            int cr = -1;
            string sR = "";

            using (MemoryStream memStream = new MemoryStream())
            {
                cr = stream.ReadByte();
                if (cr == -1)
                {
                    return null;
                }

                while (cr != -1)
                {
                    offset++;
                    if (cr == '\n' || cr == '\r')
                    {
                        if (cr == '\n')
                        {
                            break;
                        }
                        cr = stream.ReadByte();
                    }
                    else
                    {
                        memStream.WriteByte((byte)cr);
                        cr = stream.ReadByte();
                    }
                }

                byte[] btTemp = memStream.ToArray();
                sR = System.Text.Encoding.UTF8.GetString(btTemp);
            }
            return sR;
        }

        /// <summary>
        /// Uses the same line rule as the single-stream ReadLine, but also writes every byte read,
        /// terminator included, to fileStream so GetFileData can recover the exact bytes.
        /// </summary>
        public string ReadLine(Stream stream, Stream fileStream)
        {
            int cr = -1;
            string sR = "";

            using (MemoryStream memStream = new MemoryStream())
            {
                cr = stream.ReadByte();
                if (cr == -1)
                {
                    return null;
                }
                fileStream.WriteByte((byte)cr);

                while (cr != -1)
                {
                    offset++;
                    if (cr == '\n' || cr == '\r')
                    {
                        if (cr == '\n')
                        {
                            break;
                        }
                        cr = stream.ReadByte();
                        fileStream.WriteByte((byte)cr);
                    }
                    else
                    {
                        memStream.WriteByte((byte)cr);
                        cr = stream.ReadByte();
                        fileStream.WriteByte((byte)cr);
                    }
                }

                byte[] btTemp = memStream.ToArray();
                sR = System.Text.Encoding.UTF8.GetString(btTemp);
            }
            return sR;
        }
    }
}
