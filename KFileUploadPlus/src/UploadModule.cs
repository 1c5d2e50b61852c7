using System;
using System.Web;
using System.Web.UI;
using System.Reflection;
using System.Configuration;
using System.Xml;
using System.Threading;

namespace KFileUploadPlus
{
	public sealed class UploadModule : System.Web.IHttpModule, System.Configuration.IConfigurationSectionHandler
	{
		/// <summary>
		/// Configuration section used by this module.
		/// </summary>
		private const string configSection = "UploadModuleManagement";
		private const string bufferSizeKey = "uploadBufferSize";
		private const string pagesKey = "uploadPages";

		private string uploadKey;
		private string completeKey;
		private string contentLengthKey;
		private string StartTimeKey;
		private string CurrentFileNameKey;
		private string TransferRateKey;
		private string RequestKey;
		private string StatusKey;
		private string UploadModuleKey;
		ReaderWriterLock rwl;
		private string strLogFilePath;
		
		
		public void Dispose()
		{
			GC.Collect();		
			
		}
		
		public object Create(object parent, object configContext, XmlNode section)
		{
			///
			/// This code gets the necessary information out of
			/// web.config to configure the module.
			///
			
			if (section != null)
			{
				HttpContext.Current.Application[bufferSizeKey] = int.Parse(section.SelectSingleNode("@bufferSize").Value);
				HttpContext.Current.Application[pagesKey] = section.SelectSingleNode("@pages").Value.Split(',');
			}
			else
			{
				HttpContext.Current.Application[bufferSizeKey] = 1024; // Default 1k buffer
				HttpContext.Current.Application[pagesKey] = new string[] {""};
			}
		
			UploadUtil.WriteToLogFile("Create",strLogFilePath);
			return null;
		}

