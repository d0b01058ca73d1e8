/*
 * Request sends bytes and returns bytes; OnResponse takes a handler that maps bytes to bytes.
 */
using System;

namespace AlveFen.FFrx.Remoting
{
    public interface IRemoteConnection
    {
        Func<byte[], byte[]> OnResponse { set; }

        byte[] Request(byte[] buffer);
    }
}
