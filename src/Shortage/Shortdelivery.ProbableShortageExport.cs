/*
 * Reads a DataTable from an XML file and writes one pipe-delimited text line for each row whose
 * PSLQUANITY is above zero, returning the written file's path or null. Failures are reported
 * through loVelmera: gcErrormessage gets the text, and WriteToErrorLog records directory errors
 * and general exceptions. Each failure exit after the open check closes the shared gcConn, but the
 * success path leaves it open. The caller must open gcConn first and run a 64-bit process on a
 * 64-bit OS.
 */
using System;
using System.Data;
using System.IO;

namespace Shortage
{    
    public partial class Shortdelivery
    {
        /// <summary>
        /// Used when gcConn is not open; that exit logs nothing and closes nothing.
        /// </summary>
        private const string NoConnectionErrorMessageOnly = "Connection to the database is not open.";
        private const string Bit64ErrorCode = "A 32-bit process is not supported on a 64-bit operating system.";
        /// <summary>
        /// Searched for in stack traces. It is six characters long, which is why the number is read
        /// from six characters past its index.
        /// </summary>
        private const string LineNumberWithSpace = " line ";
        private const string PipeDelimiter = "|";
        /// <summary>
        /// Passed as the first argument of both WriteToErrorLog calls below.
        /// </summary>
        private const string WriteErrorFilePath = "ProbableShortageExport";
        private const string ForwardSlash = "/";

        /// <summary>
        /// Returns the full path of the exported file, or null on any failure, with the reason left
        /// in loVelmera.gcErrormessage. tcXmlFileName must name an existing file, and a blank or
        /// whitespace-only tcFilePath selects the system temp folder.
        /// </summary>
        public string ProbableShortageExport(string tcXmlFileName, Velmera.ldclasslibrary loVelmera, string tcFilePath)
        {
            if (loVelmera.gcConn.State != ConnectionState.Open)
            {
                loVelmera.gcErrormessage = NoConnectionErrorMessageOnly;
                return null;
            }
            else
            {
                // A 32-bit process on a 64-bit OS is rejected before any file work, and the
                // connection is closed on this exit.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loVelmera.gcErrormessage = Bit64ErrorCode;

                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
            }
            string PageLastAccessed = string.Empty;
            int CurrentLineNumber;
            StreamWriter file1 = null;
            try
            {
                string lcTempPath;
                // A null tcFilePath makes Trim throw inside the try, which ends in the general
                // catch and returns null.
                if (tcFilePath.Trim() == "")
                    lcTempPath = Path.GetTempPath();
                else
                    lcTempPath = tcFilePath.Trim();
                try
                {
                    // Creates the whole folder chain when it is missing and does nothing when it
                    // exists; its failure has its own catch so the message names the folder.
                    DirectoryInfo dir = System.IO.Directory.CreateDirectory(lcTempPath);
                }
                catch (Exception er)
                {
                    string lcErrorString = string.Empty;
                    if (System.Text.RegularExpressions.Regex.IsMatch(er.StackTrace, LineNumberWithSpace))
                    {
                        if (System.Text.RegularExpressions.Regex.Match(er.StackTrace, LineNumberWithSpace).Index > 0)
                        {
                            string lcLineNumber = Convert.ToString(er.StackTrace.Substring(er.StackTrace.IndexOf(LineNumberWithSpace, 0) + 6));

                        }
                    }
                    loVelmera.gcErrormessage = "Could not access directory: " + lcTempPath + ". Will try again later.";
                    // Logged with an empty firm number and user id, unlike the general catch,
                    // which passes loVelmera's values.
                    loVelmera.WriteToErrorLog(WriteErrorFilePath, er.StackTrace, loVelmera.gcErrormessage, "", "", PageLastAccessed);

                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                // Checked only after the output folder is created, so a missing input still leaves
                // that folder in place.
                if (!System.IO.File.Exists(tcXmlFileName))
                {
                    loVelmera.gcErrormessage = "ERROR: File not found : " + tcXmlFileName + "";
                    if (loVelmera.gcConn.State == ConnectionState.Open)
                    {
                        loVelmera.gcConn.Close();
                    }
                    return null;
                }
                System.Data.DataTable dtblXmlData;
                dtblXmlData = new System.Data.DataTable();
                // What ReadXml loads must provide PSLUPC1, PROBSHTQTY and PSLQUANITY; a read
                // failure or a missing column throws into the general catch.
                XmlReadMode _ = dtblXmlData.ReadXml(tcXmlFileName);
                string lcFile = "Shortdelivery";
                string lcDatetime = DateTime.Today.ToString("yyyyMMdd");
                // The name carries today's date as yyyyMMdd, so a second export on the same day
                // reuses the name and the StreamWriter overwrites the earlier file.
                string lcFilename = lcFile + lcDatetime + ".txt";
                string lcSavePath = lcTempPath + ForwardSlash + lcFilename;
                file1 = new StreamWriter(lcSavePath);
                int i;
                for (i = 0; i < dtblXmlData.Rows.Count; i++)
                {
                    // Rows with zero or negative quantity are skipped; a DBNull or non-integer
                    // text makes Convert.ToInt64 throw and aborts the whole export.
                    if (Convert.ToInt64(dtblXmlData.Rows[i]["PSLQUANITY"]) > 0)
                    {
                        // For PSLUPC1 "A1", PROBSHTQTY "4" and PSLQUANITY "7" the line is
                        // "A1|4|7|", always with a trailing pipe.
                        file1.WriteLine(Convert.ToString(dtblXmlData.Rows[i]["PSLUPC1"]) + PipeDelimiter + Convert.ToString(dtblXmlData.Rows[i]["PROBSHTQTY"]) + PipeDelimiter + Convert.ToDouble(dtblXmlData.Rows[i]["PSLQUANITY"]).ToString() + PipeDelimiter);
                    }
                }
                if (file1 != null)
                {
                    file1.Close();
                }

                loVelmera.gcErrormessage = "Textfile Exported";
                return lcSavePath;
            }
            catch (Exception e)
            {
                CurrentLineNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(e.StackTrace, LineNumberWithSpace))
                {
                    if (System.Text.RegularExpressions.Regex.Match(e.StackTrace, LineNumberWithSpace).Index > 0)
                    {
                        CurrentLineNumber = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf(LineNumberWithSpace, 0) + 6));


                    }
                }
                loVelmera.gcErrormessage = "Error Message: " + e.Message + Environment.NewLine + "Module Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " line: " + CurrentLineNumber.ToString();
                loVelmera.WriteToErrorLog(WriteErrorFilePath, e.StackTrace, loVelmera.gcErrormessage, loVelmera.gcFirmnumber, loVelmera.gcUserid, PageLastAccessed);

                if (loVelmera.gcConn.State == ConnectionState.Open)
                {
                    loVelmera.gcConn.Close();
                }
                // The writer is still open when a conversion throws mid-loop, so it is closed here
                // to release the file.
                if (file1 != null)
                {
                    file1.Close();
                }
                return null;
            }
        }
    }
}
