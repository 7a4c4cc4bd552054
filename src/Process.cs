/*
 * Serves dock requests keyed by a cell number. Each request takes raw request text and returns a
 * Result whose Title is "OK" or "Error" and whose Detail holds the output or the message. Public
 * methods first reject empty input, then call CheckUser, which looks up the user and stores the
 * customer's connection string in the static ConfigData.AS400_CON, so that check must come before
 * any data access. Most then pass the request to DockUpdateMs.DataDockMultiPro, parse the text
 * with DataPro, and either read through DockLoadData or write through DockUpdateAs, turning
 * failures into messages through the two GetResult overloads. Most reads and all direct writes are
 * limited to customer IDs "3", "20" and "39"; for other customers, writes go to
 * DockUpdateMs.SaveDockMultiPro instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;

namespace DockMLibrary
{
    public class Process
    {
        /// <summary>
        /// Empty data fails before CheckUser runs, so no user lookup happens. For the three listed
        /// customer IDs the request is passed to DataDockMultiPro with empty control and pro
        /// fields, then LoadHeader resolves the door and reads its header. Any other customer gets
        /// an error Result without touching data.
        /// </summary>
        public Result GetLoadHeader(string cellno, string data)
        {
            Result result;
            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserInfo userObj;
                // CheckUser returns null on success with userObj set; any non-null Result is
                // already an error and is returned unchanged.
                result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                // Cust_ID is compared as an exact string, so a value such as "03" does not match
                // "3".
                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, "", "", "GetLoadHeader", data);
                    result = LoadHeader(cellno, data);
                }
                else
                {
                    result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("User Company does not has Header Data.");
                }
            }
            return result;
        }

        /// <summary>
        /// Same checks as GetLoadHeader, but the request is recorded inside LoadDetail, because
        /// recording needs the control number parsed from the header text.
        /// </summary>
        public Result GetLoadDetail(string cellno, string data)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserInfo userObj;
                result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    result = LoadDetail(userObj, cellno, data, "GetLoadDetail");
                }
                else
                {
                    result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("User Company does not has Dateail Data.");
                }
            }
            return result;
        }

        /// <summary>
        /// Like GetLoadHeader, but UnloadHeader reads by terminal, unit and trip instead of looking
        /// up a door first.
        /// </summary>
        public Result GetUnloadHeader(string cellno, string data)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserInfo userObj;
                result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, "", "", "GetUnloadHeader", data);
                    result = UnloadHeader(cellno, data);
                }
                else
                {
                    result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("User Company does not has Header Data.");
                }
            }
            return result;
        }

        /// <summary>
        /// Shares LoadDetail with GetLoadDetail; only the method name "GetUnloadDetail" passed
        /// along for recording differs, so both return the same detail lines for the same header
        /// text.
        /// </summary>
        public Result GetUnloadDetail(string cellno, string data)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserInfo userObj;
                result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    result = LoadDetail(userObj, cellno, data, "GetUnloadDetail");
                }
                else
                {
                    result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("User Company does not has Dateail Data.");
                }
            }
            return result;
        }

        /// <summary>
        /// Checks run in order: a lookup error message from GetUserInfo is returned as it is, then
        /// a missing user gives "Permission Denied.", and an empty Conn_String gives "Invalid
        /// Customer.". Returns null only when all three checks pass, so callers treat null as
        /// success and then rely on userObj being non-null.
        /// </summary>
        public Result CheckUser(string cellno, out BasicUserInfo userObj)
        {
            string _Err = null;
            DataProMs dataProMs = new DataProMs();
            userObj = null;
            _Err = dataProMs.GetUserInfo(cellno, out userObj);
            if (_Err != null)
            {
                Result result = new Result();
                result.Title = "Error";
                result.Detail.Add(_Err);
                return result;
            }
            else
            {
                if (userObj == null)
                {
                    Result result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("Permission Denied.");
                    return result;
                }
                else
                {
                    if (String.IsNullOrEmpty(userObj.Conn_String))
                    {
                        Result result = new Result();
                        result.Title = "Error";
                        result.Detail.Add("Invalid Customer.");
                        return result;
                    }
                    else
                    {
                        // ConfigData.AS400_CON is a static member, so this connection string is
                        // shared across the process until another successful CheckUser replaces
                        // it.
                        ConfigData.AS400_CON = userObj.Conn_String;
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Skips the empty-input check because only the cell number is needed. A failure inside
        /// GetUserString is reduced to a fixed message, and the exception text is not reported.
        /// </summary>
        public Result GetUser(string cellno)
        {
            string _Err = null;
            string strOut = null;
            BasicUserInfo userObj;
            Result result = CheckUser(cellno, out userObj);
            if (result != null) return result;
            DataPro dataPro = new DataPro();
            try
            {
                strOut = dataPro.GetUserString(userObj);
            }
            catch (Exception err)
            {
                _Err = "Error for load user info";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Chains two lookups: the parsed terminal and door find a DockDoorObject, and only if that
        /// succeeds are its Crctrl, Crunit and Crdes used to fetch the header text. Any exception,
        /// including one from parsing, becomes the fixed message.
        /// </summary>
        private Result LoadHeader(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            DataPro dataPro = new DataPro();
            try
            {
                HdrDoorInfoObject headerObj = dataPro.GetHdrDoorInfoObj(data);
                DockLoadData loadData = new DockLoadData();
                DockDoorObject door;
                _Err = loadData.GetDoorInfo(cellno, headerObj.Trm, headerObj.Door, out door);
                // On a door lookup error strOut stays null, and that error is what GetResult
                // reports.
                if (_Err == null)
                    _Err = loadData.GetLoadHeader(cellno, door.Crctrl, door.Crunit, door.Crdes, out strOut);
            }
            catch (Exception err)
            {
                _Err = "Error for load header info";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Unlike the header loaders, this passes exception messages through unchanged. The List
        /// overload of GetResult then turns each returned detail string into one Detail line.
        /// </summary>
        private Result LoadDetail(BasicUserInfo userObj, string cellno, string headerData, string method)
        {
            string _Err = null;
            List<string> strOut = null;
            DataPro dataPro = new DataPro();
            try
            {
                DockHeaderObject headerObj = dataPro.GetHeaderObj(headerData);
                // Recording comes after parsing, so header text that fails to parse throws before
                // anything is recorded.
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, headerObj.Crhctrl, "", method, headerData);
                DockLoadData loadData = new DockLoadData();
                _Err = loadData.GetLoadDetail(cellno, headerObj, out strOut);
            }
            catch (Exception err)
            {
                _Err = err.Message;
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Uses one lookup keyed by terminal, unit and trip, with no door step as in LoadHeader.
        /// </summary>
        private Result UnloadHeader(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            DataPro dataPro = new DataPro();
            try
            {
                HdrTripInfoObject headerObj = dataPro.GetHdrTripInfoObj(data);
                DockLoadData loadData = new DockLoadData();
                _Err = loadData.GetUnloadHeader(cellno, headerObj.Trm, headerObj.Unit, headerObj.Trip, out strOut);
            }
            catch (Exception err)
            {
                _Err = err.Message;
                _Err = "Error for getting header info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// An empty error string counts as success, so a callee returning "" instead of null yields
        /// Title "OK". On success Detail holds exactly one entry, which is null when outData is
        /// null.
        /// </summary>
        private Result GetResult(string mErr, string outData)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(mErr))
            {
                result.Title = "OK";
                result.Detail.Add(outData);
            }
            else
            {
                result.Title = "Error";
                result.Detail.Add(mErr);
            }
            return result;
        }

        /// <summary>
        /// A null list yields "OK" with the no-detail message, while an empty list yields "OK" with
        /// no Detail lines at all. An error always takes precedence over any data.
        /// </summary>
        private Result GetResult(string mErr, List<string> outData)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(mErr))
            {
                result.Title = "OK";
                if (outData == null)
                {
                    result.Detail.Add("No Detail Data for the Unit.");
                }
                else
                {
                    foreach (string data in outData)
                    {
                        result.Detail.Add(data);
                    }
                }
            }
            else
            {
                result.Title = "Error";
                result.Detail.Add(mErr);
            }
            return result;
        }

        /// <summary>
        /// Write path shared in shape by the detail and exception methods: record the request,
        /// require a numeric pro number, then for the three listed customer IDs try DockUpdateAs.
        /// Only if that reports an error is the same data handed to SaveDockMultiPro, whose result
        /// replaces the error. Other customers go straight to SaveDockMultiPro. strOut is set to
        /// "OK" even when _Err is set, but GetResult reports the error in that case.
        /// </summary>
        public Result UpLoadDetail(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(data)){
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;
                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                DataPro dataPro = new DataPro();
                DockDetailObject detailObj = dataPro.GetDetailObj(data);
                // The request is recorded before the pro number is validated, so even a request
                // rejected as non-numeric reaches DataDockMultiPro.
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "UpLoadDetail", data);

                if (IsNumber(detailObj.PhproNo))
                {
                    if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                    {
                        DockUpdateAs dataUpdate = new DockUpdateAs(userObj);
                        _Err = dataUpdate.UpdateDetail(cellno, detailObj);
                        // A null error means the direct update worked. Otherwise the fallback's
                        // return value becomes the result, so a fallback returning null ends as
                        // "OK".
                        if (_Err != null)
                            _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "UpLoadDetail", data);
                    }
                    else
                    {
                        _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "UpLoadDetail", data);
                    }
                }
                else
                {
                    _Err = "The Pro# is not correct.";
                }
                strOut = "OK";
            }
            catch (Exception err)
            {
                // The raw exception text is saved through DockSaveError with record type "D"
                // before a fixed message replaces it for the caller.
                _Err = err.Message;
                DockSaveError saveobj = new DockSaveError();
                saveobj.Save(cellno, "0", "D", _Err);
                _Err = "Error for updating detail info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Same flow as UpLoadDetail, but calls DockUpdateAs.RemoveDetail and saves exception text
        /// with type "R".
        /// </summary>
        public Result RemoveDetail(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;

                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                DataPro dataPro = new DataPro();
                DockDetailObject detailObj = dataPro.GetDetailObj(data);
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "RemoveDetail", data);

                if (IsNumber(detailObj.PhproNo))
                {
                    if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                    {
                        DockUpdateAs dataUpdate = new DockUpdateAs(userObj);
                        _Err = dataUpdate.RemoveDetail(cellno, detailObj);
                        if (_Err != null)
                            _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "RemoveDetail", data);
                    }
                    else
                    {
                        _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "RemoveDetail", data);
                    }
                }
                else
                {
                    _Err = "The Pro# is not correct.";
                }
                strOut = "OK";
            }
            catch (Exception err)
            {
                _Err = err.Message;
                DockSaveError saveobj = new DockSaveError();
                saveobj.Save(cellno, "0", "R", _Err);
                _Err = "Error for removing detail info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Same outer flow as UpLoadDetail, keyed on the exception's Cdecrtl and Cdepro. For the
        /// three listed customers, the exception code picks the action: a null, empty or
        /// under-three-character Cdexcod removes any existing exception, while a longer code
        /// updates or inserts one.
        /// </summary>
        public Result UploadException(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;

                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                DataPro dataPro = new DataPro();
                DockExceptObject exceptObj = dataPro.GetExceptObj(data);
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "UploadException", data);

                if (IsNumber(exceptObj.Cdepro))
                {
                    if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                    {
                        // Example: Cdexcod "AB" takes the remove branch and "ABC" the
                        // update-or-insert branch. The null check comes first, so Length is never
                        // read on null.
                        if (String.IsNullOrEmpty(exceptObj.Cdexcod) || exceptObj.Cdexcod.Length < 3)
                        {
                            DockUpdateAs dataUpdate0 = new DockUpdateAs(userObj);
                            _Err = dataUpdate0.RemoveExistExcept(cellno, exceptObj);
                            if (_Err != null)
                                _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "UploadException", data);
                        }
                        else
                        {
                            DockUpdateAs dataUpdate = new DockUpdateAs(userObj);
                            DataTable loadObj = null;
                            // When CheckExistException returns at least one row, the stored
                            // exception is updated in place; a null or empty table means it is
                            // inserted.
                            _Err = dataUpdate.CheckExistException(exceptObj, out loadObj);
                            if (_Err != null)
                            {
                                _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "UploadException", data);
                            }
                            else
                            {
                                if (loadObj != null && loadObj.Rows.Count > 0)
                                    _Err = dataUpdate.UpdateExistExcept(cellno, exceptObj);
                                else
                                    _Err = dataUpdate.UpdateExcept(cellno, exceptObj);
                                // Whichever write ran, an error from it sends the data to the
                                // fallback.
                                if (_Err != null)
                                    _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "UploadException", data);
                            }
                        }
                    }
                    else
                    {
                        _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "UploadException", data);
                    }
                }
                else
                {
                    _Err = "The Pro# is not correct.";
                }
                strOut = "OK";
            }
            catch (Exception err)
            {
                _Err = err.Message;
                DockSaveError saveobj = new DockSaveError();
                // Exception text is saved with type "E", the same type RemoveException uses.
                saveobj.Save(cellno, "0", "E", _Err);
                _Err = "Error for updating exception info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Same flow as RemoveDetail, but always removes through RemoveExistExcept whatever the
        /// exception code is.
        /// </summary>
        public Result RemoveException(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;

                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                DataPro dataPro = new DataPro();
                DockExceptObject exceptObj = dataPro.GetExceptObj(data);
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "RemoveException", data);


                if (IsNumber(exceptObj.Cdepro))
                {
                    if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                    {
                        DockUpdateAs dataUpdate = new DockUpdateAs(userObj);
                        _Err = dataUpdate.RemoveExistExcept(cellno, exceptObj);
                        if (_Err != null)
                            _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "RemoveException", data);
                    }
                    else
                    {
                        _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, exceptObj.Cdecrtl, exceptObj.Cdepro, "RemoveException", data);
                    }
                }
                else
                {
                    _Err = "The Pro# is not correct.";
                }
                strOut = "OK";
            }
            catch (Exception err)
            {
                _Err = err.Message;
                DockSaveError saveobj = new DockSaveError();
                saveobj.Save(cellno, "0", "E", _Err);
                _Err = "Error for removing exception info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Header write with the same direct-then-fallback rule but no numeric check. The header's
        /// Crhctrl and Puhtrm are recorded with the request, and exceptions are not saved through
        /// DockSaveError.
        /// </summary>
        public Result UploadHeader(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(data)){
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;
                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                DataPro dataPro = new DataPro();
                DockHeaderObject headerObj = dataPro.GetHeaderObj(data);

                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, headerObj.Crhctrl, headerObj.Puhtrm, "UploadHeader", data);

                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    DockUpdateAs dataUpdate = new DockUpdateAs(userObj);
                    // On an error from the direct header update, the fallback's result replaces
                    // it.
                    _Err = dataUpdate.UpdateHeader(cellno, headerObj);
                    if (_Err != null)
                        _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, headerObj.Crhctrl, headerObj.Puhtrm, "UploadHeader", data);
                }
                else
                {
                    _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, headerObj.Crhctrl, headerObj.Puhtrm, "UploadHeader", data);
                }
                strOut = "OK";
            }
            catch (Exception err)
            {
                _Err = err.Message;
                _Err = "Error for updating header info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Adds or updates one detail: CheckExistDetail decides whether UpdateNewDetail or
        /// AddDetail runs, and an error from the check or from the write sends the data to
        /// SaveDockMultiPro. Exceptions are saved with type "A" and also written to Log.
        /// </summary>
        public Result AddDetail(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(data))
                {
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;
                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                DataPro dataPro = new DataPro();
                DockDetailObject detailObj = dataPro.GetDetailObj(data);
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "AddDetail", data);

                if (IsNumber(detailObj.PhproNo))
                {
                    if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                    {
                        DockUpdateAs dataUpdate = new DockUpdateAs(userObj);
                        DataTable loadObj = null;
                        _Err = dataUpdate.CheckExistDetail(detailObj, out loadObj);
                        // If the existence check itself fails, neither write is attempted and the
                        // data goes straight to the fallback.
                        if (_Err != null)
                        {
                            _Err = "Error for checking detail existing process.";
                            _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "AddDetail", data);
                        }
                        else
                        {
                            // A non-null table with at least one row means the detail already
                            // exists, so it is updated rather than added again.
                            if (loadObj != null && loadObj.Rows.Count > 0)
                            {
                                _Err = dataUpdate.UpdateNewDetail(cellno, detailObj);
                            }
                            else
                            {
                                _Err = dataUpdate.AddDetail(cellno, detailObj);
                            }
                            if (_Err != null)
                            {
                                _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "AddDetail", data);
                            }
                        }
                    }
                    else
                    {
                        _Err = DockUpdateMs.SaveDockMultiPro(userObj.Cust_ID, cellno, detailObj.Crdctrl, detailObj.PhproNo, "AddDetail", data);
                    }
                }
                else
                {
                    _Err = "The Pro# is not correct.";
                }
                strOut = "OK";
            }
            catch (Exception err)
            {
                _Err = err.Message;
                DockSaveError saveobj = new DockSaveError();
                saveobj.Save(cellno, "0", "A", _Err);
                Log.WriteLog(err.Message);
                _Err = "Error for adding detail into system.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Unlike GetLoadHeader, no customer ID is checked, so any user who passes CheckUser can
        /// read headers by unit.
        /// </summary>
        public Result GetLoadHeaderByUd(string cellno, string data)
        {
            Result result;
            if (String.IsNullOrEmpty(data))
            {
                result = new Result();
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserInfo userObj;
                result = CheckUser(cellno, out userObj);
                if (result != null) return result;

                // Recording happens before LoadHeaderByUd parses the data, so even unparseable
                // text is recorded.
                DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, "", "", "GetLoadHeaderByUd", data);
                result = LoadHeaderByUd(cellno, data);

            }
            return result;
        }

        /// <summary>
        /// Finds the door from terminal and unit instead of terminal and door, then reads the
        /// header exactly as LoadHeader does. Exceptions are logged before the fixed message
        /// replaces them.
        /// </summary>
        private Result LoadHeaderByUd(string cellno, string data)
        {
            string _Err = null;
            string strOut = null;
            DataPro dataPro = new DataPro();
            try
            {
                HdrUnitToDoorObject headerObj = dataPro.GetHdrUnitToDoorObj(data);
                DockLoadData loadData = new DockLoadData();
                DockDoorObject door;
                _Err = loadData.GetDoorInfoByUd(cellno, headerObj.Trm, headerObj.Unit, out door);
                if (_Err == null)
                    _Err = loadData.GetLoadHeader(cellno, door.Crctrl, door.Crunit, door.Crdes, out strOut);
            }
            catch (Exception err)
            {
                Log.WriteLog(err.Message);
                _Err = "Error for getting header info by unit.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Passes the raw data straight to LoadDetailByProNo without parsing it here; the cell
        /// number is used only for the user lookup and recording.
        /// </summary>
        public Result GetLoadDetailByProNo(string cellno, string data)
        {
            Result result = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result.Title = "Error";
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                BasicUserInfo userObj;
                result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, "", "", "GetLoadDetailByProNo", data);
                    result = LoadDetailByProNo(data);
                }
                else
                {
                    result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("User Company does not has Dateail Data.");
                }
            }
            return result;
        }

        private Result LoadDetailByProNo(string data)
        {
            string _Err = null;
            List<string> strOut = null;
            DataPro dataPro = new DataPro();
            try
            {
                DockLoadData loadData = new DockLoadData();
                _Err = loadData.GetLoadDetailByProNo(data, out strOut);
                // Any error text from GetLoadDetailByProNo is replaced by one fixed message, so
                // the caller sees the same text for lookup errors and exceptions.
                if (_Err != null) _Err = "Cannot get detail info by pro number.";
            }
            catch (Exception err)
            {
                Log.WriteLog(err.Message);
                _Err = "Cannot get detail info by pro number.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Runs no user check and takes no cell number: the token, checksum, note and image all go
        /// to UploadImage. Because strOut stays null, success comes back as "OK" with the no-detail
        /// message, and any error string from Upload becomes the error.
        /// </summary>
        public Result UploadDocImage(string token, string checksum, string note, string base64Image)
        {
            string _Err = null;
            List<string> strOut = null;
            UploadImage image = new UploadImage(token, checksum, note, base64Image);
            _Err = image.Upload();
            return GetResult(_Err, strOut);

        }

        /// <summary>
        /// Same as UploadDocImage, but through UploadImage2.
        /// </summary>
        public Result UploadDocImage2(string token, string checksum, string note, string base64Image)
        {
            string _Err = null;
            List<string> strOut = null;
            UploadImage2 image = new UploadImage2(token, checksum, note, base64Image);
            _Err = image.Upload();
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Validates ctrl and prono rather than a data string, and records the request with empty
        /// data. For other customers, the error Result is returned directly instead of through
        /// GetResult.
        /// </summary>
        public Result GetExceptionInfo(string cellno, string ctrl, string prono)
        {
            string _Err = null;
            string strOut = null;
            try
            {
                if (String.IsNullOrEmpty(ctrl) || String.IsNullOrEmpty(prono))
                {
                    _Err = "Input Data is null or empty.";
                    return GetResult(_Err, strOut);
                }
                BasicUserInfo userObj;
                Result result = CheckUser(cellno, out userObj);
                if (result != null) return result;
                if (userObj.Cust_ID == "3" || userObj.Cust_ID == "20" || userObj.Cust_ID == "39")
                {
                    DockUpdateMs.DataDockMultiPro(userObj.Cust_ID, cellno, ctrl, prono, "GetExceptionInfo", "");
                    DockLoadData loadData = new DockLoadData();
                    // The return value is the error; on success strOut holds the exception text
                    // that becomes the single Detail line.
                    _Err = loadData.GetExcept(ctrl, prono, out strOut);
                }
                else
                {
                    result = new Result();
                    result.Title = "Error";
                    result.Detail.Add("User Company does not has Exception Data.");
                    return result;
                }
            }
            catch (Exception err)
            {
                _Err = err.Message;
                _Err = "Error for getting exception info.";
            }
            return GetResult(_Err, strOut);
        }

        /// <summary>
        /// Accepts what long.TryParse accepts with default settings: "12345" and "-5" pass, while
        /// "12A45", an empty string, null or a value beyond the range of long fail.
        /// </summary>
        private bool IsNumber(string value)
        {
            long val;
            bool r = long.TryParse(value, out val);
            return r;
        }

        /// <summary>
        /// Returns Upload's string as it is, rather than wrapping it in a Result as UploadDocImage
        /// does.
        /// </summary>
        public string UploadDocImg(string token, string checksum, string note, string base64Image)
        {
            UploadImage image = new UploadImage(token, checksum, note, base64Image);
            return image.Upload();
        }

        /// <summary>
        /// String-returning counterpart of UploadDocImage2, with no Result wrapping.
        /// </summary>
        public string UploadDocImg2(string token, string checksum, string note, string base64Image)
        {
            UploadImage2 image = new UploadImage2(token, checksum, note, base64Image);
            return image.Upload();
        }

    }
}
