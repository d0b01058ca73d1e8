// STAND-IN: a plain replacement for AlveFen's product service, the vendor's outside server that the
// programs reach through AlveFen.Common.App.ProductService. It is not the vendor's server and knows none
// of its keys: it refuses every online activation and evaluation, and accepts a product review.
// Start: dotnet run --project stubs/ProductServiceStub -- <port>   (listens on http://127.0.0.1:<port>/)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace AlveFen.Stubs
{
    public sealed class ProductServiceStub : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ProductServiceStub(int port)
        {
            BaseAddress = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            Task.Run(Serve);
        }

        public string BaseAddress { get; }

        /// <summary>The form data of the last product review received.</summary>
        public string LastReview { get; private set; }

        public static void Main(string[] args)
        {
            using (var stub = new ProductServiceStub(int.Parse(args[0])))
            {
                Console.WriteLine("Product service stand-in on " + stub.BaseAddress + " (Enter ends it)");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string data;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    data = reader.ReadToEnd();
                Answer(context.Response, Reply(context.Request.Url.AbsolutePath, data + "&" + context.Request.Url.Query.TrimStart('?')));
            }
        }

        private string Reply(string path, string data)
        {
            switch (path)
            {
                case "/service/activate-online/":
                    return "activation";
                case "/service/evaluate-online/":
                    return "evaluation";
                case "/service/product-review-online/":
                    if (!data.Contains("identification_key=") || !data.Contains("rating="))
                        return "unknown";
                    LastReview = data.Trim('&');
                    return "successfull";
                default:
                    return null;
            }
        }

        private static void Answer(HttpListenerResponse response, string text)
        {
            response.StatusCode = text == null ? 404 : 200;
            var content = Encoding.UTF8.GetBytes(text ?? "not found");
            response.ContentType = "text/plain; charset=utf-8";
            response.OutputStream.Write(content, 0, content.Length);
            response.Close();
        }
    }
}
