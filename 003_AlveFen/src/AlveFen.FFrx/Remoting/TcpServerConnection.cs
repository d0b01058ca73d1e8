/*
 * Server side of a TCP link, wrapping a Socket it is given together with its TcpServer. Receiving
 * starts in the constructor, and the socket is read and written directly.
 */
using System;
using System.Net.Sockets;

namespace AlveFen.FFrx.Remoting
{
	public class TcpServerConnection : TcpBaseConnection, IDisposable
	{
		private readonly TcpServer server;
		private readonly Socket client;

		public TcpServerConnection(TcpServer server, Socket client)
		{
			this.server = server;
			this.client = client;
			this.StartReceive();
		}

		void IDisposable.Dispose()
		{
			this.Close();
		}

		public override bool Connected
		{
			get { return this.client != null && this.client.Connected; }
		}

		public override void Close()
		{
			if(this.Connected)
			{
				// Disconnect(false) shuts the connection down and does not allow the socket to be
				// reused; Close then releases it.
				this.client.Disconnect(false);
				this.client.Close();
			}
		}

		protected override int Receive(byte[] buffer)
		{
			// Socket errors come back as 0 bytes, matching a closed peer.
			try { return this.client.Receive(buffer); }
			catch(Exception) { return 0; }
		}

		protected override void Send(byte[] buffer)
		{
			this.client.Send(buffer);
		}
	}
}
