using System;
using System.IO;
using System.Net;
using System.Text;
using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The client of the vendor's product service (online activation and evaluation, product reviews).
    /// Its base address is the configuration value "ProductServiceUrl"; a proxy may be set in the activation dialog.
    /// </summary>
    public sealed class ProductService : IMvcWebController
    {
        private static ProductService instance;

        private ProductService()
        {
        }

        public static string ProxyHost { get; set; }

        public static int ProxyPort { get; set; }

        public static string BaseAddress =>
            AppController.IsInstanceAssigned() ? AppController.GetInstance().Configuration.ReadStringValue("ProductServiceUrl", "") : "";

        public static ProductService GetInstance()
        {
            return instance ?? (instance = new ProductService());
        }

        /// <summary>The absolute address of a page of the product service.</summary>
        public static string EncaseUrl(string relativeUrl)
        {
            // When BaseAddress is not absolute, the relative address is returned unchanged. The
            // base should end in "/": a base path "svc/" with "activate" gives "svc/activate", but
            // "svc" with no slash gives just "activate".
            return Uri.TryCreate(BaseAddress, UriKind.Absolute, out var baseUri) ? new Uri(baseUri, relativeUrl).ToString() : relativeUrl;
        }

        /// <summary>Sends the form data to the page (POST, or else in the query) and answers the text of the response.</summary>
        public static string RequestOnlineContent(string relativeUrl, string data, bool post, int timeout)
        {
            var url = EncaseUrl(relativeUrl);
            // The data is appended as it is, so it must already be URL-encoded. "&" is used when
            // the address already has a query.
            if (!post && !string.IsNullOrEmpty(data))
                url += (url.Contains("?") ? "&" : "?") + data;
#pragma warning disable SYSLIB0014 // HttpWebRequest, with the timeout extension of this library
            var request = (HttpWebRequest)WebRequest.Create(url);
#pragma warning restore SYSLIB0014
            // The proxy is used only when a host is set.
            if (!string.IsNullOrEmpty(ProxyHost))
                request.Proxy = new WebProxy(ProxyHost, ProxyPort);
            if (post)
            {
                // A null body is sent as zero bytes. ContentLength must be set before the request
                // stream is opened.
                var content = Encoding.UTF8.GetBytes(data ?? "");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = content.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(content, 0, content.Length);
            }
            using (var response = request.GetResponse(timeout))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        void IMvcWebController.Navigate(Uri url)
        {
            AppController.GetInstance().UIMediator.OpenURL(url.ToString());
        }
    }
}
