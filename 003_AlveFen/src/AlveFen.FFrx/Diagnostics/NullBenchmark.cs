namespace AlveFen.FFrx.Diagnostics
{
    /// <summary>
    /// Benchmark, der nichts misst: steht für jeden Benchmark, solange Benchmark.IsActive nicht gesetzt ist
    /// </summary>
    public sealed class NullBenchmark : Benchmark
    {
        private static readonly NullBenchmark instance = new NullBenchmark();

        private NullBenchmark()
            : base("Null")
        {
        }

        public static Benchmark GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Start and Stop do nothing, so this shared instance never counts, times or joins the
        /// tree.
        /// </summary>
        public override void Start()
        {
        }

        public override void Stop()
        {
        }
    }
}
