/*
 * Validates an encrypted upload token and stores one base64 image for the asset the token names.
 * Upload runs CheckData first. CheckData decrypts the token, checks a digit sum against the
 * separate checksum, maps the type letter and looks the asset up by its pin. That fills the
 * assetId and type fields, which SaveDockData and both SQL builders read. SaveDockData then counts
 * earlier captures with the same unit and note, writes the decoded image as a JPEG in a dated
 * folder, and inserts a DocCapture row pointing at that file. Each step reports failure as a
 * message string and success as null.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using Encryption.Keys;

namespace DockMLibrary
{
    class UploadImage
    {
        /// <summary>
        /// Upload hands these messages back to its caller, or whatever SetData returns, so callers
        /// test the result against null to detect success.
        /// </summary>
        public const string MSG_DATA_NO_CORRECT = "The data is not correct!";
        public const string MSG_DATA_CHECK_ERR = "Check data error!";
        public const string MSG_DATA_NO_PIN = "Pin is not existing!";
        public const string MSG_DATA_SAVE_ERR = "Save data error!";
        /// <summary>
        /// Database helper created once per instance and shared by the asset lookup, the capture
        /// count and the insert.
        /// </summary>
        private DataProMs mDataProMs;

        /// <summary>
        /// Constructor inputs: only CheckData uses token and checksum, and only SaveDockData uses
        /// note and base64Image.
        /// </summary>
        private String token;
        private String checksum;
        private String note;
        private String base64Image;

        /// <summary>
        /// A successful CheckData fills these. SaveDockData and its helpers read assetId and type,
        /// which stay null and 0 until CheckData has passed.
        /// </summary>
        private String strPin;
        private String assetId;
        private String strBBYID;
        private int type; // 23 = Unit; 24 = Box/Label;
        private String errmsg;


        /// <summary>
        /// Only stores the arguments; nothing is decrypted, decoded or checked until Upload runs.
        /// </summary>
        public UploadImage(String token, String checksum, String note, String base64Image)
        {
            mDataProMs = new DataProMs();
            this.token = token;
            this.checksum = checksum;
            this.note = note;
            this.base64Image = base64Image;
        }

        /// <summary>
        /// Returns null on success or an error message. Saving is attempted only after CheckData
        /// returned null, because it needs the asset ID and type that CheckData sets.
        /// </summary>
        public String Upload()
        {
            Log.WriteLog("Image Upload Process start.");
            Log.WriteLog("Check Data start.");
            String err = CheckData();
            if (err != null)
            {
                Log.WriteLog("Check Data NG.");
                return err;
            }
            else
            {
                Log.WriteLog("Check Data OK.");
                err = SaveDockData(note, base64Image);
                Log.WriteLog("Image Upload Process end");
                return err;
            }
        }

        /// <summary>
        /// Accepts the token only if it decrypts to exactly three comma-separated fields: a pin, a
        /// digit code whose digit sum equals the checksum argument, and a type letter. For example,
        /// a decrypted "P100,1234,U" with checksum "10" passes, since 1+2+3+4 = 10, and sets type
        /// to 23.
        /// </summary>
        private String CheckData()
        {
            Key key = new Key();
            String decryption = key.Decryption(256, token);
            if (decryption.IndexOf(",") == -1)
            {
                return MSG_DATA_NO_CORRECT;
            }
            String[] strs = decryption.Split(',');
            // Text without a comma splits into one field, so anything other than three fields is
            // rejected the same way.
            if (strs.Length != 3)
            {
                return MSG_DATA_NO_CORRECT;
            }
            if (!CheckSum(strs[1], checksum))
            {
                return MSG_DATA_NO_CORRECT;
            }
            // Only the exact uppercase letters U and L are accepted; lowercase or any other third
            // field fails.
            if (strs[2] == "U")
            {
                type = 23;
            }
            else if (strs[2] == "L")
            {
                type = 24;
            }
            else
            {
                return MSG_DATA_NO_CORRECT;
            }

            strPin = strs[0];
            // Quotes in the pin are doubled so the value stays inside one SQL string literal.
            String sql = "SELECT * FROM Brims.dbo.Asset WHERE Asset_Pin='" + strPin.Replace("'", "''") + "'";
            DataTable dt;
            String reErr = mDataProMs.GetData(ConfigData.FRIMS_CON, sql, out dt);
            if (reErr != null)
            {
                return MSG_DATA_CHECK_ERR;
            }

            // Exactly one asset must match; zero rows and several rows both produce the
            // unknown-pin message. Trailing spaces are trimmed from the ID, because it becomes
            // part of the file name and of the later SQL.
            if (dt != null && dt.Rows.Count == 1)
            {
                assetId = dt.Rows[0]["Asset_ID"].ToString().TrimEnd();
                strBBYID = dt.Rows[0]["Asset_BBID"].ToString().TrimEnd();
            }
            else
            {
                return MSG_DATA_NO_PIN;
            }

            return null;
        }

        /// <summary>
        /// Needs assetId and type from CheckData. The capture count is read before the file is
        /// written. The row is inserted only after the file was saved, so DC_Url names a file that
        /// exists at insert time.
        /// </summary>
        public String SaveDockData(String note, String ImgIn)
        {
            String err = null;


            //get data count;
            int cntNo = 0;
            String sqlNo = GetCheckUploadedDataSql(assetId, type, note);
            DataTable dtNo = null;
            Log.WriteLog("Check Uploaded Image info process start.");
            err = mDataProMs.GetData(ConfigData.FRIMS_CON, sqlNo, out dtNo);
            Log.WriteLog("Check Uploaded Image info process end.");
            if (err != null)
            {
                return MSG_DATA_CHECK_ERR;
            }
            // The counter is the number of matching earlier rows plus one, or 0 when there are
            // none. With rows "front" and "front 2" already stored, cntNo is 3 and the new note
            // becomes "front 3"; a first upload gets no suffix.
            if (dtNo != null && dtNo.Rows.Count > 0)
            {
                cntNo = dtNo.Rows.Count + 1;
            }
            //get data count end;

            String strFn = "";
            err = SaveAsFile(ImgIn, out strFn);
            if (err != null)
            {
                Log.WriteLog("Save Image into file process error.");
                return err;
            }

            Log.WriteLog("Save Image info process start.");
            String sql = GetInsertImgAsFileSql(assetId, strFn, type, note, cntNo);
            err = mDataProMs.SetData(ConfigData.FRIMS_CON, sql);
            Log.WriteLog("Save Image info process end.");
            Log.WriteLog("Save Image info process redult." + err);

            return err;
        }

        /// <summary>
        /// Splits the note at its first semicolon into unit and note text. "Unit7;scratched;side"
        /// gives unit "Unit7" and note "scratched;side", and a note without a semicolon is all unit
        /// with empty note text. A null note throws from Split.
        /// </summary>
        private String GetInsertImgAsFileSql(String assetId, String strFn, int type, String note, int no)
        {
            String[] resNote = note.Split(new char[] { ';' }, 2);
            String dcNote = "";
            String dcUnit = "";
            if (resNote.Length == 1)
            {
                dcNote = "";
                dcUnit = resNote[0];
            }
            else if (resNote.Length == 2)
            {
                dcNote = resNote[1];
                dcUnit = resNote[0];
            }

            // append counter
            if (no > 0) dcNote = dcNote + " " + no.ToString();

            // Truncation happens after the counter is appended and before quotes are doubled.
            if (dcNote.Length > 99) dcNote = dcNote.Substring(0, 99);
            if (dcUnit.Length > 99) dcUnit = dcUnit.Substring(0, 99);

            dcNote = dcNote.Replace("'", "''");
            dcUnit = dcUnit.Replace("'", "''");

            StringBuilder sb = new StringBuilder(13);
            sb.Append("insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values ('");
            sb.Append(assetId);
            sb.Append("', '");
            // DC_Date is written in UTC with a fixed format, while SaveAsFile names its folders by
            // local date.
            sb.Append(DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            sb.Append("', '");
            sb.Append(type);
            sb.Append("', '");
            sb.Append(strFn);
            sb.Append("', '");
            sb.Append(dcNote);
            sb.Append("', '");
            sb.Append(dcUnit);
            sb.Append("')");
            return sb.ToString();
        }

        /// <summary>
        /// Writes the image to &lt;capture root&gt;\year\month\day\&lt;assetId&gt;_&lt;UTC file
        /// time&gt;.jpg, making each folder level as it goes. Month and day are not zero-padded, so
        /// March gives "3". The file time is the number of 100-nanosecond ticks since 1601 UTC,
        /// written as a decimal string.
        /// </summary>
        private String SaveAsFile(String ImgIn, out String strFn)
        {
            Log.WriteLog("Save Image into file process start.");
            String strMM = DateTime.Now.ToFileTimeUtc().ToString();
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            strFn = null;
            try
            {
                String strDncPth = SysInfo.instance.GetDocumentCapturePath() + "\\" + year;
                
                CheckPath(strDncPth);
                strDncPth = strDncPth + "\\" + month;
                
                CheckPath(strDncPth);
                strDncPth = strDncPth + "\\" + day;
                
                CheckPath(strDncPth);
                strFn = strDncPth + "\\" + assetId + "_" + strMM + ".jpg";
                Log.WriteLog("Base64 Decode start.");
                // Bad base64, unreadable image data or a failed write all land in the catch below
                // and become MSG_DATA_SAVE_ERR. Whatever format arrives, the picture is re-encoded
                // as JPEG.
                byte[] bytes = Convert.FromBase64String(ImgIn);
                Log.WriteLog("Base64 Decode end");
                using (MemoryStream mStream = new MemoryStream(bytes))
                using (System.Drawing.Bitmap img = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(mStream))
                    img.Save(strFn, System.Drawing.Imaging.ImageFormat.Jpeg);

            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.Message);
                return MSG_DATA_SAVE_ERR;
            }
            Log.WriteLog("Save Image into file process end.");
            return null;
        }

        /// <summary>
        /// Creates the folder if absent and swallows any error, so a folder that couldn't be made
        /// only shows up as an exception from img.Save.
        /// </summary>
        private void CheckPath(String mPath)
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
        /// Parses sum as an integer and each character of code as one digit, then compares the two.
        /// Code "507" with sum "12" gives 5+0+7 = 12 and passes. A sum that is zero or fails to
        /// parse yields 0 and is rejected; a non-digit character in code adds 0.
        /// </summary>
        public bool CheckSum(String code, String sum)
        {
            int len = code.Length;
            int tot = 0;
            int chk = getInteger(sum);
            if (chk == 0) return false;
            for (int i = 0; i < len; i++)
            {
                String tmp = code.Substring(i, 1);
                tot = tot + getInteger(tmp);
            }
            if (chk != tot) return false;
            return true;
        }

        /// <summary>
        /// Returns 0 when the text is not a valid integer and keeps the exception message in
        /// errmsg. A null string also gives 0, since Convert.ToInt32 returns 0 for null.
        /// </summary>
        private int getInteger(String str)
        {
            int tmp = 0;
            try
            {
                tmp = Convert.ToInt32(str);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
            }
            return tmp;
        }

        /// <summary>
        /// Builds the query that finds earlier captures for the same asset, type and unit. The note
        /// text is matched as a LIKE prefix, so rows saved with counters such as "front 2" are
        /// counted together with "front". An empty note text becomes LIKE '%' and matches every
        /// note of that unit.
        /// </summary>
        private string GetCheckUploadedDataSql(String assetId, int type, String note)
        {
            String[] resNote = note.Split(new char[] { ';' }, 2);
            String dcNote = "";
            String dcUnit = "";
            if (resNote.Length == 1)
            {
                dcNote = "";
                dcUnit = resNote[0];
            }
            else if (resNote.Length == 2)
            {
                dcNote = resNote[1];
                dcUnit = resNote[0];
            }

            if(dcNote.Length>99) dcNote = dcNote.Substring(0, 99);
            if(dcUnit.Length>99) dcUnit = dcUnit.Substring(0, 99);

            dcNote = dcNote.Replace("'", "''");
            dcUnit = dcUnit.Replace("'", "''");

            StringBuilder sb = new StringBuilder(13);
            sb.Append("SELECT * FROM brims.dbo.DocCapture WHERE Asset_ID='");
            sb.Append(assetId);
            sb.Append("' AND DC_Type='");
            sb.Append(type);
            sb.Append("' AND DC_Note LIKE '");
            sb.Append(dcNote);
            sb.Append("%' AND DC_Unit='");
            sb.Append(dcUnit);
            sb.Append("'");
            return sb.ToString();
        }

    }
}
