/*
 * Handles one image upload from a mobile device. Named form fields supply an encrypted device
 * string, a numeric type, a unit and a note, and the first file part holds the image. Upload runs
 * GetInputData, then simple validation, then CheckData, which decrypts the string and resolves the
 * device phone to an Asset_ID. SaveDockData then numbers the note against earlier uploads, writes
 * the image as a JPEG under year, month and day folders, and inserts a DocCapture row pointing at
 * the file. Instance fields carry state between these steps, so the calls must run in this order.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;
using System.Text;
using System.Collections.Generic;

using Encryption.Keys;

using DockMLibrary.MultiPartData;

namespace DockMLibrary.MultiDataUpload
{
    public class DocCaptureInfo
    {
        /// <summary>
        /// Filled by GetInputData and read by the SQL builders. These fields are never reset, so a
        /// reused instance keeps earlier values for any field a later request omits.
        /// </summary>
        private string data = "";
        private string type = "";
        private string unit = "";

        private string note = "";

        public const string MSG_DATA_NO_CORRECT = "The data is not correct!";
        public const string MSG_DATA_CHECK_ERR = "Check data error!";
        public const string MSG_DATA_NO_PIN = "Device is not existing in system!";
        public const string MSG_DATA_SAVE_ERR = "Save data error!";

        private DataProMs mDataProMs = new DataProMs();

        private string strPhone = "";
        private string assetId = "";

        /// <summary>
        /// Returns null on success or a message on failure. Checks run in the order data, type,
        /// unit, then device lookup. fileParas must hold at least one part, because only the first
        /// is saved and an empty list throws.
        /// </summary>
        public string Upload(List<DataPara> dataParas, List<FilePara> fileParas)
        {
            string strResult = null;

            Log.WriteLog("Image Upload Process start.");

            GetInputData(dataParas);

            // getInteger returns -1 for text that is not an integer, including the empty default,
            // so a missing type field gives "unknown type.".
            int check = getInteger(type);
            if(string.IsNullOrEmpty(data))
                return "empty data.";

            if (check == -1)
                return "unknown type.";

            if(string.IsNullOrEmpty(unit))
                return "empty unit.";
            
            Log.WriteLog("Check Data start.");
            strResult = CheckData();
            if (strResult != null)
            {
                Log.WriteLog("Check Data NG.");
                return strResult;
            }
            Log.WriteLog("Check Data OK.");
           
            //Save Data
            strResult = SaveDockData(fileParas[0]);
            
            Log.WriteLog("Image Upload Process end");
            return strResult;
        }

        /// <summary>
        /// Field names are matched case-insensitively. Unknown names are ignored, and a repeated
        /// name keeps its last value.
        /// </summary>
        private void GetInputData(List<DataPara> dataParas)
        {
            foreach(DataPara dataPara in dataParas)
            {
                if (dataPara.Name.ToLower() == "data")
                {
                    data = dataPara.Data;
                }
                else if (dataPara.Name.ToLower() == "type")
                {
                    type = dataPara.Data;
                }
                else if (dataPara.Name.ToLower() == "unit")
                {
                    unit = dataPara.Data;
                }
                else if (dataPara.Name.ToLower() == "note")
                {
                    note = dataPara.Data;
                }
            }
        }

        /*
         * Decoding the data from Mobile, and check the valid of data
         * xxxxxxxxxxxxxxxx,c 
         */
        private string CheckData()
        {
            // Decryption is called with 256 and the raw data string. The decrypted text must split
            // on commas into exactly two parts; only the first is used, as the device phone
            // number.
            Key k256 = new Key();
            string decode = k256.Decryption(256, data);

            if(decode.IndexOf(",") == -1)
            {
                return MSG_DATA_NO_CORRECT;
            }

            string[] checkStr = decode.Split(',');
            if(checkStr.Length != 2)
            {
                return MSG_DATA_NO_CORRECT;
            }

            strPhone = checkStr[0];
            
            string strSql = "SELECT * FROM Brims.dbo.Asset WHERE Asset_Phone='" + EscapeSql(strPhone) + "'";
            DataTable dTable;
            string strResult = mDataProMs.GetData(ConfigData.FRIMS_CON, strSql, out dTable);
            if(strResult != null)
            {
                return MSG_DATA_CHECK_ERR;
            }

            // Zero matches and several matches are both rejected; only a single asset with that
            // phone sets assetId.
            if(dTable != null && dTable.Rows.Count == 1)
            {
                assetId = dTable.Rows[0]["Asset_ID"].ToString().TrimEnd();            
            }
            else
            {
                return MSG_DATA_NO_PIN;
            }

            return null;
        }

        /*
         * Save the data into DB.
         */
        private string SaveDockData(FilePara filePara)
        {
            string strResult = null;

            // Stays 0 when no earlier upload matches, which leaves the note without a number
            // suffix.
            int no = 0;

            string strSQLChk = this.GetCheckUploadedDataSql();

            DataTable dTable = null;

            Log.WriteLog("Check Uploaded Image info process start.");
            strResult = mDataProMs.GetData(ConfigData.FRIMS_CON, strSQLChk, out dTable);
            Log.WriteLog("Check Uploaded Image info process end.");
            if (strResult != null)
                return MSG_DATA_CHECK_ERR;

            // Earlier rows with the same asset, type and unit and a matching note prefix decide
            // the suffix. Two earlier rows give no = 3, so the note "load" is stored as "load 3".
            // A note that merely begins with the same text also counts, because the check uses
            // LIKE with a trailing %.
            if(dTable != null && dTable.Rows.Count > 0)
            {
                no = dTable.Rows.Count + 1;
            }
           
            // The image is written before the row is inserted, so a file-save failure ends the
            // upload with no database change.
            string strFn = "";
            //Save as file
            strResult = SaveAsFile(filePara.Data, out strFn);
            if (strResult != null)
            {
                Log.WriteLog("Save Image into file process error.");
                return strResult;
            }

            //Insert into DB
            Log.WriteLog("Save Image info process start.");
            string strSQL = GetInsertImgAsFileSql(strFn, no);
            strResult = mDataProMs.SetData(ConfigData.FRIMS_CON, strSQL);
            Log.WriteLog("Save Image info process end.");

            Log.WriteLog("Save Image info process redult."+strResult);

            return strResult;
        }

        /// <summary>
        /// Depends on GetCheckUploadedDataSql having already cut the note and unit fields to 99
        /// characters. After the number suffix is added, both values are cut to 99 again.
        /// </summary>
        private string GetInsertImgAsFileSql(string strFn, int no)
        {
            string strNote = note;
            string strUnit = unit;

            if (no > 0)
                strNote += " " + no.ToString();

            if (strNote.Length > 99)
                strNote = strNote.Substring(0, 99);

            if (strUnit.Length > 99)
                strUnit = strUnit.Substring(0, 99);

            StringBuilder sB = new StringBuilder(13);
            sB.Append("insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit)");
            sB.Append(" values ('");
            sB.Append(EscapeSql(assetId));
            sB.Append("', '");
            // The capture time is stored as UTC, while the folder and file names are built from
            // local time.
            sB.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            sB.Append("', '");
            sB.Append(EscapeSql(type));
            sB.Append("', '");
            // DC_Url stores the full file path built by SaveAsFile.
            sB.Append(EscapeSql(strFn));
            sB.Append("', '");
            sB.Append(EscapeSql(strNote));
            sB.Append("', '");
            sB.Append(EscapeSql(strUnit));
            sB.Append("')");

            return sB.ToString();
        }

        /*
         * Save the file as the file path, 
         * @ strFn : returned the file name (path).
         */
        private string SaveAsFile(byte[] bytes, out string strFn)
        {
            Log.WriteLog("Save Image into file process start.");

            // ToFileTimeUtc counts 100-nanosecond intervals since 1601 UTC. That count becomes the
            // file name stem, prefixed with the asset ID.
            string strFileNm = DateTime.Now.ToFileTimeUtc().ToString();

            int yy = DateTime.Now.Year;
            int mm = DateTime.Now.Month;
            int dd = DateTime.Now.Day;

            strFn = null;

            try
            {
                string strPath = SysInfo.instance.GetDocumentCapturePath();
                
                // Folders nest as root, year, month and day with unpadded numbers, so month 3
                // gives folder "3", not "03". Each level is created if absent before the next one
                // is added.
                strPath = strPath +  "\\" + yy.ToString();
                CheckPath(strPath);
                
                strPath = strPath + "\\" + mm.ToString();
                CheckPath(strPath);
                
                strPath = strPath + "\\" + dd.ToString();
                CheckPath(strPath);

                strFn = strPath + "\\" + assetId + "_" + strFileNm + ".jpg";
                
                // GDI+ decodes the bytes and re-encodes them as JPEG, so any format
                // Image.FromStream reads is accepted. Bytes that are not an image throw and end as
                // MSG_DATA_SAVE_ERR.
                using (MemoryStream ms = new MemoryStream(bytes))
                using (Bitmap bitmap = (Bitmap)Image.FromStream(ms))
                    bitmap.Save(strFn, ImageFormat.Jpeg);
            }
            catch (Exception e)
            {
                Log.WriteLog(e.Message);
                return MSG_DATA_SAVE_ERR;
            }
            Log.WriteLog("Save Image into file process end.");
            return null;
        }

        /// <summary>
        /// Creation errors are swallowed; a missing folder then shows up as a failure in
        /// bitmap.Save.
        /// </summary>
        private void CheckPath(string mPath)
        {
            if (!Directory.Exists(mPath))
            {
                try
                {
                    Directory.CreateDirectory(mPath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Sums the digits of code and compares the total with sum, so "123" with "6" passes. A
        /// non-digit character adds -1 through getInteger, and a sum that parses to 0 always fails.
        /// </summary>
        private bool CheckSum(string code, string sum)
        {
            int len = code.Length;
            int sumI = 0;
            int info = getInteger(sum);
            if (info == 0)
                return false;
            for (int i = 0; i < len; i++)
            {
                string strTmp = code.Substring(i, 1);
                sumI += getInteger(strTmp);
            }
            if (info != sumI)
                return false;
            return true;
        }

        private int getInteger(string str)
        {
            int kb = 0;
            try
            {
                kb = Convert.ToInt32(str);
            }
            catch
            {
                kb = -1;
            }
            return kb;
        }
        
        /// <summary>
        /// Also cuts the note and unit fields themselves to 99 characters, which the later insert
        /// depends on.
        /// </summary>
        private string GetCheckUploadedDataSql()
        {
            if (note.Length > 99)
                note = note.Substring(0, 99);

            if (unit.Length > 99)
                unit = unit.Substring(0, 99);

            StringBuilder sB = new StringBuilder(13);
            sB.Append("SELECT * FROM brims.dbo.DocCapture WHERE Asset_ID='");
            sB.Append(EscapeSql(assetId));
            sB.Append("' AND DC_Type='");
            sB.Append(EscapeSql(type));
            sB.Append("' AND DC_Note LIKE '");
            sB.Append(EscapeSql(note));
            sB.Append("%' AND DC_Unit='");
            sB.Append(EscapeSql(unit));
            sB.Append("'");

            return sB.ToString();
        } 

        /// <summary>
        /// Doubles single quotes in values placed between quotes in the SQL text; null is returned
        /// unchanged.
        /// </summary>
        private string EscapeSql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
    }
}
