/*
 * Tests two pieces of the remoting layer. The first is a proxy type built at run time for an
 * interface. The second is a pair of TCP connections that exchange byte requests for byte
 * responses. Each proxy test builds a fresh type whose constructor takes a Handler, and every
 * interface call on the proxy is answered by that handler according to the method's name. Each TCP
 * test instance owns a loopback listener on a port the system picks. It connects a client, accepts
 * the server side of that connection, and sets the server's response function. Dispose closes
 * whichever connections were made, then stops the listener.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlveFen.FFrx.Proxy;
using AlveFen.FFrx.Remoting;
using Xunit;

namespace AlveFen.Common.Tests
{
    public interface ITstNamed { string Name { get; } }
    public interface ITstTitled : ITstNamed { }
    /// <summary>
    /// Name reaches this interface through two levels of inheritance, so the proxy must implement a
    /// member that is inherited indirectly.
    /// </summary>
    public interface ITstLabelled : ITstTitled { string Label(); }
    /// <summary>
    /// The unsigned underlying type checks that the proxy converts the handler's boxed enum back to
    /// the method's return type.
    /// </summary>
    public enum TstFlags : uint { None, One }
    public interface ITstFlagged { TstFlags Flags(); }

    public class ProxyTypeBuilderTests
    {
        private class Handler : IInvocationHandler
        {
            /// <summary>
            /// The handler answers by method name: the property getter gets "name", Label gets
            /// "label", and any other method, such as Flags, gets TstFlags.One.
            /// </summary>
            public object Invoke(object proxy, MethodInfo method, params object[] arguments)
            {
                switch (method.Name)
                {
                    case "get_Name": return "name";
                    case "Label": return "label";
                    default: return TstFlags.One;
                }
            }
        }

        private static T CreateProxy<T>()
        {
            // A new builder is made on each call, and the generated type is named after the
            // interface, for example "ITstLabelledProxy".
            var type = new ProxyTypeBuilder("TstProxies").BuildProxyType(typeof(T).Name + "Proxy", typeof(T));
            return (T)Activator.CreateInstance(type, new Handler());
        }

        [Fact]
        public void ProxyImplementsInterfaceTwoLevelsDeep()
        {
            var proxy = CreateProxy<ITstLabelled>();
            // The inherited getter must appear exactly once among the proxy's public methods, not
            // once for each interface level.
            Assert.Single(proxy.GetType().GetMethods(), m => m.Name == "get_Name");
            Assert.Equal("name", proxy.Name);
            Assert.Equal("label", proxy.Label());
        }

        [Fact]
        public void ProxyReturnsEnumOfUnsignedType()
        {
            Assert.Equal(TstFlags.One, CreateProxy<ITstFlagged>().Flags());
        }
    }

    public class TcpConnectionTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and Port reads that port back from the
        /// started listener.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClientConnection client;
        private TcpServerConnection server;

        public TcpConnectionTests()
        {
            listener.Start();
        }

        public void Dispose()
        {
            // Null-conditional calls are needed because the unknown-package test creates only a
            // server connection and no client.
            client?.Close();
            server?.Close();
            listener.Stop();
        }

        private int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        // the connections post the requests they receive to a plain context (the thread pool)
        private T OnPlainContext<T>(Func<T> create)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try { return create(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        private void Connect(Func<byte[], byte[]> onRequest)
        {
            // The client connects first, so the AcceptSocket call below finds a pending connection
            // instead of blocking.
            client = OnPlainContext(() => new TcpClientConnection { RemoteIP = "127.0.0.1", RemotePort = Port });
            client.Connect();
            server = OnPlainContext(() => new TcpServerConnection(null, listener.AcceptSocket()));
            server.OnResponse = onRequest;
        }

        private static string Text(byte[] content) => Encoding.UTF8.GetString(content);

        [Fact]
        public void RequestWithEmptyContentIsAnswered()
        {
            Connect(request => Encoding.UTF8.GetBytes("got " + request.Length));
            // Even an empty request must produce a response ("got 0"), and it must leave the
            // server connection open.
            Assert.Equal("got 0", Text(client.Request(new byte[0])));
            Assert.True(server.Connected);
        }

        [Fact]
        public void PackageOfUnknownTypeClosesOnlyItsConnection()
        {
            using (var peer = new TcpClient())
            {
                peer.Connect(IPAddress.Loopback, Port);
                server = OnPlainContext(() => new TcpServerConnection(null, listener.AcceptSocket()));

                // The package is a preamble followed by one extra byte, and only the bytes set
                // here are non-zero.
                var package = new byte[TcpPackage.PreambleSize + 1];
                package[0] = 0x07;
                package[9] = 1;
                peer.GetStream().Write(package, 0, package.Length);
                peer.GetStream().ReadTimeout = 5000;
                // The server must close this connection, which the peer sees as Read returning 0.
                // The read timeout makes a missing close fail the test instead of hanging it.
                Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
            }
        }

        [Fact]
        public void ConcurrentRequestsGetTheirOwnResponses()
        {
            Connect(request => request);
            // Three tasks each send 200 distinct texts, such as "2.57", over one shared client at
            // the same time. Because the server echoes, each task must get back exactly its own
            // text.
            var tasks = Enumerable.Range(0, 3).Select(n => Task.Run(() =>
            {
                for (var i = 0; i < 200; i++)
                    Assert.Equal(n + "." + i, Text(client.Request(Encoding.UTF8.GetBytes(n + "." + i))));
            })).ToArray();
            Task.WaitAll(tasks);
        }

        [Fact]
        public void ReplyAfterTheTimeoutIsPassedOver()
        {
            Connect(request =>
            {
                if (Text(request) == "slow")
                    Thread.Sleep(10500);
                return request;
            });
            // The handler sleeps 10.5 s on "slow", and the client returns empty content, so its
            // request timeout is shorter than that.
            Assert.Empty(client.Request(Encoding.UTF8.GetBytes("slow")));
            Thread.Sleep(1000);
            // The late echo of "slow" must not be handed out as the answer to "next".
            Assert.Equal("next", Text(client.Request(Encoding.UTF8.GetBytes("next"))));
        }
    }
}
