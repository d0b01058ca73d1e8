/*
 * Reads the status code and content encoding the same way from either a real HttpWebResponse or
 * the mock response type, so calling code can handle both.
 */
using System.Net;

namespace AlveFen.Common.Testing.HttpMock
{
    public static class HttpRequestMockExtensions
    {
        public static HttpStatusCode GetStatusCode(this WebResponse response, HttpStatusCode fallback = HttpStatusCode.OK)
        {
            switch (response)
            {
                case HttpWebResponse httpWebResponse:
                    return httpWebResponse.StatusCode;
                case HttpRequestMockResponse httpRequestMockResponse:
                    return httpRequestMockResponse.StatusCode;
            }

            // Other WebResponse types, and null, match no case and get the caller's fallback,
            // which is OK by default.
            return fallback;
        }

        public static string GetContentEncoding(this WebResponse response)
        {
            switch (response)
            {
                case HttpWebResponse httpWebResponse:
                    return httpWebResponse.ContentEncoding;
                case HttpRequestMockResponse httpRequestMockResponse:
                    return httpRequestMockResponse.ContentEncoding;
            }

            // Unrecognised or null responses give an empty encoding rather than null.
            return string.Empty;
        }
    }
}
