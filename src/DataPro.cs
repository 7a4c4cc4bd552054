/*
 * Converts dock data between three shapes: rows of an ADO.NET DataTable, the record classes
 * DockHeaderObject, DockDetailObject, DockDoorObject and DockExceptObject, and JSON text made by
 * JavaScriptSerializer. Row readers copy named columns into string fields with trailing whitespace
 * trimmed. The list readers call them for each row and return null, not an empty list, when there
 * is nothing to read. Each JSON method builds its own serializer, so DataPro keeps no state and
 * its methods can be called in any order. The three small request classes at the end start every
 * field as an empty string, so JSON that leaves out a member still gives a non-null value.
 */
namespace DockMLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Holds no fields; every method works only on its arguments, so one instance can serve any
    /// number of calls.
    /// </summary>
    class DataPro
    {
        //
        // Convert DataTable to JSON Format String
        public string GetString(DataTable dt) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Each row becomes a dictionary keyed by column name, and the list of them serializes
            // as a JSON array of objects. Columns Id and Name with two rows give
            // [{"Id":..,"Name":..},{"Id":..,"Name":..}], and a table with no rows gives [].
            List<Dictionary<String, Object>> result = new List<Dictionary<string, object>>();
            Dictionary<String, Object> dRow;
            // dt must not be null, because reading dt.Rows on a null reference throws
            // NullReferenceException.
            foreach(DataRow row in dt.Rows) {
                dRow = new Dictionary<string, object>();
                foreach(DataColumn col in dt.Columns) {
                    // Column names within one DataTable are unique, so Add never meets a duplicate
                    // key, and keys follow the table's column order. A cell with no value comes
                    // through as DBNull.Value rather than null.
                    dRow.Add(col.ColumnName, row[col]);
                }//for(col)
                result.Add(dRow);
            }//for(row)
            
            // Serialize throws InvalidOperationException when the text would exceed the
            // serializer's MaxJsonLength, which is left at its default here.
            string jsonData = jss.Serialize(result);
            return jsonData;

        }//String GetString(dt)

        //
        // HeaderDoorInfo use 'trm and door' to get OPTIME. 
        //
        public HdrDoorInfoObject GetHdrDoorInfoObj(string data) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // The serializer runs the parameterless constructor first, so a field missing from the
            // JSON keeps its empty string: {"Trm":"A"} yields Door == "". Null input or text that
            // is not valid JSON makes Deserialize throw.
            HdrDoorInfoObject obj = jss.Deserialize<HdrDoorInfoObject>(data);
            return obj;
        }//GetHdrDoorInfoObj()

        //
        // HeaderDoorInfo use 'trm and unit' to get door 
        //
        public HdrUnitToDoorObject GetHdrUnitToDoorObj(string data) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Same pattern as GetHdrDoorInfoObj: a member absent from the JSON stays "" from the
            // HdrUnitToDoorObject constructor.
            HdrUnitToDoorObject obj = jss.Deserialize<HdrUnitToDoorObject>(data);
            return obj;
        }//GetHdrUnitToDoorObj()

        //
        // HeaderDoorInfo use 'trm unit and trip' to get Header Object 
        //
        public HdrTripInfoObject GetHdrTripInfoObj(string data) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Leaving out any of Trm, Unit or Trip leaves that field as the empty string set by
            // HdrTripInfoObject's constructor.
            HdrTripInfoObject obj = jss.Deserialize<HdrTripInfoObject>(data);
            return obj;
        }//GetHdrTripInfoObj()

        //
        // Convert JSON format Header String to DockHeaderObject
        //
        public DockHeaderObject GetHeaderObj(string data) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Deserialize needs a parameterless constructor on the target type. Values come back
            // exactly as the JSON holds them, without the TrimEnd that GetHeader applies to
            // database columns.
            DockHeaderObject obj = jss.Deserialize<DockHeaderObject>(data);
            return obj;
        }//GetHeaderObj(String data)


        //
        // Convert JSON format Detail String to DockDetailObject
        //
        public DockDetailObject GetDetailObj(string data) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Same shape as GetHeaderObj; null or malformed input throws from Deserialize.
            DockDetailObject obj = jss.Deserialize<DockDetailObject>(data);
            return obj;
        }//GetDetailObj()


        //
        // Convert JSON format Exception String to DockExceptObject
        // 
        public DockExceptObject GetExceptObj(string data) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            DockExceptObject obj = jss.Deserialize<DockExceptObject>(data);
            return obj;
        }//GetExceptObj()



        // 
        // Convert DockHeaderObject to JSON Format String
        // 
        public string GetHeaderString(DockHeaderObject obj) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // With default settings each public field or property of the object becomes a JSON
            // member named after it.
            string resultString = jss.Serialize(obj);
            return resultString;
        }//GetHeaderString(DockHeaderObject obj)


        //
        // Convert DockDetailObject to JSON Format String 
        //
        public string GetDetailString(DockDetailObject obj) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            string resultString = jss.Serialize(obj);
            return resultString;
        }//GetDetailString(DockDetailObject obj)


        //
        // Convert DockExceptObject to JSON Format String 
        //
        public string GetExceptString(DockExceptObject obj) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            string resultString = jss.Serialize(obj);
            return resultString;
        }//GetExceptString(DockExceptObject obj)


        // 
        // Convert DockDoorObject to JSON Format String 
        // 
        public string GetDoorString(DockDoorObject obj) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            string resultString = jss.Serialize(obj);
            return resultString;
        }//GetDoorString(DockDoorObject obj)


        //
        // Get Header List
        // 
        public List<DockHeaderObject> GetHeaders(DataTable dt) {
            // Returns null, not an empty list, for a null table or one with no rows, so callers
            // must check for null before iterating.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            List<DockHeaderObject> outData = new List<DockHeaderObject>();
            // Rows are converted in table order. A single row missing a required column stops the
            // whole list, since GetHeader's indexer throws for it.
            foreach (DataRow dr in dt.Rows) {
                DockHeaderObject obj = GetHeader(dr);
                outData.Add(obj);
            }//foreach(rows)
            return outData;
        }//GetHeaders()


        //
        // Get Header Obj
        //
        public DockHeaderObject GetHeader(DataRow dr) {
            DockHeaderObject outObj = new DockHeaderObject();
            // Each of these fifteen columns must exist: the DataRow indexer throws
            // ArgumentException for an unknown name, and nothing here catches it. A database null
            // gives "" because DBNull.ToString() returns an empty string, and TrimEnd drops
            // trailing spaces, so "D12   " is stored as "D12".
            outObj.Crhctrl = dr["CRHCTRL"].ToString().TrimEnd();
            outObj.Puhtrm = dr["PUHTRM"].ToString().TrimEnd();
            outObj.Puhpuu = dr["PUHPUU"].ToString().TrimEnd();
            outObj.Puhtrp = dr["PUHTRP"].ToString().TrimEnd();
            outObj.Puhdat = dr["PUHDAT"].ToString().TrimEnd();
            outObj.Puhdrv = dr["PUHDRV"].ToString().TrimEnd();
            outObj.Pudate = dr["PUDATE"].ToString().TrimEnd();
            outObj.Optime = dr["OPTIME"].ToString().TrimEnd();
            outObj.Totshp = dr["TOTSHP"].ToString().TrimEnd();
            outObj.Opdoor = dr["OPDOOR"].ToString().TrimEnd();
            outObj.Totpcs = dr["TOTPCS"].ToString().TrimEnd();
            outObj.Totwht = dr["TOTWHT"].ToString().TrimEnd();
            outObj.Totskd = dr["TOTSKD"].ToString().TrimEnd();
            outObj.Loadflag = dr["LOADFLAG"].ToString().TrimEnd();
            outObj.Chkcomp = dr["CHKCOMP"].ToString().TrimEnd();

            // Each try covers a column that may be absent from the row. A missing column leaves
            // its field null.
            try {
                outObj.Hdockin = dr["HDOCKIN"].ToString().TrimEnd(); 
            } catch { }

            try {
                outObj.Hdocktm = dr["HDOCKTM"].ToString().TrimEnd(); 
            } catch { }

            try {
                outObj.Hdockout = dr["HDOCKOUT"].ToString().TrimEnd(); 
            } catch { }

            try {
                outObj.Hdockoutt = dr["HDOCKOUTT"].ToString().TrimEnd(); 
            } catch { }
            return outObj;
        }//GetHeader()



        //
        // Get Detail List 
        // 
        public List<DockDetailObject> GetDetails(DataTable dt) {
            // Like GetHeaders, this yields null for a null or row-less table.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            List<DockDetailObject> outData = new List<DockDetailObject>();
            // Unlike the header columns, every detail column is required. A missing one throws
            // ArgumentException from the indexer, and no list is returned.
            foreach (DataRow dr in dt.Rows) {
                DockDetailObject obj = new DockDetailObject();
                obj.Crdctrl = dr["CRDCTRL"].ToString().TrimEnd();   
                obj.Puhtrm  = dr["PUHTRM"].ToString().TrimEnd();
                obj.Cddtrm = dr["CDDTRM"].ToString().TrimEnd();
                obj.Puhpuu = dr["PUHPUU"].ToString().TrimEnd();
                obj.Puhtrp = dr["PUHTRP"].ToString().TrimEnd();
                obj.Puhdat = dr["PUHDAT"].ToString().TrimEnd();

                // The column name contains '#', which cannot appear in a C# identifier, so the
                // value is stored in PhproNo.
                obj.PhproNo = dr["PHPRO#"].ToString().TrimEnd();
                obj.Optndr = dr["OPTNDR"].ToString().TrimEnd();
                obj.Phtpcs = dr["PHTPCS"].ToString().TrimEnd();
                obj.Phtwgt = dr["PHTWGT"].ToString().TrimEnd();

                obj.Crdtype = dr["CRDTYPE"].ToString().TrimEnd();

                obj.Crduser = dr["CRDUSER"].ToString().TrimEnd();
                obj.Crddate = dr["CRDDATE"].ToString().TrimEnd();
                obj.Crdtime = dr["CRDTIME"].ToString().TrimEnd();
                obj.Crdevice = dr["CRDEVICE"].ToString().TrimEnd();
                obj.Cdexcod  = dr["CDEXCOD"].ToString().TrimEnd();

                outData.Add(obj);
            }//foreach()
            return outData;
            
        }//GetDetails()


        // 
        // Get Door Obj
        // 
        public DockDoorObject GetDoor(DataRow dr) {
            // Reads one row with no null check; dr must carry CRCTRL, CRUNIT and CRDES, or the
            // indexer throws.
            DockDoorObject outData = new DockDoorObject();
            outData.Crctrl = dr["CRCTRL"].ToString().TrimEnd();
            outData.Crunit = dr["CRUNIT"].ToString().TrimEnd();
            outData.Crdes = dr["CRDES"].ToString().TrimEnd();
            return outData;
        }//GetDoor()


        // 
        // Get Exception Obj
        // 
        public DockExceptObject GetExcept(DataRow dr) {
            // All twelve exception columns are required and read with the same ToString then
            // TrimEnd step, so null cells become empty strings.
            DockExceptObject outData = new DockExceptObject();
            outData.Cdecrtl  = dr["CDECRTL"].ToString().TrimEnd();
            outData.Cdepro   = dr["CDEPRO"].ToString().TrimEnd();
            outData.Cdeunit  = dr["CDEUNIT"].ToString().TrimEnd();
            outData.Cdelod   = dr["CDELOD"].ToString().TrimEnd();
            outData.Cdexcod  = dr["CDEXCOD"].ToString().TrimEnd();
            outData.Cdeskid  = dr["CDESKID"].ToString().TrimEnd();
            outData.Cdepcs   = dr["CDEPCS"].ToString().TrimEnd();
            outData.Cdewgt   = dr["CDEWGT"].ToString().TrimEnd();
            outData.Cdeuser  = dr["CDEUSER"].ToString().TrimEnd();
            outData.Cdedate  = dr["CDEDATE"].ToString().TrimEnd();
            outData.Cdetime  = dr["CDETIME"].ToString().TrimEnd();
            outData.Cdevice  = dr["CDEVICE"].ToString().TrimEnd();
            return outData;
        }//GetExcept()


        //
        // Get the user string encode
        //
        public string GetUserString(BasicUserInfo obj) {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            // Serializes the BasicUserInfo with default settings, the same way as the other
            // Get...String methods.
            string resultString = jss.Serialize(obj);
            return resultString;
        }//GetUserString()
    }//class DataPro
    /// <summary>
    /// Request body with a terminal and a door, read from JSON by GetHdrDoorInfoObj.
    /// </summary>
    class HdrDoorInfoObject {
        public string Trm;
        public string Door;
        /// <summary>
        /// The serializer calls this constructor before filling members from JSON, so these
        /// defaults remain for any member the JSON lacks.
        /// </summary>
        public HdrDoorInfoObject() {
            Trm = "";
            Door = "";
        }
    }//HdrdoorInfoObject
    /// <summary>
    /// Request body with a terminal, a unit and a trip, read by GetHdrTripInfoObj.
    /// </summary>
    class HdrTripInfoObject {
        public string Trm;
        public string Unit;
        public string Trip;
        /// <summary>
        /// Same defaults rule as HdrDoorInfoObject: any of the three members absent from the JSON
        /// reads as "".
        /// </summary>
        public HdrTripInfoObject() {
            Trm = "";
            Unit = "";
            Trip = "";
        }
    }//HdrTripInfoObject
    /// <summary>
    /// Request body with a terminal and a unit, read by GetHdrUnitToDoorObj.
    /// </summary>
    class HdrUnitToDoorObject {
        public string Trm;
        public string Unit;
        /// <summary>
        /// Empty-string defaults let GetHdrUnitToDoorObj return non-null fields even when the JSON
        /// omits them.
        /// </summary>
        public HdrUnitToDoorObject() {
            Trm = "";
            Unit = "";
        }//HdrUnitToDoorObject()
    }//HdrUnitToDoorObject
}//namespace DockMLibrary
