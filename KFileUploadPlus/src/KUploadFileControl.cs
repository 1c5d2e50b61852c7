using System;
using System.Web;

namespace KFileUploadPlus
{
	/// <summary>
	/// Gives a page the upload that UploadModule read for this request's guid, and tells
	/// whether it can be used.
	/// </summary>
	public sealed class KUploadFileControl
	{
		private string guid;
		private KUploadRequest request;
		private string error;

		public KUploadFileControl()
		{
			guid = HttpContext.Current.Request.QueryString["guid"];
			request = (KUploadRequest)UploadModule.GetCurrentRequest(guid);
		}

		public KUploadRequest KRequest
		{
			get { return request; }
		}

		public string Error
		{
			get { return error; }
		}

		public bool HasError()
		{
			if(!UploadUtil.IsValidLicense(HttpContext.Current.Request))
				error = UploadUtil.GetLicenseWarning();
			else if(UploadStatus.Canceled.Equals(UploadModule.GetStatus(guid)))
				error = UploadUtil.Status[(int)UploadStatus.Canceled];
			else if(request == null || request.FileCollection.Count == 0)
				error = "No file was uploaded.";
			return error != null;
		}
	}
}
