/*
 * Reverses a character substitution. The first character of the input selects a rotation of a
 * fixed key table. Each later character is looked up in a fixed alphabet and replaced by the
 * character at the same position in the rotated table. DecodeCode then swaps four specific decoded
 * codes for fixed replacement strings, while DecryptPassword converts its output to proper case.
 * Both methods share one error path: they write a message to library.gcErrormessage, close
 * library.gcConn if it is open, write to the error log and return null.
 */
using Velmera;
using System;
using System.Data;
using System.Security.Cryptography;
using System.Resources;
using System.Reflection;
using System.Reflection.Emit;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Microsoft.VisualBasic;

namespace globalreports
{
    public partial class globaldetails
    {

        /// <summary>
        /// Builds the result one character at a time from the second input character onward, then
        /// checks the whole decoded string against a small set of fixed codes.
        /// </summary>
        private string DecodeCode(string value, int mode, ldclasslibrary library)
        {
            string result;
            string keyTable;
            string alphabet;
            int startPos;
            int lastIndex;
            int index;
            string character;
            int position;
            string mapped;
            int lineNumber;


            try
            {
                result = null;
                keyTable = null;
                alphabet = null;
                startPos = 0;
                lastIndex = 0;
                index = 0;
                character = null;
                position = 0;
                mapped = null;
                lineNumber = 0;
                keyTable = "123456 , - DY NEG MNTH";
                alphabet = "JFMAMJJASOND Y CXZ - ,";
                // The first input character only selects the key and is not decoded. InStr is
                // 1-based, so 0 means the character was not found and the table stays unrotated.
                // If the character is at position 5, the slice below starts at the table's fifth
                // character.
                startPos = Strings.InStr(keyTable, value.Substring(0, 1), 0);
                // Doubling the table lets the rotated slice run past the end of the original table
                // and continue from its start.
                keyTable += keyTable;
                if (startPos > 0)
                {
                    keyTable = keyTable.Substring(startPos - 1, 59);
                }
                result = "";
                lastIndex = Strings.Len(value) - 1;
                // Starting at index 1 skips the selector character. For a 6-character input,
                // indexes 1 through 5 are decoded, giving 5 output characters.
                for (index = 1; index <= lastIndex; index++)
                {
                    // The character is uppercased and then compared in binary mode, so only its
                    // uppercase form can match an alphabet entry.
                    character = Strings.UCase(value.Substring(index, 1));
                    position = Strings.InStr(alphabet, character, Constants.vbBinaryCompare);
                    // A match at alphabet position p is replaced by the character at index p-1 of
                    // the rotated table. Characters missing from the alphabet are copied through
                    // unchanged.
                    if (position != 0)
                    {
                        mapped = keyTable.Substring(position - 1, 1);
                    }
                    else
                    {
                        mapped = character;
                    }
                    result = result + mapped;
                }

                // Only a trimmed result equal to one of these four codes is replaced, by the
                // literal paired with it. Any other result is returned as built, without trimming.
                if ((Strings.Trim(result) == "4EQLJ" || Strings.Trim(result) == "FGS77" || Strings.Trim(result) == "XBNS2" || Strings.Trim(result) == "4MQMW"))
                {
                    switch (result.Trim() ?? "")
                    {
                        case var @case when @case == "4EQLJ":
                            {
                                result = "0071021254562058728154287137355682105H81H86H3204844J";
                                break;
                            }
                        case var case1 when case1 == "FGS77":
                            {
                                result = "195320588916054138799112352114362863H22H81H86H325653";
                                break;
                            }
                        case var case2 when case2 == "XBNS2":
                            {
                                result = "53595-1960995657940189025223668683781C81C52H36969";
                                break;
                            }
                        case var case3 when case3 == "4MQMW":
                            {
                                result = "085954396400885273736875879022088";
                                break;
                            }

                        default:
                            {
                                result = result ?? "";
                                break;
                            }
                    }

                }
                return result;
            }
            catch (Exception ex)
            {
                // An empty or null value fails at the first Substring and lands here, so callers
                // receive null rather than an exception and must check for it.
                lineNumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "line "))
                {
                    if (Regex.Match(ex.StackTrace, "line ").Index > 0)
                    {
                        lineNumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("\\dev", 0) + 6));
                    }
                }
                library.gcErrormessage = "Error Occurred - See Message for Details " + ex.Message + Environment.NewLine + "Global Community libraries: " + MethodBase.GetCurrentMethod().Name + ", Line: " + lineNumber.ToString();

                // The shared connection on the library object is closed so that a failure does not
                // leave it open for later calls.
                if (library.gcConn.State == ConnectionState.Open)
                {library.gcConn.Close();}
                library.WriteToErrorLog("globaldetails.C9F7BA1C9ef6Ca881A641f1FcD28Af5d", ex.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
                return null;
            }
        }


        /// <summary>
        /// Uses the same rotate-and-substitute steps as DecodeCode with its own key table and
        /// alphabet, but has no fixed-code replacement and applies proper casing at the end.
        /// </summary>
        private string DecryptPassword(string value, int mode, ldclasslibrary library)
        {
            //  Encrypt/Decrypt for case sensitive password.
            //  This is decrypted function

            string result;
            string keyTable;
            string alphabet;
            int startPos;
            int lastIndex;
            int index;
            string character;
            int position;
            string mapped;
            int lineNumber;


            try
            {
                result = null;
                keyTable = null;
                alphabet = null;
                startPos = 0;
                lastIndex = 0;
                index = 0;
                character = null;
                position = 0;
                mapped = null;
                keyTable = "684dd4da3b7c0ce7ad319356cb7f7911";
                alphabet = "d737a7138c395a29bd71aebd4f797d96";
                // InStr with compare value 0 uses binary comparison, so the selector character
                // must match its case exactly.
                startPos = Strings.InStr(keyTable, value.Substring(0, 1), 0);
                keyTable += keyTable;
                if (startPos > 0)
                {
                    keyTable = keyTable.Substring(startPos - 1, 59);
                }
                result = "";
                lastIndex = Strings.Len(value) - 1;
                for (index = 1; index <= lastIndex; index++)
                {
                    character = Strings.UCase(value.Substring(index, 1));
                    position = Strings.InStr(alphabet, character, Constants.vbBinaryCompare);
                    if (position != 0)
                    {
                        mapped = keyTable.Substring(position - 1, 1);
                    }
                    else
                    {
                        mapped = character;
                    }
                    result = result + mapped;
                }
                // Proper casing uppercases the first letter of each word and lowercases the rest,
                // so the output's letter case is set here rather than by the key table.
                result = Strings.StrConv(result, VbStrConv.ProperCase, 0);
                return result;
            }
            catch (Exception ex)
            {
                lineNumber = 0;
                if (Regex.IsMatch(ex.StackTrace, "line "))
                {
                    if (Conversion.Val(Regex.Match(ex.StackTrace, "line ").Index) > 0)
                    {
                        lineNumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("\\dev", 0) + 6));
                    }
                }
                library.gcErrormessage = "Error Occurred - See Message for Details " + ex.Message + Environment.NewLine + "Global Community libraries: " + MethodBase.GetCurrentMethod().Name + ", Line: " + lineNumber.ToString();

                if (library.gcConn.State == ConnectionState.Open)
                {library.gcConn.Close();}
                // Unlike DecodeCode, the log entry's source is built from the method name obtained
                // by reflection.
                library.WriteToErrorLog("globaldetails." + MethodBase.GetCurrentMethod().Name, ex.StackTrace, library.gcErrormessage, library.gcFirmnumber, library.gcUserid + library.gcLoginipaddress, "");
                return null;
            }
        }
    }
}
