/*
 * Times named code sections as a tree of stopwatches under one shared root, with separate entries
 * per running task. A section that starts while another cascading section is running also gets a
 * detail child under that section, so nested sections show up nested. Start and Stop take the
 * shared lock and keep a per-benchmark start count: only the first Start and the matching last
 * Stop touch the stopwatch and the tree. While IsActive is false, GetInstance returns
 * NullBenchmark and Start and Stop return at once. BenchmarkExecution turns this into a using
 * block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace AlveFen.FFrx.Diagnostics
{
    public class Benchmark
    {
        private static Benchmark instance;
        // one lock for the whole tree: tasks start and stop benchmarks at the same time
        private static readonly object syncRoot = new object();

        public static bool IsActive { get; set; }

        /// <summary>
        /// Nesting depth of Start calls not yet matched by Stop; the stopwatch runs while it is
        /// above zero.
        /// </summary>
        private int runningCount;
        private readonly Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Children keyed by name: task entries on the root, and detail entries on major
        /// benchmarks.
        /// </summary>
        private readonly Dictionary<string, Benchmark> benchmarks = new Dictionary<string, Benchmark>();
        /// <summary>
        /// On a parent, the cascading majors that are running, in start order; the last entry is
        /// the one a newly started major nests under.
        /// </summary>
        private readonly List<Benchmark> runningStack = new List<Benchmark>();
        /// <summary>
        /// On a major, itself plus every detail copy of it that is running; a newly started major
        /// gets a detail child under each of these.
        /// </summary>
        private readonly List<Benchmark> runningDetails = new List<Benchmark>();

        protected Benchmark(string name)
        {
            Name = name;
            IsCascading = true;
        }

        public string Name { get; private set; }

        public long ExecutionCount { get; private set; }

        public long ElapsedTicks => stopwatch.ElapsedTicks;

        public long ElapsedTicksPerCount => ExecutionCount > 0 ? ElapsedTicks / ExecutionCount : 0;

        public long ElapsedMilliseconds => stopwatch.ElapsedMilliseconds;

        public long ElapsedMillisecondsPerCount => ExecutionCount > 0 ? ElapsedMilliseconds / ExecutionCount : 0;

        public bool IsCascading { get; set; }

        public bool IsRunning => runningCount > 0;

        public Benchmark Parent { get; protected set; }

        public Benchmark Major { get; protected set; }

        public bool IsMajor => this == Major;

        /// <summary>
        /// Hides children under 10 ms and lists the rest slowest first.
        /// </summary>
        public IEnumerable<Benchmark> Children => benchmarks.Values.Where(b => b.ElapsedMilliseconds > 10).OrderBy(b => -b.ElapsedTicks);

        public static Benchmark GetInstance()
        {
            lock (syncRoot)
            {
                if (instance == null)
                    instance = new Benchmark("Root");
                return instance;
            }
        }

        public static Benchmark GetInstance(string name, bool isCascading = true)
        {
            if (IsActive)
            {
                // Task.CurrentId is null outside a task, so such callers share the "Task 0" entry;
                // every task gets its own entry for the same name.
                return GetInstance().GetChild($"Task {Task.CurrentId ?? 0} - {name}", isCascading);
            }
            else
                return NullBenchmark.GetInstance();
        }

        public static Benchmark GetInstance(Type type, string suffix, bool isCascading = true)
        {
            if (IsActive)
                return GetInstance(type.FullName + suffix, isCascading);
            else
                return NullBenchmark.GetInstance();
        }

        public static Benchmark GetInstance(object obj, string suffix, bool isCascading = true)
        {
            if (IsActive)
                return GetInstance(obj.GetType().FullName + suffix, isCascading);
            else
                return NullBenchmark.GetInstance();
        }

        public void Reset()
        {
            lock (syncRoot)
            {
                ExecutionCount = 0;
                stopwatch.Reset();
                benchmarks.Clear();
                runningStack.Clear();
                runningDetails.Clear();
            }
        }

        public virtual void Start()
        {
            if (!IsActive) return;

            lock (syncRoot)
            {
                // Nested Start calls only count up, so a recursive section is timed once, from the
                // outer Start to the outer Stop.
                runningCount++;
                if (runningCount == 1)
                {
                    stopwatch.Start();
                    DoStart();
                }
            }
        }

        public virtual void Stop()
        {
            if (!IsActive) return;

            lock (syncRoot)
            {
                if (IsRunning)
                    runningCount--;
                if (!IsRunning)
                {
                    // DoStop runs before the stopwatch stops, while the detail children it stops
                    // are still listed.
                    DoStop();
                    ExecutionCount++;
                    stopwatch.Stop();
                }
            }
        }

        protected virtual Benchmark CreateChild(string name)
        {
            return new Benchmark(name);
        }

        protected Benchmark GetChild(string name, bool isCascading = true)
        {
            Benchmark result;
            lock (syncRoot)
            {
                if (!benchmarks.TryGetValue(name, out result))
                {
                    result = CreateChild(name);
                    result.Parent = this;
                    // A child made here is its own Major, which is what lets it cascade in
                    // DoStart.
                    result.Major = result;
                    result.IsCascading = isCascading;
                    benchmarks.Add(name, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes no lock of its own; its callers reach it from DoStart and DoStop while Start or
        /// Stop holds syncRoot. The detail entry is keyed by the major's name, so repeated nesting
        /// reuses one entry.
        /// </summary>
        protected Benchmark GetDetailChild(Benchmark major)
        {
            Benchmark result;
            if (!benchmarks.TryGetValue(major.Name, out result))
            {
                result = CreateChild(major.Name);
                result.Parent = this;
                result.Major = major;
                benchmarks.Add(result.Name, result);
            }
            return result;
        }

        protected virtual void DoStart()
        {
            Major.runningDetails.Add(this);
            if (Parent != null && IsMajor && IsCascading)
            {
                // Trace: A starts, giving stack [A] and A.runningDetails [A]. B then starts, so A
                // gets detail A/B, which joins B.runningDetails as [B, A/B]. When C starts, B/C
                // and A/B/C are both started.
                var last = Parent.runningStack.LastOrDefault();
                Parent.runningStack.Add(this);
                if (last != null)
                    foreach (var major in last.Major.runningDetails)
                        major.GetDetailChild(this).Start();
            }
        }

        protected virtual void DoStop()
        {
            if (Parent != null && IsMajor && IsCascading)
            {
                // Takes the entry just below this one in the stack rather than the top, so the
                // details it started under are the ones stopped even if later majors are still
                // running.
                var index = Parent.runningStack.IndexOf(this) - 1;
                var last = (index >= 0) ? Parent.runningStack[index] : null;
                if (last != null)
                    foreach (var major in last.Major.runningDetails)
                        major.GetDetailChild(this).Stop();
                Parent.runningStack.Remove(this);
            }
            Major.runningDetails.Remove(this);
        }
    }

    /// <summary>
    /// Starts its benchmark in the constructor and stops it in Dispose; Dispose is explicit, so it
    /// is reached through a using block or a cast to IDisposable.
    /// </summary>
    public class BenchmarkExecution : IDisposable
    {
        public BenchmarkExecution(Benchmark benchmark)
        {
            Benchmark = benchmark;
            benchmark.Start();
        }

        public BenchmarkExecution(string name, bool isCascading = true)
            : this(Benchmark.GetInstance(name, isCascading))
        {
        }

        public BenchmarkExecution(Type type, string suffix, bool isCascading = true)
            : this(Benchmark.GetInstance(type, suffix, isCascading))
        {
        }

        public BenchmarkExecution(Object obj, string suffix, bool isCascading = true)
            : this(Benchmark.GetInstance(obj, suffix, isCascading))
        {
        }

        public Benchmark Benchmark { get; private set; }

        void IDisposable.Dispose()
        {
            Benchmark.Stop();
        }
    }
}
