using System.Net;

namespace AlveFen.Common.App
{
	public static class HttpWebRequestExtensions
	{
		#region GetResponse(int timeout)
		public static HttpWebResponse GetResponse(this HttpWebRequest request, int timeout)
		{
			// Timeout is in milliseconds and must be set before GetResponse reads it.
			request.Timeout = timeout;

				// An HttpWebRequest yields an HttpWebResponse, so this cast holds.
				return (HttpWebResponse)request.GetResponse();
		}
		#endregion
	}
}
