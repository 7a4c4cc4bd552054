namespace DockMLibrary.MultiPartData
{
    /// <summary>
    /// A text/plain part of a multipart body: its name and its text.
    /// </summary>
    public class DataPara
    {
        public string Name;
        public string Data;
    }
}
