/*
 * Reports the progress of one upload, identified by its guid, by re-reading on every call the
 * values the upload module keeps in application state under keys built from that guid. StartTime
 * also refreshes the license flag; the constructor, TransferRate and TimeLeft all call it. The
 * transfer rate is the average bytes per second since the stored start time, and TotalTimeRequired
 * and TimeLeft are built on that rate.
 */
using System;
namespace KFileUploadPlus
{
	public sealed class ProgressBar
	{
		private string guid;
		private double nTransferRate;
		private int nTotalTimeRequiredInSec;
		/// <summary>
		/// Set by each StartTime call. While false, TotalBytes and UploadedBytes report 0, so
		/// Progress and the time estimates drop back as well.
		/// </summary>
		private bool IsLicenseValid=true;
		/// <summary>
		/// Cached once a nonzero total is read. Zero means the total is not yet known, so the read
		/// is retried on every call.
		/// </summary>
		private int nTotalBytes=0;
		public ProgressBar(string guid)
		{
			this.guid =guid;			
			nTransferRate = 0;
			nTotalTimeRequiredInSec=0;
			StartTime();
		}
		

		/// <summary> 
		/// To Get Total File  Size. 
		/// </summary>
		public int TotalBytes()
		{		
			if(IsLicenseValid==false)
				return 0;
			if(nTotalBytes==0 && UploadModule.GetTotalSize(guid)!=null)
			{
				nTotalBytes = (int)UploadModule.GetTotalSize(guid);
			}
			return nTotalBytes;

		}
		/// <summary> 
		/// To Get Uploaded Byte. 
		/// </summary>
		public long UploadedBytes()
		{
			if(IsLicenseValid==false)
				return 0;
			long nUploadedBytes=0;
			if(UploadModule.GetCurrentSize(guid)!=null)
			{
				nUploadedBytes = (long)UploadModule.GetCurrentSize(guid);
			}			
			return nUploadedBytes;

		}
		/// <summary> 
		/// To Get Current File Byte. 
		/// </summary>
		public long CurrentFileBytes()
		{
			return 0;	
		}
		/// <summary>
		/// To Get Transfer Rate.
		/// </summary>
		public double TransferRate()
		{				
			DateTime startTime;
			// An empty or non-date start value fails to parse, and the last computed rate is
			// returned (0 at first).
			if(!DateTime.TryParse(StartTime(), out startTime))
				return nTransferRate;
			TimeSpan span = DateTime.Now - startTime; 
			if(span.TotalSeconds != 0)
			{
				// For example, 1,048,576 bytes after 8 seconds gives 131,072 bytes per second.
				nTransferRate = UploadedBytes() / span.TotalSeconds; 
			}
			return nTransferRate;
		}
		
		/// <summary>
		/// To Test whether File Upload Completed or not.
		/// </summary>		
		public bool IsUploadComplete( )
		{
			bool bComplete = (bool)UploadModule.IsUploadCompleted(guid);
			if(bComplete == true)
			{
				// True is returned only if the flag is still set after a 2-second pause and a
				// second read.
				System.Threading.Thread.Sleep(2000);
				bComplete = (bool)UploadModule.IsUploadCompleted(guid);			
			}
			return bComplete ;
			
		}
		public string StartTime()
		{
			string StartTime ="";
			if(UploadModule.GetStartTime(guid) != null)
			{
				StartTime = (string)UploadModule.GetStartTime(guid);				
			}
				
			// When the module's license check fails, it stores warning text in the start-time
			// slot. Finding that marker substring here switches byte reporting off.
			if (StartTime.IndexOf("ValmeRio") >=0 )
				IsLicenseValid=false;
			else
				IsLicenseValid=true;
			return StartTime;
		}
		/// <summary>
		/// To Get Total Time Required For This File in Sec.
		/// </summary>
		public int TotalTimeRequired()
		{
			
			// TransferRate() refreshes nTransferRate, which the division then uses: 4,194,304
			// bytes at 131,072 bytes per second gives 32. A zero rate keeps the previous estimate.
			if(TransferRate() != 0)
			{				
				nTotalTimeRequiredInSec = (int)(TotalBytes() / nTransferRate);
			}
			return nTotalTimeRequiredInSec;			
		}
		/// <summary>
		/// To Get Progress Completed in per.
		/// </summary>
		public int Progress()
		{
			int nPercentComplete = 0;
			if(TotalBytes() != 0)
			{
				// Floating-point division keeps partial progress: 300 of 1,200 bytes gives 25
				// rather than 0.
				nPercentComplete = (int)(((double)UploadedBytes() / TotalBytes()) * 100);
			}			
			return nPercentComplete;
		}
		/// <summary>
		/// To Get Current File Name.
		/// </summary>	
		public string CurrentFileName()
		{
			return (string)UploadModule.GetCurrentFileName(guid);
		}

		public int TimeLeft()
		{
			DateTime CompleteTime;
			if(!DateTime.TryParse(this.StartTime(), out CompleteTime))
				return TotalTimeRequired();
			CompleteTime=CompleteTime.AddSeconds(this.TotalTimeRequired());

			// The expected finish is the start time plus the total required time. Once that moment
			// has passed, the total required time is returned instead of a negative value.
			TimeSpan TimeLeftTmp=CompleteTime- DateTime.Now;
			if(TimeLeftTmp.TotalSeconds<0)
				return TotalTimeRequired();
			return (int)TimeLeftTmp.TotalSeconds;
		}
		/// <summary>
		/// To Get Current Stage Information.
		/// </summary>
		public string GetInfo( )
		{			
			object status = UploadModule.GetStatus(guid);
			if(status == null)
				return "";
			// The status enum's integer value indexes UploadUtil.Status, so the enum and the array
			// must keep the same order.
			return UploadUtil.Status[(int)status];
		}
		public bool CancelUpload()
		{
			// Cancellation is requested only while a status exists and is not already canceling,
			// canceled or completed. The method returns true in every case.
			if ((UploadModule.GetStatus(guid) != null)
				&&
				((UploadStatus)UploadModule.GetStatus(guid) != UploadStatus.Canceling)
				&&
				((UploadStatus)UploadModule.GetStatus(guid) != UploadStatus.Canceled)
				&&
				((UploadStatus)UploadModule.GetStatus(guid) != UploadStatus.Completed))
			{
				UploadModule um=(UploadModule)UploadModule.GetUploadModule(guid) ;
				if(um != null)
					um.Status = UploadStatus.Canceling;
			}
			
			return true;
		}
		
		
		
	}
}
