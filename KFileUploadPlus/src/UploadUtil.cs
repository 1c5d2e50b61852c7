/*
 * Holds helpers shared by the upload classes. UploadStatus and the Status string array form a pair
 * indexed by the enum's integer value. IsValidLicense compares the server's local address against
 * a fixed list of prefixes. GetTempDirectory and GetTempFileName give the location where the
 * module's request reader writes the incoming body. HTMLUploadReport turns a report collection
 * into an HTML summary, and the remaining methods append to files or classify paths by their
 * separator character.
 */
namespace KFileUploadPlus 
{
	using System;
	using System.Web;
	using System.IO;

	/// <summary>
	/// The order here must match the Status array: Start is 0 and maps to "Transfer Started...",
	/// and Canceled is 5 and maps to "Canceled".
	/// </summary>
	public enum UploadStatus{Start,Transfering,SavingFile,Completed,Canceling,Canceled}
	public enum UploadLicenseTypes{Application,Server,Redistribution}


	internal sealed class UploadUtil
	{
		/// <summary>
		/// Six entries, one per UploadStatus value, in enum order.
		/// </summary>
		public static string[] Status={"Transfer Started...","Transfering...","Saving File...",
										  "Transfer completed...","Canceling...","Canceled"};
		/// <summary>
		/// Each entry is compared case-insensitively against the start of the server's local
		/// address.
		/// </summary>
		private static string[] LicStrings = new string[4] {"http://localhost","http://127.0.0.1",
																 "http://www.valmerio.example",
																 "127.0.0.1"};

		public UploadUtil()
		{
		}
		public const UploadLicenseTypes LicenseType = UploadLicenseTypes.Server; 