		private object TotalSize
		{
			set
			{	
				rwl.AcquireWriterLock(1000);
				try
				{
				
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(contentLengthKey);	
					}
					HttpContext.Current.Application[contentLengthKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		internal static object GetTotalSize(string guid)
		{
			
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"uploadlength"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}
		internal static object GetCurrentSize(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"uploadprogress"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}
		internal static object IsUploadCompleted(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return (bool)(HttpContext.Current.Application[guid+"completeKey"] ?? false);
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}
		internal static object GetStartTime(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"StartTimeKey"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}
		internal static object GetTransferRate(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"TransferRateKey"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}

		internal static object GetCurrentFileName(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"CurrentFileNameKey"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}
		
		internal static object GetCurrentRequest(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"RequestKey"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}
		internal static object GetStatus(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"StatusKey"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}

		internal static object GetUploadModule(string guid)
		{		
			ReaderWriterLock rwl= new ReaderWriterLock();
			try
			{
				
				rwl.AcquireReaderLock(1000);
				return HttpContext.Current.Application[guid+"UploadModuleKey"];
			}
			finally
			{
				rwl.ReleaseReaderLock();
			}
		}

		internal object CurrentSize
		{
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
				
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(uploadKey);
					}					
					HttpContext.Current.Application[uploadKey] = value ;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		private object UploadCompleted
		{
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
					
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(completeKey);
					}
					HttpContext.Current.Application[completeKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		private object TransferRate
		{
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
					
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(TransferRateKey);
					}
					HttpContext.Current.Application[TransferRateKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		private object StartTime
		{
			set
			{	
				rwl.AcquireWriterLock(1000);
				try
				{
					
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(StartTimeKey);
					}
					HttpContext.Current.Application[StartTimeKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		
		internal object CurrentFileName
		{
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
					
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(CurrentFileNameKey);
					}
					HttpContext.Current.Application[CurrentFileNameKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		private object KRequest
		{
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
					
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(this.RequestKey);
					}
					HttpContext.Current.Application[RequestKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		private object UploadModuleObject
		{
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
					
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(this.UploadModuleKey);
					}
					HttpContext.Current.Application[UploadModuleKey] = value;
				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
			}
		}
		
		internal object Status
		{
			get
			{
				if (HttpContext.Current.Application[StatusKey]!=null)				
					return HttpContext.Current.Application[StatusKey];
				else
					return UploadStatus.Completed;
			}
			set
			{
				rwl.AcquireWriterLock(1000);
				try
				{
				
					// Name of the current application	
					if (value == null)
					{
						// If we are setting to null, then remove the upload from the application (for tidyness)
						HttpContext.Current.Application.Remove(StatusKey);
					}
					HttpContext.Current.Application[StatusKey] = value;

				}
				finally
				{
					rwl.ReleaseWriterLock();
				}
				
			}
		}
		private bool IsUploadPages()
		{
			
			return false;
		}
		public void Init(System.Web.HttpApplication app)
		{
			UploadUtil.WriteToLogFile("Init Function()",strLogFilePath);
			// Read config to obtain the settings
			ConfigurationSettings.GetConfig(configSection);		
			
			app.BeginRequest += new EventHandler(this.context_BeginRequest);
			app.Error += new EventHandler(this.context_Error);
			app.EndRequest += new EventHandler(this.context_EndRequest);
		}
		private void context_BeginRequest(object sender, EventArgs e)
		{
			
			UploadUtil.WriteToLogFile("context_BeginRequest",strLogFilePath);
			HttpApplication app = (HttpApplication) sender;
			
			HttpWorkerRequest wr = this.GetWorkerRequest(app.Context);
			rwl = new ReaderWriterLock();
			if (app.Context.Request.ContentType.ToLower().StartsWith("multipart/form-data") && app.Context.Request.ContentLength > 0)
			{				
				uploadKey = app.Context.Request.QueryString["guid"] + "uploadprogress";
				contentLengthKey = app.Context.Request.QueryString["guid"]+ "uploadlength";
				completeKey=app.Context.Request.QueryString["guid"]  + "completeKey";
				TransferRateKey=app.Context.Request.QueryString["guid"]  + "TransferRateKey";
				StartTimeKey=app.Context.Request.QueryString["guid"]  + "StartTimeKey";
				CurrentFileNameKey=app.Context.Request.QueryString["guid"] + "CurrentFileNameKey";
				RequestKey=app.Context.Request.QueryString["guid"]  + "RequestKey";
				StatusKey=app.Context.Request.QueryString["guid"]  + "StatusKey";
				UploadModuleKey =app.Context.Request.QueryString["guid"] +"UploadModuleKey";
				strLogFilePath=UploadUtil.ToAbsolutePath(UploadUtil.GetTempDirectory(),app.Context.Request);

				string strFileName= UploadUtil.GetTempFileName(app.Context.Request.QueryString["guid"]);

				int bufferSize = (int)app.Application[bufferSizeKey];


				TotalSize = app.Context.Request.ContentLength;

				UploadModuleObject = this;
				UploadCompleted =false;
				TransferRate=2048; //just to check total time required.
				this.Status = UploadStatus.Start;
				StartTime= DateTime.Now.ToString();
				if(!UploadUtil.IsValidLicense(HttpContext.Current.Request))
				{
					StartTime = "<font color=red > Invalid License! \n You are not authorised to use this Copy. Please buy new KUpload copy from <a href='http://www.valmerio.example'>ValmeRio.example</a>. Thank you </font>";
				}

				this.Status = UploadStatus.Transfering;

				this.KRequest = new KUploadRequest(new KRequestStream(wr), this.strLogFilePath+"\\"+strFileName, this, app.Context.Request.ContentEncoding);
				if(((UploadStatus)this.Status) != UploadStatus.Canceled)
				{
					this.Status = UploadStatus.Completed;
					//Give Some Time For Progress Bar... timer!
					Thread.Sleep(1000);
				}
				this.PushRequestToIIS(wr, ((KUploadRequest)GetCurrentRequest(app.Context.Request.QueryString["guid"])).GetPushData());
				this.UploadCompleted=true;
			}
		}

		private void context_EndRequest(object sender, EventArgs e)
		{
			UploadUtil.WriteToLogFile("context_EndRequest",strLogFilePath);
			HttpApplication app = (HttpApplication) sender;	
			// Obtain the Context in the Pages List
			string[] pages = (string[])app.Application[pagesKey];

			if(this.IsUploadPages())
			{
				TotalSize = null;
				CurrentSize = null;
				TransferRate=null;
				StartTime=null;
			}
			// The upload's request and module objects are read only while its request runs;
			// its progress and status stay for the progress page. Clearing RequestKey keeps later
			// requests on this module from taking the application lock to release them again.
			if(RequestKey != null)
			{
				KRequest = null;
				UploadModuleObject = null;
				RequestKey = null;
			}
		}

		
		private void context_Error(object sender, EventArgs e)
		{	
			UploadUtil.WriteToLogFile("context_Error",strLogFilePath);
			HttpApplication app = (HttpApplication) sender;	
			// Obtain the Context in the Pages List
			string[] pages = (string[])app.Application[pagesKey];

			if(this.IsUploadPages())
			{
				TotalSize = null;
				CurrentSize = null;
				TransferRate=null;
				StartTime=null;
			}
		
		}


		public void ProcessRequest(HttpContext context)
		{
			
		}

		public bool IsReusable
		{
			get 
			{
				return false; 
			}
		}
		
		private HttpWorkerRequest GetWorkerRequest(HttpContext context)
		{
			UploadUtil.WriteToLogFile("GetWorkerRequest",strLogFilePath);
			IServiceProvider provider = HttpContext.Current;
			return (HttpWorkerRequest)provider.GetService(typeof(HttpWorkerRequest));
		}
		
		/// <summary>
		/// Accepts the current <see cref="HttpWorkerRequest"/> and
		/// a byte array containing a modified form collection.
		/// This method hacks the request to push the modified collection
		/// back through IIS. This method makes use of the ISAPIWorkerRequest
		/// class defined in assembley system.web.dll which is used by the
		/// .NET ASP worker process.
		/// <param name="request">Current <see cref="HttpWorkerRequest"/>.</param>
		/// <param name="textParts">Modified form collection.</param>
		/// </summary>
		private void PushRequestToIIS(HttpWorkerRequest request, byte[] textParts)
		{
			UploadUtil.WriteToLogFile("PushRequestToIIS",strLogFilePath);
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			Type type = request.GetType();
			while(type != null && type.FullName != "System.Web.Hosting.ISAPIWorkerRequest")
			{
				type = type.BaseType;
			}

			if(type != null)
			{
				type.GetField("_contentAvailLength", flags).SetValue(request, textParts.Length);
				type.GetField("_contentTotalLength", flags).SetValue(request, textParts.Length);
				type.GetField("_preloadedContent", flags).SetValue(request, textParts);
				type.GetField("_preloadedContentRead", flags).SetValue(request, true);
			}
			else
			{
				// Mono has no ISAPIWorkerRequest: its HttpRequest reads the form from input_stream,
				// and its form parser calls GetBuffer.
				typeof(HttpRequest).GetField("input_stream", flags).SetValue(HttpContext.Current.Request, new System.IO.MemoryStream(textParts, 0, textParts.Length, false, true));
			}
		}
	}
}
