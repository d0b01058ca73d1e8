/*
 * An exception that carries only a message, with no inner exception.
 */
using System;

namespace AlveFen.FFrx.Remoting
{
    public class RemoteException : Exception
	{
		public RemoteException(string message)
			: base(message)
		{
		}
	}
}
