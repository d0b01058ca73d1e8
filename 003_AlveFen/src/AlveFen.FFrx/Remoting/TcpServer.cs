/*
 * Listens on IP and Port and wraps each accepted socket in a TcpServerConnection. A background
 * thread blocks in AcceptSocket and posts each socket to the SynchronizationContext captured at
 * construction. There DoAcceptConnection asks the OnAcceptConnection callback whether to keep it,
 * and kept connections are listed in Connections. Stop closes every listed connection and stops
 * the listener, which makes the blocked accept fail and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AlveFen.FFrx.Remoting
{
    public class TcpServer : IDisposable
	{
		private readonly SynchronizationContext sync;
		private readonly List<TcpServerConnection> connections = new List<TcpServerConnection>();
		private TcpListener server;
		private IPAddress ip;
		private bool running;
		private int port = DefaultPort;
		private Func<IRemoteConnection, bool> onAcceptConnection;

		/// <summary>
		/// Used unless Port is set before Start.
		/// </summary>
		public const int DefaultPort = 815;

		public TcpServer()
		{
			this.sync = SynchronizationContext.Current;
		}

		void IDisposable.Dispose()
		{
			Stop();
		}

		public IPAddress IP
		{
			get
			{
				// Takes the host's first IPv4 address and caches it; with none it stays null and
				// is looked up again on the next read.
				if(ip == null)
				{
					foreach(var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
					{
						if(ip.AddressFamily == AddressFamily.InterNetwork)
						{
							this.ip = ip;
							break;
						}
					}
				}
				return this.ip;
			}
		}

		public int Port
		{
			get { return this.port; }
			// A change takes effect only at the next Start.
			set { this.port = value; }
		}

		public Func<IRemoteConnection, bool> OnAcceptConnection
		{
			set
			{
				if(onAcceptConnection != null)
				{
					throw new InvalidOperationException("Multiple Connection-Listener!");
				}
				onAcceptConnection = value;
			}
		}

		public IEnumerable<TcpServerConnection> Connections
		{
			get
			{
				return this.connections;
			}
		}

		public void Start()
		{
			if(this.running)
			{
				throw new InvalidOperationException("Service already running!");
			}

			// After Stop, Start may be called again with a fresh listener.
			this.server = new TcpListener(IP, Port);
			this.server.Start();
			this.running = true;

			var thread = new Thread(AcceptConnections);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			this.running = false;

			foreach(var connection in this.connections)
				connection.Close();
			this.connections.Clear();

			if(this.server != null)
				this.server.Stop();
			this.server = null;
		}

		private void DoAcceptConnection(object socket)
		{
			// A socket posted just before Stop arrives when running is false and is closed without
			// being wrapped.
			if(running)
			{
				var connection = new TcpServerConnection(this, (Socket)socket);
				// With no callback every connection is kept; a callback returning false closes it
				// before it is listed.
				if(onAcceptConnection != null && !onAcceptConnection(connection))
				{
					connection.Close();
				}
				else this.connections.Add(connection);
			}
			else
			{
				((Socket)socket).Close();
			}
		}

		private void AcceptConnections()
		{
			while(this.running)
			{
				Socket socket;
				try { socket = this.server.AcceptSocket(); }
				catch { break; }
				if(socket != null)
				{
					this.sync.Post(DoAcceptConnection, socket);
				}
			}
		}
	}
}
