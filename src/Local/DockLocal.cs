/*
 * Checks the caller's phone number through Process.CheckUser, then reads or stores dock records
 * described by a JSON string. Both entry points deserialize the JSON into a DockLocalObject and
 * pass it to DockUpdateMsLocal. The outcome is wrapped in a Result whose Title is ERROR or OK and
 * whose Detail holds messages or JSON strings. A failed user check is returned untouched. Any
 * exception after that check becomes a single "Input Data Error." detail.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace DockMLibrary.Local
{
    public class DockLocal
    {
        public const string UPLOAD_DETAIL = "UploadDetail";
        public const string REMOVE_DETAIL = "RemoveDetail";
        public const string UPLOAD_EXCEPT = "UploadExcept";
        public const string REMOVE_EXCEPT = "RemoveExcept";

        public const string ERROR = "Error";
        public const string OK = "OK";
      
        /// <summary>
        /// Serializes each record left after GetDockPro's per-ProNo reduction on its own, so Detail
        /// holds one JSON object per entry rather than one array. An empty match still gives Title
        /// OK with a single empty detail, so a successful call always has at least one Detail
        /// entry.
        /// </summary>
        public Result GetData(string cellno, string data)
        {
            Process process = new Process();
            BasicUserInfo userInfo;
            Result result = process.CheckUser(cellno, out userInfo);

            // CheckUser signals failure by returning a ready-made Result; null means the phone
            // number passed.
            if (result != null)
            {
                return result;
            }
            else
            {
                result = new Result();
                DockLocalObject obj = null;
                try
                {
                    obj = GetObject(data);
                    List<DockLocalObject> lst;
                    DockUpdateMsLocal udMsLocal = new DockUpdateMsLocal();
                    string strResult = udMsLocal.GetDockPro(obj, out lst);
                    if(strResult != null)
                    {
                        result.Title = ERROR;
                        result.Detail.Add(strResult);
                    }
                    else
                    {
                        if(lst == null  || lst.Count == 0)
                        {
                            result.Title = OK;
                            result.Detail.Add("");
                        }
                        else
                        {
                            result.Title = OK;
                            foreach(DockLocalObject o in lst)
                            {
                                string ds = this.GetJson(o);
                                result.Detail.Add(ds);
                            }
                        }
                    }
                }
                catch {
                    // Every exception ends here and gets the same message. This includes malformed
                    // JSON, a null deserialized object reaching GetDockPro, and an error thrown
                    // from the database layer.
                    result.Title = ERROR;
                    result.Detail.Add("Input Data Error."); 
                }
                return result;
            }
        }

        /// <summary>
        /// Inserts one record built from the JSON. Success is Title OK with one empty detail, and a
        /// message returned by SetDockPro becomes the only ERROR detail.
        /// </summary>
        public Result SetData(string cellno, string data)
        {
            Process process = new Process();
            BasicUserInfo userInfo;
            Result result = process.CheckUser(cellno, out userInfo);

            if (result != null)
            {
                return result;
            }
            else
            {
                result = new Result();
                DockLocalObject obj = null;
                try
                {
                    obj = GetObject(data);
                    DockUpdateMsLocal udMsLocal = new DockUpdateMsLocal();
                    string strResult = udMsLocal.SetDockPro(obj);
                    if (strResult != null)
                    {
                        result.Title = ERROR;
                        result.Detail.Add(strResult);
                    }
                    else
                    {
                        result.Title = OK;
                        result.Detail.Add("");
                    }
                }
                catch
                {
                    result.Title = ERROR;
                    result.Detail.Add("Input Data Error.");
                }
                return result;
            }
        }

        /// <summary>
        /// JSON properties are mapped onto DockLocalObject by name; any property absent from the
        /// JSON stays null.
        /// </summary>
        public DockLocalObject GetObject(string data)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            DockLocalObject dto = ser.Deserialize<DockLocalObject>(data);
            return dto;
        }

        public string GetJson(DockLocalObject obj)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            string s = ser.Serialize(obj);
            return s;
        }
        
        /// <summary>
        /// Unlike GetJson, serializes the whole list into a single JSON array string.
        /// </summary>
        public string GetListJson(List<DockLocalObject> list)
        {
            string s = "";

            JavaScriptSerializer ser = new JavaScriptSerializer();
            s = ser.Serialize(list);
            
            return s;
        }
    }
}
