/*
 * Formats log entries as bracketed segments and hands each finished line to an injected output
 * delegate, with flushing delegated as well.
 */
using System;
using System.Linq;

namespace AlveFen.Common.App
{
    internal sealed class Logger : ILogger
    {
        private readonly Action<string> output;
        private readonly Action flush;
        private readonly string namespce;

        public Logger(string namespce, Action<string> output, Action flush)
        {
            this.namespce = namespce;
            this.output = output;
            this.flush = flush;
        }

        public void Info(params object[] messages)
        {
            this.Output("Info", messages);
        }

        public void Error(params object[] messages)
        {
            this.Output("Error", messages);
        }

        public void Flush()
        {
            this.flush();
        }

        private void Output(string type, object[] messages)
        {
            // Null messages are dropped and each remaining one is cut to 10,000 characters;
            // Info("a", null, 5) yields "[a][5]", and no messages yield "[]".
            var message = "[" + string.Join("][", messages.Where(o => o != null).Select(s => s.ToString()).Select(ss => ss.Length > 10_000 ? ss.Substring(0, 10_000) : ss)) + "]";
            // The final line reads timestamp, type, namespace, then messages, each in brackets.
            this.output(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss:fff]") + "[" + type + "][" + this.namespce + "]" + message);
        }
    }
}