		public static void WriteToLogFile(string strLine,string strPath)
		{
		}
		public static void WriteToFile(string strLine,string strPath)
		{
			try
			{
			// File.AppendText creates the file if it is missing and adds the line at its end.
			using(StreamWriter sw = File.AppendText(strPath))
			{
				sw.WriteLine(strLine);
			}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		public static void WriteToFile(byte[] b,string strPath)
		{
			try
			{
			// Append mode with FileShare.ReadWrite lets other handles keep the file open while the
			// whole array is added at its end.
			using(FileStream fs1 = new FileStream(strPath, FileMode.Append, FileAccess.Write,FileShare.ReadWrite,1024, true))
			{
				fs1.Write(b,0,b.Length); 
			}
			}
			catch(Exception)
			{
				throw;
			}
		}

		public static bool IsDemo() 
		{				

			return true;
		}

		public static string GetTempFileName(string guid)
		{		
			// A name holding a character that is invalid in file names, such as a path separator,
			// is rejected, which keeps the result a bare file name. For example, "abc" gives
			// "Kuploadabc.tmp", while a null guid passes the check and gives "Kupload.tmp".
			if(guid != null && guid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				throw new ArgumentException("Invalid upload identifier.", "guid");
			}
			return "Kupload" + guid + ".tmp";
		}

		public static bool IsValidLicense(HttpRequest request)
		{
			string strLocAddr=""; 
			bool bValidLic=false;
			strLocAddr=request.ServerVariables["LOCAL_ADDR"];   
			foreach(string licStr in UploadUtil.LicStrings )
			{
				if(strLocAddr.ToLower().StartsWith(licStr.ToLower()))
				{
					bValidLic=true;
					break;
				}

			}	
			return bValidLic;
		}

		public static string HTMLUploadReport(KUploadReportCollection repCollection)
		{
			string strResult="";
			try
			{
				int nUploadCount=0;
				strResult="<br><hr><center><b>File Uploading Summary<b></center><hr><br>";
				strResult=strResult + "<br><table  align=center width='75%'><caption><br><caption><b>Following Files are  Uploaded Successfully</b></caption>";
				// Each report becomes one row holding its own bordered table. Source, destination
				// and file names are HTML-encoded before insertion.
				foreach(KUploadReport report  in repCollection)
				{
					strResult=strResult + "<tr><td>";
					strResult=strResult + "<table border=1 align=center width='75%'>";
					strResult=strResult +"<tr>"; 
					strResult=strResult + "<td><b>Source Location </b></td>";
					strResult=strResult + "<td>"+HttpUtility.HtmlEncode(report.SourceLocation) + "</td>"; 
					strResult=strResult +"</tr>"; 
					strResult=strResult + "<tr>"; 
					strResult=strResult + "<td><b>Destination Location</b></td>";
					strResult=strResult + "<td>"+HttpUtility.HtmlEncode(report.DestinationLocation) + "</td>" ; 
					strResult=strResult + "</tr>"; 

					strResult=strResult + "<tr>" ;
					strResult=strResult + "<td><b>Original File Name</b></td>";
					strResult=strResult + "<td>"+HttpUtility.HtmlEncode(report.OriginalFileName) + "</td>" ;
					strResult=strResult + "</tr>" ;
					// The NewFileName and Error rows appear only when those values are non-null.
					if(report.NewFileName!=null ) 
					{
						strResult=strResult + "<tr>" ;
						strResult=strResult + "<td><b>New File Name</b></td>";
						strResult=strResult + "<td>"+HttpUtility.HtmlEncode(report.NewFileName) + "</td>" ;
						strResult=strResult + "</tr>" ;
					}
					strResult=strResult + "<tr>" ;
					strResult=strResult + "<td><b>File Size</b></td>";
					strResult=strResult + "<td>"+report.FileSize + " Bytes</td>" ;
					strResult=strResult + "</tr>" ;
					strResult=strResult + "<tr>" ;
					strResult=strResult + "<td><b>Download Link</b></td>";
					strResult=strResult + "<td><a " + report.DownloadLink +">Download</a></td>" ;
					strResult=strResult + "</tr>" ;
					if(report.Error!=null) 
					{	
						strResult=strResult + "<tr>" ;
						strResult=strResult + "<td><b>Error</b></td>";
						strResult=strResult + "<td><Font color=red>" + report.Error + "</font></td>" ;
						strResult=strResult + "</tr>" ;
					}
					strResult=strResult + "</table>"; 
					strResult=strResult + "</td></tr>"; 
					// Every report gets a table, but only those whose FileSize is not exactly "0"
					// are counted. Sizes "10", "0" and "5" give "Total Files 2 Uploaded."
					if(report.FileSize!="0")
						nUploadCount++;
				}
				strResult=strResult + "</table><br>";
				strResult=strResult + "<b> <center>Total Files  " + nUploadCount + " Uploaded.</b><br>"; 
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return strResult;
		}
		public static string GetLicenseWarning()
		{
			return "<font color=red > Invalid License! \n You are not authorised to use this Copy. Please buy new KUpload copy from <a href='http://www.valmerio.example'>ValmeRio.example</a>. Thank you </font>";
		}
		/// <summary>
		/// To Convert Virtual Path To Absolute Path
		/// </summary>
		public static string ToAbsolutePath(string strVirtualPath,HttpRequest objRequest)
		{
			// The path is resolved through the request, so the TempDir setting is mapped relative
			// to the application when the module builds its temp file location.
			return objRequest.MapPath(strVirtualPath);
		}
		public static string GetTempDirectory() 
		{
			// TempDir must be present and non-empty in appSettings; null or "" throws.
			string absoluteTempDir=System.Configuration.ConfigurationSettings.AppSettings["TempDir"];
			if(absoluteTempDir==null || absoluteTempDir=="")
			{
				throw (new Exception("TempDir is not set in web.config file"));
			}
			return absoluteTempDir;
		}
		public static bool IsVirtualPath(string strPath)
		{
			// Any forward slash marks the path as virtual, so a mixed path like "C:\a/b" counts as
			// both virtual and absolute.
			if(strPath.IndexOf("/")>=0 )
				return true;
			else
				return false;
		}
		public static bool IsAbsolutePath(string strPath)
		{
			if(strPath.IndexOf("\\")>=0 )
				return true;
			else
				return false;
		}
	}
}
