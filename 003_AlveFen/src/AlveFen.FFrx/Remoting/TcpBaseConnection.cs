/*
 * Frames byte requests and responses as TcpPackages over a transport that subclasses supply
 * through Send, Receive, Connected and Close. StartReceive starts a background thread that reads
 * whole packages. Requests are posted to the SynchronizationContext captured at construction,
 * where the OnResponse handler's reply is sent back under the request's id. Responses land in one
 * shared slot that Request polls. Subclasses must call StartReceive, or every Request runs into
 * its 10-second limit and returns an empty array.
 */
using System;
using System.Text;
using System.Threading;

namespace AlveFen.FFrx.Remoting
{
    public abstract class TcpBaseConnection : IRemoteConnection
	{
		private readonly SynchronizationContext sync;
		private readonly object requestLock = new object();
		private readonly object responseLock = new object();
		/// <summary>
		/// Single response slot: the receive thread fills it under responseLock, and Request
		/// empties it.
		/// </summary>
		private TcpPackage response;
		private Func<byte[], byte[]> onResponse;

		public abstract bool Connected { get; }
		public abstract void Close();

		protected TcpBaseConnection()
		{
			// Incoming requests are posted here, so the connection should be built on a thread
			// that has a context. Without one, the first request makes Post fail, and the receive
			// thread's catch closes the connection.
			this.sync = SynchronizationContext.Current;
		}

		public Func<byte[], byte[]> OnResponse
		{
			set
			{
				if(onResponse != null)
				{
					throw new InvalidOperationException("Multiple Response-Listener!");
				}
				onResponse = value;
			}
		}

		public byte[] Request(byte[] buffer)
		{
			// one request at a time: the connection holds one response
			lock(this.requestLock)
			{
				var request = new TcpPackage(TcpPackage.TypeRQ, buffer);
				this.Send(request.Encode());

				var startMilliseconds = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				// secure wait for response
				// for the case that response arrives immediately while processing method
				// a late response to an earlier request that timed out is passed over
				while(response == null || response.Id != request.Id)
				{
					// After 10000 ms the caller gets an empty array instead of an exception.
					if((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - startMilliseconds > 10000)
						return new byte[0];
				}

				byte[] responseContent;
				lock(this.responseLock)
				{
					// Checked again under the lock because the receive thread may have replaced
					// the slot between the loop exit and this point.
					if(response.Id != request.Id)
					{
						throw new InvalidOperationException("Invalid Response-Id!");
					}

					responseContent = response.Content;
					// Emptied so the next request cannot take this response as its own.
					response = null;
				}
				return responseContent;
			}
		}

		protected abstract int Receive(byte[] buffer);

		// TCP may deliver a package in parts: read until the buffer is full or the peer closes
		private int ReceiveAll(byte[] buffer)
		{
			var total = 0;
			while(total < buffer.Length)
			{
				// Each pass asks only for what is missing: a 13-byte preamble arriving as 5 then 8
				// bytes is copied to offsets 0 and 5.
				var part = new byte[buffer.Length - total];
				var result = this.Receive(part);
				// Returns a short count when the peer closes partway through.
				if(result == 0)
					break;
				Buffer.BlockCopy(part, 0, buffer, total, result);
				total += result;
			}
			return total;
		}
		protected abstract void Send(byte[] buffer);

		protected void StartReceive()
		{
			// a faulty package ends its connection, not the program
			var thread = new Thread(() =>
			{
				try { DoReceive(); }
				catch(Exception) { this.Close(); }
			});
			thread.IsBackground = true;
			thread.Start();
		}

		private void DoReceive()
		{
			int result;
			do
			{
				var preamble = new byte[TcpPackage.PreambleSize];
				result = this.ReceiveAll(preamble);
				// Zero bytes before a preamble means the peer closed between packages, which ends
				// the loop quietly.
				if(result == 0)
				{
					this.Close();
					break;
				}
				if(result != TcpPackage.PreambleSize)
				{
					throw new InvalidOperationException("Invalid Preamble-Size!");
				}

				var package = new TcpPackage(preamble);

				result = this.ReceiveAll(package.Content);
				// A package with empty content legitimately reads zero bytes, so zero means closed
				// only when content was expected.
				if(result == 0 && package.Content.Length != 0)
				{
					this.Close();
					break;
				}
				// A partial package throws, and the thread's catch closes the connection.
				if(result != package.Content.Length)
				{
					throw new InvalidOperationException("Invalid Package-Size!");
				}

				switch(package.Type)
				{
					case TcpPackage.TypeRQ:
						// The handler runs on the captured context, not on this thread, so reading
						// continues while it works.
						this.sync.Post(DoResponse, package);
						break;

					case TcpPackage.TypeRP:
						lock(this.responseLock)
						{
							// Overwrites any response still in the slot, such as one whose request
							// already timed out.
							response = package;
						}
						break;

					default: throw new InvalidOperationException("Invalid Package-Type!");
				}
			}
			while(this.Connected);
		}

		private void DoResponse(object request)
		{
			var requestPackage = (TcpPackage)request;
			TcpPackage responsePackage;
			if(this.onResponse != null)
			{
				responsePackage = new TcpPackage(TcpPackage.TypeRP, requestPackage.Id, this.onResponse(requestPackage.Content));
				this.Send(responsePackage.Encode());
			}
			else
			{
				// Even without a handler the peer gets a reply under its request id, so its
				// Request finishes instead of waiting for the timeout.
				responsePackage = new TcpPackage(TcpPackage.TypeRP, requestPackage.Id, Encoding.UTF8.GetBytes("unhandled"));
				this.Send(responsePackage.Encode());
			}
		}
	}
}
