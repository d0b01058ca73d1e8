/*
 * Serializable id-and-flag pair that the message binder admits.
 */
using System;

namespace AlveFen.FFrx.Remoting
{
    [Serializable]
	public class RemotePointer
	{
		public int Id { get; set; }
		public bool IsRemote { get; set; }
	}
}
