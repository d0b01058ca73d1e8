/*
 * Wraps an HTTP exchange as a WebResponse that either replays a scripted response or records a
 * real one. Without an origin request, the status, exception and body come from the request's
 * Action, and properties come from a per-instance cache. With an origin request, the real response
 * is fetched in the constructor. Its body is copied into memory on the first GetResponseStream
 * call and then passed to the Action. For error responses, the error response becomes the origin
 * and the exception is rebuilt to point at this object.
 */
using AlveFen.Common.Tools;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;

#pragma warning disable CS1591

namespace AlveFen.Common.Testing.HttpMock {
    internal class HttpRequestMockResponse : WebResponse {

        private Stream responseStream;
        private readonly Dictionary<string, object> mockProperties = new Dictionary<string, object>();

        public HttpRequestMockResponse(HttpRequestMockRequest request) {
            Request = request;
            StatusCode = request.Action.ResponseStatusCode;
            // A WebException is created only when a message is scripted. Its Response is this
            // object, so callers that catch it read the scripted body.
            if (!string.IsNullOrEmpty(request.Action.WebExceptionMessage)) {
                WebException = new WebException(request.Action.WebExceptionMessage, null, request.Action.WebExceptionStatus, this);
            }
        }

        public HttpRequestMockResponse(HttpRequestMockRequest request, WebRequest originRequest) {
            Request = request;
            try {
                Origin = originRequest.GetResponse();
                StatusCode = Origin.GetStatusCode(HttpStatusCode.OK);
            } catch (WebException ex) {
                WebException = ex;
                StatusCode = ex.Response.GetStatusCode(HttpStatusCode.OK);
                Origin = ex.Response;
                // This must run before WebException is replaced below. The lazy read takes
                // WebException.Response, which here is still the real error response; after the
                // replacement it would be this object, and the read would call back into itself.
                GetResponseStream(); // read webexception response body
                WebException = new WebException(ex.Message, ex.InnerException, ex.Status, this);
            }
        }

        public HttpRequestMockRequest Request { get; private set; }
        public WebResponse Origin { get; private set; }

        /// <summary>
        /// Without an origin, the value comes from the mock cache, and an unset entry reads as
        /// false.
        /// </summary>
        public override bool IsFromCache => Origin == null ? GetMockProperty<bool>(nameof(IsFromCache)) : Origin.IsFromCache;
        public override bool IsMutuallyAuthenticated => Origin == null ? GetMockProperty<bool>(nameof(IsMutuallyAuthenticated)) : Origin.IsMutuallyAuthenticated;
        public override long ContentLength {
            get { return Origin == null ? GetMockProperty(nameof(ContentLength), () => this.Request.Action.ResponseContentLength) : Origin.ContentLength; }
            set { Origin.ContentLength = value; }
        }
        public override string ContentType {
            get { return Origin == null ? GetMockProperty(nameof(ContentType), () => this.Request.Action.ResponseContentType) : Origin.ContentType; }
            set { Origin.ContentType = value; }
        }

        public override Uri ResponseUri => Origin == null ? this.Request.RequestUri : Origin.ResponseUri;

        public override WebHeaderCollection Headers => Origin?.Headers;

        public HttpStatusCode StatusCode { get; }
        public WebException WebException { get; private set; }

        public string ContentEncoding { get; private set; }

        public override Stream GetResponseStream() {
            // The body is read only once and cached, so later calls return the same stream object.
            if (responseStream == null) {
                if (Origin != null) {
                    WebResponse webResponse = WebException?.Response ?? Origin;
                    responseStream = new LargeMemoryStream();
                    webResponse.GetResponseStream().CopyTo(responseStream);
                    ContentEncoding = webResponse.GetContentEncoding();
                    if (string.IsNullOrEmpty(ContentEncoding))
                        ContentEncoding = Encoding.GetEncoding(Request.Action.ResponseEncoding).WebName;
                    Request.Action.ApplyResponse(Request, this, responseStream);
                } else {
                    responseStream = Request.Action.PlayResponse(this);
                }
            }
            return responseStream;
        }

        private T GetMockProperty<T>(string name, Func<T> initValue = null) {
            // The first read stores initValue's result, or the type default, and later reads reuse
            // it. For example, ContentLength takes ResponseContentLength once, so later changes to
            // the Action don't show.
            if (!mockProperties.ContainsKey(name)) {
                SetMockProperty<T>(name, initValue != null ? initValue() : default(T));
            }
            return (T)mockProperties[name];
        }

        private T SetMockProperty<T>(string name, T value) {
            mockProperties[name] = value;
            return (T)mockProperties[name];
        }

    }
}
