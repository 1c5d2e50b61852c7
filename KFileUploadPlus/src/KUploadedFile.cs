using System;
using System.IO;
using System.Web;

namespace KFileUploadPlus
{
	/// <summary>
	/// A file posted in an upload, held in its temp file until the page saves it.
	/// </summary>
	public sealed class KUploadedFile
	{
		private string fileName;
		private string tempPath;

		internal KUploadedFile(string fileName, string tempPath)
		{
			this.fileName = fileName;
			this.tempPath = tempPath;
		}

		/// <summary>
		/// The client's file name as posted.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		internal string TempPath
		{
			get { return tempPath; }
		}

		/// <summary>
		/// Copies the uploaded file to path; a virtual path is mapped against the current request.
		/// </summary>
		public void SaveAs(string path, bool overwrite)
		{
			if(UploadUtil.IsVirtualPath(path))
				path = UploadUtil.ToAbsolutePath(path, HttpContext.Current.Request);
			File.Copy(tempPath, path, overwrite);
		}
	}
}
