/*
 * A serializable request naming a method, its argument array and an Id.
 */
using System;

namespace AlveFen.FFrx.Remoting
{
    [Serializable]
	public class RemoteInvokeRequestMessage
	{
		public int Id { get; set; }
		public string MethodName { get; set; }
		public object[] Arguments { get; set; }
	}
}
