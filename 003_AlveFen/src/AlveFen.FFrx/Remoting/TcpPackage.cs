/*
 * One frame on the wire: a 13-byte preamble (a type byte, an 8-byte id, a 4-byte content length)
 * followed by the content. BitConverter writes and reads these fields in the machine's byte order,
 * so both ends must share it. The preamble constructor only allocates content of the announced
 * length; the caller then reads the content into it.
 */
using System;

namespace AlveFen.FFrx.Remoting
{
    public class TcpPackage
	{
		public const int PreambleSize = 13;

		public const byte TypeRQ = 0x01;
		public const byte TypeRP = 0x02;

		private readonly byte type;
		private readonly long id;
		private readonly byte[] content;

		/// <summary>
		/// Process-wide counter, shared by all connections, for ids of newly created requests; the
		/// first id is 1.
		/// </summary>
		private static int ids;

		public TcpPackage(byte[] preamble)
		{
			if(preamble.Length != PreambleSize)
			{
				throw new ArgumentException("Invalid Size of Preamble!");
			}

			var offset = 0;

			this.type = preamble[offset];
			offset += 1;
			this.id = BitConverter.ToInt64(preamble, offset);
			offset += 8;

			// A negative length makes the array creation throw OverflowException; a huge one
			// allocates that much.
			this.content = new byte[BitConverter.ToInt32(preamble, offset)];
		}

		public TcpPackage(byte type, byte[] content)
			: this(type, ++ids, content)
		{
		}

		public TcpPackage(byte type, long id, byte[] content)
		{
			this.type = type;
			this.id = id;
			this.content = content;
		}

		public byte Type
		{
			get { return this.type; }
		}

		public long Id
		{
			get { return this.id; }
		}

		public byte[] Content
		{
			get { return this.content; }
		}

		public byte[] Encode()
		{
			// For 3 bytes of content: type at 0, id at 1–8, length at 9–12, content at 13–15, 16
			// bytes in all.
			var buffer = new byte[PreambleSize + this.Content.Length];

			var offset = 0;

			buffer[offset] = this.Type;
			offset += 1;

			Buffer.BlockCopy(BitConverter.GetBytes(this.Id), 0, buffer, offset, 8);
			offset += 8;

			Buffer.BlockCopy(BitConverter.GetBytes(this.Content.Length), 0, buffer, offset, 4);
			offset += 4;

			Buffer.BlockCopy(this.Content, 0, buffer, offset, this.Content.Length);

			return buffer;
		}
	}
}
