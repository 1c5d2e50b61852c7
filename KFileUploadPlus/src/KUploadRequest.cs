using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace KFileUploadPlus
{
	/// <summary>
	/// Reads a multipart/form-data body chunk by chunk as it arrives: each posted file goes to a
	/// temp file, the other form fields are kept to be handed back to the page.
	/// </summary>
	public sealed class KUploadRequest
	{
		private const int BufferSize = 8192;
		private static readonly byte[] CRLF = Encoding.ASCII.GetBytes("\r\n");
		private static readonly byte[] HeaderEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

		private string tempFilePath;
		private UploadModule module;
		private Encoding encoding;
		private Dictionary<string, KUploadedFile> files = new Dictionary<string, KUploadedFile>();
		private MemoryStream pushData = new MemoryStream();
		private byte[] pending = new byte[0];
		// CRLF, "--" and the boundary; null until the body's first line is read.
		private byte[] delimiter;
		private bool inHeaders;
		private bool finished;
		private Stream target;

		public KUploadRequest(KRequestStream stream, string tempFilePath, UploadModule module, Encoding encoding)
		{
			this.tempFilePath = tempFilePath;
			this.module = module;
			this.encoding = encoding;
			byte[] chunk = new byte[BufferSize];
			long bytesRead = 0;
			int count;
			while((UploadStatus)module.Status != UploadStatus.Canceling && (count = stream.Read(chunk)) > 0)
			{
				Append(chunk, count);
				Process();
				bytesRead += count;
				module.CurrentSize = bytesRead;
			}
			if(target is FileStream)
				target.Close();
			if((UploadStatus)module.Status == UploadStatus.Canceling)
				module.Status = UploadStatus.Canceled;
		}

		/// <summary>
		/// The uploaded files by the name of their form field.
		/// </summary>
		public Dictionary<string, KUploadedFile> FileCollection
		{
			get { return files; }
		}

		/// <summary>
		/// The form fields that were not files, as a multipart body with the request's boundary.
		/// </summary>
		public byte[] GetPushData()
		{
			pushData.Write(delimiter, CRLF.Length, delimiter.Length - CRLF.Length);
			pushData.Write(Encoding.ASCII.GetBytes("--\r\n"), 0, 4);
			return pushData.ToArray();
		}

		private void Process()
		{
			while(!finished)
			{
				if(delimiter == null)
				{
					int end = IndexOf(CRLF);
					if(end < 0)
						return;
					delimiter = new byte[end + CRLF.Length];
					Buffer.BlockCopy(CRLF, 0, delimiter, 0, CRLF.Length);
					Buffer.BlockCopy(pending, 0, delimiter, CRLF.Length, end);
					Consume(end + CRLF.Length);
					inHeaders = true;
				}
				else if(inHeaders)
				{
					int end = IndexOf(HeaderEnd);
					if(end < 0)
						return;
					BeginPart(end + HeaderEnd.Length);
					Consume(end + HeaderEnd.Length);
					inHeaders = false;
				}
				else
				{
					// Bytes that may begin a delimiter stay pending until the next chunk tells.
					int end = IndexOf(delimiter);
					int length = end >= 0 ? end : Math.Max(0, pending.Length - delimiter.Length + 1);
					target.Write(pending, 0, length);
					Consume(length);
					if(end < 0 || pending.Length < delimiter.Length + 2)
						return;
					if(target == pushData)
						pushData.Write(CRLF, 0, CRLF.Length);
					else
						target.Close();
					finished = pending[delimiter.Length] == (byte)'-';
					Consume(delimiter.Length + 2);
					inHeaders = true;
				}
			}
		}

		private void BeginPart(int headerLength)
		{
			string headers = encoding.GetString(pending, 0, headerLength);
			string fileName = GetHeaderValue(headers, "filename");
			if(fileName == null || fileName == "")
			{
				target = pushData;
				pushData.Write(delimiter, CRLF.Length, delimiter.Length - CRLF.Length);
				pushData.Write(CRLF, 0, CRLF.Length);
				pushData.Write(pending, 0, headerLength);
			}
			else
			{
				KUploadedFile file = new KUploadedFile(fileName, files.Count == 0 ? tempFilePath : tempFilePath + files.Count);
				files[GetHeaderValue(headers, "name")] = file;
				target = new FileStream(file.TempPath, FileMode.Create);
				module.CurrentFileName = fileName;
			}
		}

		private static string GetHeaderValue(string headers, string key)
		{
			// The value is a quoted string, as browsers send it, or a token.
			Match match = Regex.Match(headers, "\\b" + key + "=(?:\"([^\"]*)\"|([^;\\r\\n]*))");
			if(!match.Success)
				return null;
			return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
		}

		private void Append(byte[] data, int count)
		{
			byte[] joined = new byte[pending.Length + count];
			Buffer.BlockCopy(pending, 0, joined, 0, pending.Length);
			Buffer.BlockCopy(data, 0, joined, pending.Length, count);
			pending = joined;
		}

		private void Consume(int count)
		{
			byte[] rest = new byte[pending.Length - count];
			Buffer.BlockCopy(pending, count, rest, 0, rest.Length);
			pending = rest;
		}

		private int IndexOf(byte[] pattern)
		{
			for(int i = 0; i <= pending.Length - pattern.Length; i++)
			{
				int j = 0;
				while(j < pattern.Length && pending[i + j] == pattern[j])
					j++;
				if(j == pattern.Length)
					return i;
			}
			return -1;
		}
	}
}
