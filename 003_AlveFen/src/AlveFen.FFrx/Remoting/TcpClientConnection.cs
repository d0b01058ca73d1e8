/*
 * Client side of a TCP link. The caller sets RemoteIP and RemotePort (default
 * TcpServer.DefaultPort), then calls Connect, which opens a TcpClient, keeps its network stream
 * and calls StartReceive. Reads go through Receive and writes through Send on that stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AlveFen.FFrx.Remoting
{
    public class TcpClientConnection : TcpBaseConnection, IDisposable
	{
		private int remotePort = TcpServer.DefaultPort;
		private TcpClient client;
		private Stream stream;
		private IPAddress remoteIp;

		void IDisposable.Dispose()
		{
			this.Close();
		}

		public int RemotePort
		{
			get { return this.remotePort; }
			set { this.remotePort = value; }
		}

		public string RemoteIP
		{
			get { return this.remoteIp != null ? this.remoteIp.ToString() : ""; }
			// IPAddress.Parse throws on malformed text, so a bad address fails here rather than in
			// Connect.
			set { this.remoteIp = IPAddress.Parse(value); }
		}

		public override bool Connected
		{
			get { return this.client != null && this.client.Connected; }
		}

		public void Connect()
		{
			if(this.Connected)
			{
				throw new InvalidOperationException("Client already connected!");
			}
			this.client = new TcpClient();
			this.client.Connect(this.RemoteIP, this.RemotePort);
			this.stream = this.client.GetStream();
			this.StartReceive();
		}

		public override void Close()
		{
			if(this.Connected)
				this.client.Close();
		}

		protected override int Receive(byte[] buffer)
		{
			// Any read error comes back as 0 bytes, the same result as the peer closing the
			// stream.
			try { return this.stream.Read(buffer, 0, buffer.Length); }
			catch { return 0; }
		}

		protected override void Send(byte[] buffer)
		{
			this.stream.Write(buffer, 0, buffer.Length);
		}
	}
}
