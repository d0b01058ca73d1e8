/*
 * A serializable reply carrying a result, out-argument values, and an exception's type name and
 * message as strings.
 */
using System;

namespace AlveFen.FFrx.Remoting
{
    [Serializable]
	public class RemoteInvokeResponseMessage
	{
		public object Result { get; set; }
		public object[] OutArguments { get; set; }
		public string ExceptionType { get; set; }
		public string ExceptionMsg { get; set; }
	}
}
