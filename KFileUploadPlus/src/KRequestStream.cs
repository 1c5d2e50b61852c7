using System;
using System.Web;

namespace KFileUploadPlus
{
	/// <summary>
	/// Reads the entity body of a request straight from its worker request: the part the
	/// server preloaded first, then the rest as it arrives.
	/// </summary>
	public sealed class KRequestStream
	{
		private HttpWorkerRequest request;
		private byte[] preloaded;
		private int preloadedOffset;
		private int remaining;

		public KRequestStream(HttpWorkerRequest request)
		{
			this.request = request;
			// Mono hands the preloaded bytes out only once.
			preloaded = request.GetPreloadedEntityBody();
			remaining = int.Parse(request.GetKnownRequestHeader(HttpWorkerRequest.HeaderContentLength));
		}

		/// <summary>
		/// Reads the next chunk of the body into buffer; 0 once the content length is read.
		/// </summary>
		public int Read(byte[] buffer)
		{
			if(remaining <= 0)
				return 0;
			int count;
			if(preloaded != null && preloadedOffset < preloaded.Length)
			{
				count = Math.Min(buffer.Length, preloaded.Length - preloadedOffset);
				Buffer.BlockCopy(preloaded, preloadedOffset, buffer, 0, count);
				preloadedOffset += count;
			}
			else
			{
				count = request.ReadEntityBody(buffer, Math.Min(buffer.Length, remaining));
			}
			remaining -= count;
			return count;
		}
	}
}
