/*
 * Runs the image jobs of Process and MultiPartDataPro from end to end. Each call takes an
 * encrypted token naming the device, a type, a unit and note, and the image. A call that succeeds
 * should leave a DocCapture row for the device's asset and an image file in the working folder.
 * The constructor rebuilds the device with a pin and clears its captures, so each test's row
 * counts start at zero. MultiPartDataPro gets the same fields as text parts of a multipart body
 * built by Body.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Encryption.Keys;
using Xunit;

namespace DockMLibrary.Tests
{
    public class ImageTests
    {
        const string Phone = "4165550500";
        const string Pin = "5500";

        public ImageTests()
        {
            Db.Device(Phone, "3", Db.As400, Pin);
            Db.Exec(Db.Brims, "DELETE FROM dbo.DocCapture WHERE Asset_ID=?", "A" + Phone);
        }

        static byte[] Png()
        {
            using (Bitmap b = new Bitmap(4, 4))
            using (MemoryStream ms = new MemoryStream())
            {
                b.SetPixel(1, 1, Color.Red);
                b.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        static string Token(string text)
        {
            // The tests change the comma-separated fields of the token text to reach each refusal.
            return new Key().Encryption(256, text);
        }

        static DataTable Captures()
        {
            return Db.Rows(Db.Brims, "SELECT * FROM dbo.DocCapture WHERE Asset_ID=? ORDER BY DC_Date, DC_Note", "A" + Phone);
        }

        // The image lies in the working folder under the name that DC_Url holds.
        static void AssertSaved(DataRow capture)
        {
            string url = (string)capture["DC_Url"];
            Assert.StartsWith("\\" + DateTime.Now.Year + "\\", url);
            // GetFiles answers full paths, so the match is on the ending: a '/' followed by the
            // whole url, backslashes included.
            Assert.Contains(Directory.GetFiles(Environment.CurrentDirectory), f => f.EndsWith("/" + url));
        }

        static Stream Body(params string[] parts)
        {
            // Boundary XYZ: one text/plain part for each "name=value", then a PNG file part and
            // the closing boundary.
            MemoryStream ms = new MemoryStream();
            foreach (string part in parts)
            {
                // Splits at the first '=' only, so the Base64 padding at the end of a token stays
                // in the value.
                string[] nv = part.Split(new[] { '=' }, 2);
                byte[] head = Encoding.UTF8.GetBytes("--XYZ\r\nContent-Type: text/plain\r\nContent-Disposition: form-data; name=\"" + nv[0] + "\"\r\n\r\n" + nv[1] + "\r\n");
                ms.Write(head, 0, head.Length);
            }
            byte[] file = Encoding.UTF8.GetBytes("--XYZ\r\nContent-Type: image/png\r\nContent-Disposition: form-data; name=\"file\"; filename=\"a.png\"\r\n\r\n");
            ms.Write(file, 0, file.Length);
            byte[] png = Png();
            ms.Write(png, 0, png.Length);
            byte[] end = Encoding.UTF8.GetBytes("\r\n--XYZ--\r\n");
            ms.Write(end, 0, end.Length);
            // Rewound so the reader starts at the first byte.
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void UploadDocImageSavesByPinAndCountsRepeats()
        {
            string image = Convert.ToBase64String(Png());
            // A pin token ending in "U" is stored as type 23 and one ending in "L" as 24. A repeat
            // of the same note and type becomes "dent 2".
            Assert.Equal("OK", new Process().UploadDocImage(Token(Pin + ",1234,U"), "10", "U500;dent", image).Title);
            // UploadDocImg is the string form, where null means success.
            Assert.Null(new Process().UploadDocImg(Token(Pin + ",1234,L"), "10", "U500;dent", image));
            Assert.Equal("OK", new Process().UploadDocImage(Token(Pin + ",1234,U"), "10", "U500;dent", image).Title);

            DataTable dt = Captures();
            Assert.Equal(new[] { "23:dent", "23:dent 2", "24:dent" }, dt.Rows.Cast<DataRow>().Select(r => r["DC_Type"] + ":" + r["DC_Note"]).OrderBy(s => s));
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal("U500", r["DC_Unit"]));
            AssertSaved(dt.Rows[0]);
        }

        [Fact]
        public void UploadDocImage2SavesByPhone()
        {
            string image = Convert.ToBase64String(Png());
            // The token carries the phone instead of a pin, and the device is found by it.
            Assert.Equal("OK", new Process().UploadDocImage2(Token(Phone + ",55,L"), "10", "U501;label", image).Title);
            Assert.Null(new Process().UploadDocImg2(Token(Phone + ",55,U"), "10", "U501;unit", image));
            DataTable dt = Captures();
            Assert.Equal(new[] { "23:unit", "24:label" }, dt.Rows.Cast<DataRow>().Select(r => r["DC_Type"] + ":" + r["DC_Note"]).OrderBy(s => s));
            AssertSaved(dt.Rows[1]);
        }

        [Fact]
        public void UploadDocCaptureInfoSavesTheFilePartAndCountsRepeats()
        {
            for (int i = 0; i < 3; i++)
            {
                // Three identical uploads give the notes "seal", "seal 2" and "seal 3". Type and
                // unit come from the text parts, and the token holds only the phone and "c".
                Result r = new MultiPartDataPro().UploadDocCaptureInfo(Body("data=" + Token(Phone + ",c"), "type=23", "unit=U502", "note=seal"));
                Assert.Equal("OK", r.Title);
                Assert.Equal("Doc Capture Info Upload is finished.", r.Detail[0]);
            }
            DataTable dt = Captures();
            Assert.Equal(new[] { "seal", "seal 2", "seal 3" }, Db.Column(dt, "DC_Note").OrderBy(s => s));
            DataRow row = dt.Rows[0];
            Assert.Equal(new[] { "23", "U502" }, new[] { row["DC_Type"], row["DC_Unit"] });
            AssertSaved(row);
        }

        [Fact]
        public void ImageUploadsRefuseBadTokensAndUnknownDevices()
        {
            Process p = new Process();
            // Dashes in place of commas, a missing third field, type "11" and a last field of "X"
            // each answer the same text.
            Assert.Equal("The data is not correct!", p.UploadDocImage(Token(Pin + "-1234-U"), "10", "U;n", "").Detail[0]);
            Assert.Equal("The data is not correct!", p.UploadDocImage(Token(Pin + ",1234"), "10", "U;n", "").Detail[0]);
            Assert.Equal("The data is not correct!", p.UploadDocImage(Token(Pin + ",1234,U"), "11", "U;n", "").Detail[0]);
            Assert.Equal("The data is not correct!", p.UploadDocImage(Token(Pin + ",1234,X"), "10", "U;n", "").Detail[0]);
            // A well-formed token with an unknown pin or phone gets its own message.
            Assert.Equal("Pin is not existing!", p.UploadDocImage(Token("0000,1234,U"), "10", "U;n", "").Detail[0]);
            Assert.Equal("Device is not existing in system!", p.UploadDocImage2(Token("4160000000,1234,U"), "10", "U;n", "").Detail[0]);
            // None of the refused calls leaves a capture row.
            Assert.Equal(0, Captures().Rows.Count);
        }

        [Fact]
        public void DocCaptureInfoRefusesMissingOrBadParts()
        {
            MultiPartDataPro m = new MultiPartDataPro();
            string token = Token(Phone + ",c");
            // Each body leaves out or spoils one part, and each answers its own text.
            Assert.Equal("empty data.", m.UploadDocCaptureInfo(Body("type=23", "unit=U", "note=n")).Detail[0]);
            Assert.Equal("unknown type.", m.UploadDocCaptureInfo(Body("data=" + token, "type=x", "unit=U")).Detail[0]);
            Assert.Equal("empty unit.", m.UploadDocCaptureInfo(Body("data=" + token, "type=23")).Detail[0]);
            Assert.Equal("The data is not correct!", m.UploadDocCaptureInfo(Body("data=" + Token(Phone), "type=23", "unit=U")).Detail[0]);
            Assert.Equal("Device is not existing in system!", m.UploadDocCaptureInfo(Body("data=" + Token("4160000000,c"), "type=23", "unit=U")).Detail[0]);
            // Body() still has the file part but no text parts, while noFile below has a text part
            // and no file part.
            Assert.Equal("Could not find the upload data.", m.UploadDocCaptureInfo(Body()).Detail[0]);
            Stream noFile = new MemoryStream(Encoding.UTF8.GetBytes("--XYZ\r\nContent-Type: text/plain\r\nContent-Disposition: form-data; name=\"unit\"\r\n\r\nU\r\n--XYZ--\r\n"));
            Assert.Equal("Could not find the upload file.", m.UploadDocCaptureInfo(noFile).Detail[0]);
            Assert.Equal(0, Captures().Rows.Count);
        }
    }
}
