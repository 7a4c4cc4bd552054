/*
 * Handles a multipart upload stream. MultiPart parses the stream into data parameters and file
 * parameters, and DocCaptureInfo.Upload runs only when both are present. Every outcome, including
 * the two missing-part cases, is wrapped in a Result whose Title is "OK" or "Error" and whose
 * Detail holds the messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
//
using DockMLibrary.MultiPartData;
using DockMLibrary.MultiDataUpload;

namespace DockMLibrary
{
    public class MultiPartDataPro
    {
        public Result  UploadDocCaptureInfo(Stream stream) {
            Result outData  = null;
            string mErr = null;
            MultiPart mPart = new MultiPart();
            mPart.Parser(stream);
            int mCount = mPart.dataParas.Count;
            int fCount = mPart.fileParas.Count;
            // Data parts are checked before files, so a body with neither reports the missing
            // data.
            if (mCount == 0)
            {
                // The message is passed in as mErr, so GetResult marks the result as an Error.
                outData = GetResult("Could not find the upload data.", "");
            }
            else if (fCount == 0)
            {
                outData = GetResult("Could not find the upload file.", "");
            }
            else 
            {
                DocCaptureInfo docCap = new DocCaptureInfo();
                mErr = docCap.Upload(mPart.dataParas, mPart.fileParas);
                // A null or empty error from Upload gives Title "OK" with the finish message. Any
                // other text gives "Error" with that text as the only detail.
                outData = GetResult(mErr, "Doc Capture Info Upload is finished.");
            }
            return outData;
        }//UploadDocCaptureInfo()

        private Result GetResult(string mErr, string outData) {
            Result returnObj = new Result();
            if (String.IsNullOrEmpty(mErr))
            {
                returnObj.Title = "OK";
                returnObj.Detail.Add(outData);
            }
            else
            {
                returnObj.Title = "Error";
                returnObj.Detail.Add(mErr);
            }
            return returnObj;
        }//GetResult()

        private Result GetResult(string mErr, List<string> outData) {
            Result returnObj = new Result();
            if(String.IsNullOrEmpty(mErr))  
            {
                returnObj.Title = "OK";
                // A null list gives one fixed line, while an empty list gives "OK" with no detail
                // lines at all.
                if (outData == null)
                { 
                    returnObj.Detail.Add("No Detail Data for the Unit.");
                }
                else 
                {
                    foreach(string msg in outData)
                        returnObj.Detail.Add(msg);
                }
            }
            else 
            {
                returnObj.Title = "Error";
                returnObj.Detail.Add(mErr);
            }
            return returnObj;
        }//GetResult()
    }//class MultiPartDataPro
}//namespace DockMLibrary
