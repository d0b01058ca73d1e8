/*
 * Stands in for a WebRequest in tests, in one of two modes chosen by whether an origin request is
 * supplied. With an origin, each property forwards to the real request, the body the caller writes
 * is copied into the origin's own stream before the action gets it, and the response wraps the
 * origin. Without one, properties live in a private dictionary filled lazily from the action's
 * request values. The action then plays the request either when the body stream hands over its
 * content or, if no body stream was ever asked for, inside GetResponse. The response object is
 * built once and reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;

// ReSharper disable PossibleInvalidOperationException

namespace AlveFen.Common.Testing.HttpMock
{
    internal class HttpRequestMockRequest : WebRequest
    {
        private readonly string requestUrl;
        /// <summary>
        /// Used only in mock mode, keyed by property name; an entry is created on first read so
        /// later reads return the same stored value or object.
        /// </summary>
        private readonly Dictionary<string, object> mockProperties = new Dictionary<string, object>();
        /// <summary>
        /// Created on the first GetRequestStream call; once set, GetResponse leaves playing the
        /// request to the body path.
        /// </summary>
        private Stream requestStream;
        /// <summary>
        /// Built on the first GetResponse call and returned, or thrown from, on every later call.
        /// </summary>
        private WebResponse response;

        public HttpRequestMockRequest(HttpRequestMockAction action, string url)
        {
            this.Action = action;
            this.requestUrl = url;
        }

        /// <summary>
        /// The URL comes from the action rather than from origin; in this mode RequestUri reads the
        /// origin, so requestUrl matters only in mock mode.
        /// </summary>
        public HttpRequestMockRequest(HttpRequestMockAction action, WebRequest origin)
            : this(action, action.RequestUrl)
        {
            this.Origin = origin;
        }

        public HttpRequestMockAction Action { get; private set; }

        public WebRequest Origin { get; private set; }

        #region WebRequest properties

        public override string Method
        {
            get
            {
                // In mock mode the first read seeds the method from the action's request method.
                return Origin != null
                    ? Origin.Method
                    : GetMockProperty<string>("Method", () => Action.RequestMethod);
            }

            set
            {
                if (Origin != null)
                {
                    Origin.Method = value;
                }
                else
                {
                    // Mock mode stores the method upper-cased, so "post" is read back as "POST";
                    // the origin branch passes the value unchanged.
                    SetMockProperty<string>("Method", value.ToUpper());
                }
            }
        }

        public override int Timeout
        {
            get
            {
                // Unset in mock mode this reads default(int), 0, since no initializer is given.
                return Origin != null
                    ? Origin.Timeout
                    : GetMockProperty<int>("Timeout");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.Timeout = value;
                }
                else
                {
                    SetMockProperty<int>("Timeout", value);
                }
            }
        }

        public override bool PreAuthenticate
        {
            get
            {
                return Origin != null
                    ? Origin.PreAuthenticate
                    : GetMockProperty<bool>("PreAuthenticate");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.PreAuthenticate = value;
                }
                else
                {
                    SetMockProperty<bool>("PreAuthenticate", value);
                }
            }
        }

        public override IWebProxy Proxy
        {
            get
            {
                return Origin != null
                    ? Origin.Proxy
                    : GetMockProperty<IWebProxy>("Proxy");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.Proxy = value;
                }
                else
                {
                    SetMockProperty<IWebProxy>("Proxy", value);
                }
            }
        }

        public override bool UseDefaultCredentials
        {
            get
            {
                return Origin != null
                    ? Origin.UseDefaultCredentials
                    : GetMockProperty<bool>("UseDefaultCredentials");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.UseDefaultCredentials = value;
                }
                else
                {
                    SetMockProperty<bool>("UseDefaultCredentials", value);
                }
            }
        }

        public override ICredentials Credentials
        {
            get
            {
                return Origin != null
                    ? Origin.Credentials
                    : GetMockProperty<ICredentials>("Credentials");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.Credentials = value;
                }
                else
                {
                    SetMockProperty<ICredentials>("Credentials", value);
                }
            }
        }

        public override string ContentType
        {
            get
            {
                return Origin != null
                    ? Origin.ContentType
                    : GetMockProperty<string>("ContentType", () => Action.RequestContentType);
            }

            set
            {
                if (Origin != null)
                {
                    Origin.ContentType = value;
                }
                else
                {
                    SetMockProperty<string>("ContentType", value);
                }
            }
        }

        public override long ContentLength
        {
            get
            {
                return Origin != null
                    ? Origin.ContentLength
                    : GetMockProperty<long>("ContentLength", () => Action.RequestContentLength);
            }

            set
            {
                if (Origin != null)
                {
                    Origin.ContentLength = value;
                }
                else
                {
                    SetMockProperty<long>("ContentLength", value);
                }
            }
        }

        public override WebHeaderCollection Headers
        {
            get
            {
                // The new collection is stored on first read, so headers added through this getter
                // are still there on the next read.
                return Origin != null
                    ? Origin.Headers
                    : GetMockProperty<WebHeaderCollection>("Headers", () => new WebHeaderCollection());
            }

            set
            {
                if (Origin != null)
                {
                    Origin.Headers = value;
                }
                else
                {
                    SetMockProperty<WebHeaderCollection>("Headers", value);
                }
            }
        }

        public override string ConnectionGroupName
        {
            get
            {
                return Origin != null
                    ? Origin.ConnectionGroupName
                    : GetMockProperty<string>("ConnectionGroupName");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.ConnectionGroupName = value;
                }
                else
                {
                    SetMockProperty<string>("ConnectionGroupName", value);
                }
            }
        }

        public override RequestCachePolicy CachePolicy
        {
            get
            {
                return Origin != null
                    ? Origin.CachePolicy
                    : GetMockProperty<RequestCachePolicy>("CachePolicy");
            }

            set
            {
                if (Origin != null)
                {
                    Origin.CachePolicy = value;
                }
                else
                {
                    SetMockProperty<RequestCachePolicy>("CachePolicy", value);
                }
            }
        }

        public override Uri RequestUri
        {
            get
            {
                // On the first read GetMockProperty stores and returns null, so ?? builds a Uri
                // from requestUrl and stores it; later reads return that stored Uri. Uri's
                // constructor throws if requestUrl is null or not a valid URI.
                return Origin != null
                    ? Origin.RequestUri
                    : GetMockProperty<Uri>("RequestUri")
                      ?? SetMockProperty<Uri>("RequestUri", new Uri(requestUrl));
            }
        }

        #endregion

        #region WebRequest Methods

        public override Stream GetRequestStream()
        {
            if (requestStream == null)
            {
                // ApplyRequestStream is handed over as the callback that receives the written
                // body; every call returns this same stream instance.
                requestStream = new HttpMockStream(null, null, ApplyRequestStream);   
            }

            return requestStream;
        }

        public override WebResponse GetResponse()
        {
            // A mock-mode request with no body has no stream callback to trigger playback, so it
            // is played here with a null body.
            if (requestStream == null && Origin == null)
            {
                Action.PlayRequest(this, null);
            }

            if (response == null)
            {
                // Wraps the real request when there is an origin, otherwise builds a response from
                // this mock alone.
                response = Origin != null
                    ? new HttpRequestMockResponse(this, Origin)
                    : new HttpRequestMockResponse(this);
            }

            // Because the response is cached, a stored WebException is thrown again on every
            // GetResponse call, not just the first.
            if (response is HttpRequestMockResponse httpResponse && httpResponse.WebException != null)
            {
                throw httpResponse.WebException;
            }

            return response;
        }
        #endregion

        #region Mock properties
        /// <summary>
        /// A missing entry is seeded with initValue's result, or default(T) when there is none, so
        /// unset bool and numeric properties read as false or zero. The stored value must be
        /// castable to T.
        /// </summary>
        private T GetMockProperty<T>(string name, Func<T> initValue = null)
        {
            if (!mockProperties.ContainsKey(name))
            {
                SetMockProperty(name, initValue != null ? initValue() : default(T));
            }

            return (T)mockProperties[name];
        }

        /// <summary>
        /// Returns the value read back from the dictionary so callers such as RequestUri can store
        /// and use it in one expression.
        /// </summary>
        private T SetMockProperty<T>(string name, T value)
        {
            mockProperties[name] = value;
            return (T)mockProperties[name];
        }
        #endregion

        private void ApplyRequestStream(object target, Stream stream)
        {
            if (Origin != null)
            {
                var originStream = Origin.GetRequestStream();
                // Rewinds so the whole body is copied no matter where the writer left the
                // position.
                stream.Position = 0;
                stream.CopyTo(originStream);
                // Closing the origin's stream completes the real request's body before the action
                // sees the content.
                originStream.Close();

                Action.ApplyRequest(this, stream);
            }
            else
            {
                // Mock mode plays the request here, with the written body.
                Action.PlayRequest(this, stream);
            }
        }

    }
}
