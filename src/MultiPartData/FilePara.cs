namespace DockMLibrary.MultiPartData
{
    /// <summary>
    /// A file part of a multipart body: its file name, where its bytes start in the body, how
    /// many there are, and the bytes themselves.
    /// </summary>
    public class FilePara
    {
        public string FileName;
        public int pos;
        public int len;
        public byte[] Data;
    }
}
