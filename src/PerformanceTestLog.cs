using System.Diagnostics;

namespace MCLiveCapture
{
    /// <summary>
    /// Timing log for start-up steps, written to the debug output as "name: message".
    /// </summary>
    public class PerformanceTestLog
    {
        private readonly string _name;
        private readonly Stopwatch _total = Stopwatch.StartNew();
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public PerformanceTestLog(string name)
        {
            _name = name;
        }

        /// <summary>Milliseconds since the last StartWatch (or since creation).</summary>
        public long ElapsedTime
        {
            get { return _watch.ElapsedMilliseconds; }
        }

        /// <summary>Milliseconds since creation.</summary>
        public long TotalElapsedTime
        {
            get { return _total.ElapsedMilliseconds; }
        }

        public void StartWatch()
        {
            _watch.Restart();
        }

        public void OutputLog(string format, params object[] args)
        {
            Debug.WriteLine(_name + ": " + string.Format(format, args));
        }
    }
}
