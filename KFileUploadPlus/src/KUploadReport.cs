using System;
using System.Collections;

namespace KFileUploadPlus
{
	/// <summary>
	/// What UploadUtil.HTMLUploadReport shows of one uploaded file.
	/// </summary>
	public sealed class KUploadReport
	{
		public string SourceLocation;
		public string DestinationLocation;
		public string OriginalFileName;
		public string NewFileName;
		public string FileSize;
		public string DownloadLink;
		public string Error;
	}

	public sealed class KUploadReportCollection : CollectionBase
	{
	}
}
