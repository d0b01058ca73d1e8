/*
 * Buffers writes in memory; Close replays them into the inner stream, closes it, then passes
 * target and buffer to the callback.
 */
using System.IO;

namespace AlveFen.Common.Testing.HttpMock
{
    internal class HttpMockStream : LargeMemoryStream
    {
        private readonly object target;
        private readonly Stream innerStream;
        private System.Action<object, Stream> applyAction;

        public HttpMockStream(object target, Stream innerStream, System.Action<object, Stream> applyAction)
        {
            this.target = target;
            this.innerStream = innerStream;
            this.applyAction = applyAction;
        }

        public override void Close()
        {
            if (innerStream != null)
            {
                // Rewinds first, since CopyTo reads from the current position and would otherwise
                // copy nothing.
                this.Position = 0;
                CopyTo(innerStream);
                innerStream.Close();
            }

            applyAction?.Invoke(target, this);
            // Cleared so that repeated Close calls run the callback at most once.
            applyAction = null;
        }
    }
}
