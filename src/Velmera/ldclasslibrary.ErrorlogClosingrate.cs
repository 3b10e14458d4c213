/*
 * Appends diagnostic entries to logs\Errorlogs.log under the application base directory, and loads
 * closing market rates from Oracle into a DataTable. Closingmarketrate works on the shared gcConn,
 * which must already be open, and picks one of four queries from tlDerivatives and
 * tnAngleselection. After its open check it closes gcConn on every return, success or failure, and
 * it sends failures through WriteToErrorLog. Both methods report their outcome only through
 * gcErrormessage, so a caller reads that field after each call.
 */
using System;
using System.Linq;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;
using System.Timers;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Data.OleDb;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;

namespace Velmera
{
	public partial class ldclasslibrary
	{

		/// <summary>
		/// Writes one block of labelled lines: the six arguments, then details of the machine, the
		/// process and the registry. Arguments are concatenated as given, so a null argument leaves
		/// its label with nothing after it.
		/// </summary>
		public void WriteToErrorLog(string tcMessage, string tcStkTrace, string tcTitle, string tcFirmnumber, string tcUserlogin, string tcSqlquery)
		{
			FileStream objfilestream;
			StreamWriter objstreamwriter;
			try
			{
				// The folder and file paths are built from AppDomain.CurrentDomain.BaseDirectory,
				// which ends in a path separator, so "logs" lands inside the application folder.
				if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory.ToString() + "logs"))
				{
					DirectoryInfo di = Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory.ToString() + "logs");
				}
				// This first open with OpenOrCreate makes sure the file exists, and its writer is
				// closed at once without writing. FileShare.ReadWrite on both opens lets other
				// handles to the same file stay open while this one writes.
				objfilestream = new FileStream((AppDomain.CurrentDomain.BaseDirectory.ToString() + "logs\\Errorlogs.log"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				objstreamwriter = new StreamWriter(objfilestream);
				objstreamwriter.Close();
				objfilestream.Close();
				// These values are read when the entry is written, not when the failure being
				// logged happened.
				string machinename = System.Environment.MachineName;
				int procno = System.Environment.ProcessorCount;
				string osver = System.Environment.OSVersion.ToString();
				// Environment.WorkingSet and the WorkingSet64 read three lines down both give the
				// process working set in bytes, and both are written under the label "Resource
				// Usage".
				long usage = System.Environment.WorkingSet;
				bool shutdownStatus = System.Environment.HasShutdownStarted;
				string user = System.Environment.UserName;
				long memsize = Process.GetCurrentProcess().WorkingSet64;
				// FileMode.Append positions the stream at the end, so each call adds its block
				// after the earlier ones and never overwrites them.
				objfilestream = new FileStream((AppDomain.CurrentDomain.BaseDirectory.ToString() + "logs\\Errorlogs.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				objstreamwriter = new StreamWriter(objfilestream);
				// The dashed separator starts every block, which keeps entries apart when several
				// calls append to the same file.
				objstreamwriter.WriteLine("-------------------------------------------------------");
				objstreamwriter.WriteLine("User Login :              " + tcUserlogin);
				objstreamwriter.WriteLine("Title :                   " + tcTitle);
				objstreamwriter.WriteLine("Message :                 " + tcMessage);
				objstreamwriter.WriteLine("StackTrace :              " + tcStkTrace);
				objstreamwriter.WriteLine("Machine Name :            " + machinename);
				objstreamwriter.WriteLine("Number of Processors :    " + procno.ToString());
				objstreamwriter.WriteLine("OS Version :              " + osver);
				objstreamwriter.WriteLine("Resource Usage :          " + usage.ToString());
				objstreamwriter.WriteLine("Shutdown Status :         " + (shutdownStatus ? "true" : "false"));
				objstreamwriter.WriteLine("Logged On User Name :     " + user);
				objstreamwriter.WriteLine("SQL Query :               " + tcSqlquery);
				objstreamwriter.WriteLine("Resource Usage :          " + memsize.ToString());
				// If this key is missing, OpenSubKey returns null and GetValue throws, which sends
				// control to the catch before the remaining lines are written.
				object count = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion").GetValue("ProductName");
				objstreamwriter.WriteLine("Windows Version :         {0}", count);
				// The value written under this label is CurrentVersion of the same Windows NT key
				// that ProductName came from.
				object IEVersion = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion").GetValue("CurrentVersion");
				objstreamwriter.WriteLine("Current IE Version :      {0}", IEVersion);
				Microsoft.Win32.RegistryKey rk32 = Microsoft.Win32.Registry.LocalMachine;
				// A missing CYVERIX key or a missing ProductName value skips this line instead of
				// failing. The two Wow6432Node blocks below follow the same rule.
				rk32 = rk32.OpenSubKey("SOFTWARE\\CYVERIX");
				if (rk32 != null)
				{
					var VBVersion = rk32.GetValue("ProductName");
					if (VBVersion != null)
					{
						objstreamwriter.WriteLine("Pro/9 CE Version :        {0}", VBVersion);
					}
				}
				Microsoft.Win32.RegistryKey rk2 = Microsoft.Win32.Registry.LocalMachine;
				rk2 = rk2.OpenSubKey("SOFTWARE\\Wow6432Node\\CYVERIX");
				if (rk2 != null)
				{
					object pt9Version = rk2.GetValue("ProductName");
					if (pt9Version != null)
					{
						objstreamwriter.WriteLine("Pro/9 CE Host Installer : {0}", pt9Version);
					}
				}
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
				// This opens the same key as rk2 above, so its ProductName is written a second
				// time under another label. The current system date is written only when this key
				// and its value exist.
				rk = rk.OpenSubKey("SOFTWARE\\Wow6432Node\\CYVERIX");
				if (rk != null)
				{
					object pt9Version = rk.GetValue("ProductName");
					if (pt9Version != null)
					{
						objstreamwriter.WriteLine("Pro/9 CE Version :        {0}", pt9Version);
						objstreamwriter.WriteLine("Current System Date :     " + DateTime.Now.ToString());
						objstreamwriter.WriteLine("Today's Date & Time: ");
					}
				}
				// Closing the writer flushes its buffered lines into the file.
				objstreamwriter.Close();
				objfilestream.Close();
			}
			catch (Exception e)
			{
				string lcLinenumber = string.Empty;
				if (Regex.IsMatch(e.StackTrace, @":line (\d+)$"))
				{
					if (Regex.Match(e.StackTrace, @":line (\d+)$").Index > 0)
					{
						lcLinenumber = Convert.ToString(e.StackTrace.Substring(e.StackTrace.IndexOf(":line") + 6));
					}
				}
				// The logger does not log its own failure. It only replaces gcErrormessage, which
				// discards any message the caller set just before calling it.
				gcErrormessage = "Message ---" + e.Message + Environment.NewLine + "From ---" + MethodInfo.GetCurrentMethod().Name + " at line no " + lcLinenumber;
			}
		}

		/// <summary>
		/// Returns a filled DataTable on success and null otherwise. In both cases gcErrormessage
		/// holds either the row count or the reason.
		/// </summary>
		public DataTable Closingmarketrate(int tndatasessionid, bool tlDerivatives, int tnAngleselection)
		{
			// Declared outside the try so the catch can pass the query text to the log. It is
			// still "" if the failure happens before a query is chosen.
			string objsqlquery = "";
			try
			{
				// This is the one failing return that leaves gcConn alone, since the connection is
				// not open and there is nothing to close.
				if(gcConn.State != ConnectionState.Open)
				{
					gcErrormessage = "Connection is not open";
					return null;
				}
				// A 32-bit process on 64-bit Windows is refused, while a 64-bit process on the
				// same machine passes. On 32-bit Windows the process check is skipped.
				if(Environment.Is64BitOperatingSystem == true)
				{
					if(Environment.Is64BitProcess == false)
					{
						gcErrormessage = "Rates cannot be imported. The console is operating in 32-bit mode. Please open the 64-bit console and try again";
						if(gcConn.State == ConnectionState.Open)
						{
							gcConn.Close();
						}
						return null;
					}
				}
				DataTable objdatatbl = new DataTable();
				// tnAngleselection 1 reads a database function or view with no firm condition, and
				// any other value reads the closingmarketrate tables filtered by gcFirmnumber. In
				// each pair, tlDerivatives picks the OTC source, which adds otcinstname and has no
				// rate column.
				if( tnAngleselection == 1)
				{
					if(tlDerivatives == false)
					{
						objsqlquery = "select processdate" ;
						objsqlquery = objsqlquery + " ,firmnumber" ;
						objsqlquery = objsqlquery + " , instname" ;
						objsqlquery = objsqlquery +	" , instgrpname" ;
						objsqlquery = objsqlquery + " , instid" ;
						objsqlquery = objsqlquery + " , clientinstname" ;
						objsqlquery = objsqlquery + " , currname" ;
						objsqlquery = objsqlquery + " , sourcename" ;
						objsqlquery = objsqlquery + " , rate" ;
						objsqlquery = objsqlquery + " , bidrate" ;
						objsqlquery = objsqlquery + " , askrate" ;
						objsqlquery = objsqlquery + " from table(";
						// table(...) turns the function's result into rows, so this select reads
						// whatever the function returns, and no parameter is bound for it.
						objsqlquery = objsqlquery + " com9g.closingmarketrate.closingmarketratebase() ";
						objsqlquery = objsqlquery + ")";
					}
					else
					{
						// Only this variant turns processdate into a 'YYYY-MM-DD' string, so in
						// this case the returned DataTable holds it as text.
						objsqlquery = "select trim(to_char(processdate,'YYYY-MM-DD')) as processdate" ;
						objsqlquery = objsqlquery + " ,firmnumber" ;
						objsqlquery = objsqlquery + " , instname" ;
						objsqlquery = objsqlquery +	" , instgrpname" ;
						objsqlquery = objsqlquery + " , instid" ;
						objsqlquery = objsqlquery + " , clientinstname" ;
						objsqlquery = objsqlquery + " , otcinstname" ;
						objsqlquery = objsqlquery + " , currname" ;
						objsqlquery = objsqlquery + " , sourcename" ;
						objsqlquery = objsqlquery + " , bidrate" ;
						objsqlquery = objsqlquery + " , askrate" ;
						objsqlquery = objsqlquery + " from V_CLOSINGMARKETRATEOTC";
						objsqlquery = objsqlquery + " ";
					}
				}
				else
				{
					if (tlDerivatives == false)
					{
						// Outside mode 1, firmnumber is the first column instead of processdate,
						// so a caller that reads columns by position gets a different order.
						objsqlquery = "select firmnumber" ;
						objsqlquery = objsqlquery + " , instname" ;
						objsqlquery = objsqlquery + " , instgrpname" ;
						objsqlquery = objsqlquery + " , instid" ;
						objsqlquery = objsqlquery + " , processdate" ;
						objsqlquery = objsqlquery + " , clientinstname" ;
						objsqlquery = objsqlquery + " , currname" ;
						objsqlquery = objsqlquery + " , sourcename" ;
						objsqlquery = objsqlquery + " , rate" ;
						objsqlquery = objsqlquery + " , bidrate" ;
						objsqlquery = objsqlquery + " , askrate" ;
						objsqlquery = objsqlquery + " from closingmarketrate";
						objsqlquery = objsqlquery + " where firmnumber = :firmnumber";
						// The subquery keeps only the firm's latest processdate. For example,
						// rates stored for two process dates return only the later day's rows.
						objsqlquery = objsqlquery + " and processdate in (select max(processdate) from closingmarketrate where  firmnumber = :firmnumber";
						objsqlquery = objsqlquery + ")";
					}
					else
					{
						objsqlquery = "select firmnumber" ;
						objsqlquery = objsqlquery + " , instname" ;
						objsqlquery = objsqlquery + " , instgrpname" ;
						objsqlquery = objsqlquery + " , instid" ;
						objsqlquery = objsqlquery + " , processdate" ;
						objsqlquery = objsqlquery + " , clientinstname" ;
						objsqlquery = objsqlquery + " , otcinstname" ;
						objsqlquery = objsqlquery + " , currname" ;
						objsqlquery = objsqlquery + " , sourcename" ;
						objsqlquery = objsqlquery + " , bidrate" ;
						objsqlquery = objsqlquery + " , askrate" ;
						objsqlquery = objsqlquery + " from closingmarketrateotc";
						// The OTC table has no latest-date condition, so rows for every process
						// date stored for the firm are returned.
						objsqlquery = objsqlquery + " where firmnumber = :firmnumber";
					}
				}
				moDataadapter = new OracleDataAdapter(objsqlquery,gcConn);
				// Only the queries outside mode 1 contain :firmnumber, so the parameter is added
				// only for them.
				if (tnAngleselection != 1)
				{
					// BindByName lets the single firmnumber parameter fill both :firmnumber
					// placeholders of the non-derivatives query. With positional binding the
					// second placeholder would get no value.
					moDataadapter.SelectCommand.BindByName = true;
					moDataadapter.SelectCommand.Parameters.Add("firmnumber", gcFirmnumber);
				}
				// Fill runs on the already open gcConn and leaves it open, which is why the
				// connection is closed explicitly just below.
				int dl = moDataadapter.Fill(objdatatbl);
				// Success sets this text with the row count instead of clearing gcErrormessage. An
				// empty result still counts as success and gives "Records are Imported
				// Successfully 0".
				gcErrormessage = "Records are Imported Successfully " + objdatatbl.Rows.Count.ToString();
				if(gcConn.State == ConnectionState.Open)
				{
					// Because the connection is closed after the read, a second call finds gcConn
					// closed and returns null at the open check unless gcConn is opened again
					// first, for example by Initconnection.
					gcConn.Close();
				}
				return objdatatbl;
			}
			catch (Exception e)
			{
				int lcLinenumber = 0;
				if(Regex.IsMatch(e.StackTrace, @":line (\d+)$"))
				{
					if(Regex.Match(e.StackTrace, @":line (\d+)$").Index > 0)
					{
						lcLinenumber =  Convert.ToInt32(Regex.Match(e.StackTrace, @":line (\d+)$").Groups[1].Value);
					}
				}
				gcErrormessage = "Message ---" + e.Message + Environment.NewLine + "From ---" + MethodInfo.GetCurrentMethod().Name + "Error occured at line no" + lcLinenumber.ToString();
				// WriteToErrorLog gets the fixed text as its message, gcErrormessage as its title,
				// "Open Conn" as the user login and the query text last. If writing the log fails,
				// it replaces gcErrormessage with its own message.
				WriteToErrorLog("Error while fetching closing market rates",e.StackTrace, gcErrormessage ,gcFirmnumber,"Open Conn", objsqlquery);
				if(gcConn.State == ConnectionState.Open)
				{
					gcConn.Close();
				}
				return null;
			}
		}
	}
}
