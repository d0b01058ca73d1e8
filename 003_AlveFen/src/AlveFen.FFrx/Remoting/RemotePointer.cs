using System;

namespace AlveFen.FFrx.Remoting
{
    [Serializable]
	public class RemotePointer
	{
		public bool Id { get; set; }
		public bool IsRemote { get; set; }
	}
}
