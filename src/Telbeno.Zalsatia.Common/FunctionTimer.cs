using System;
using System.Diagnostics;
using Telbeno.Zalsatia.Logger;

namespace Telbeno.Zalsatia.Common
{
    /// <summary>
    /// Times a block of code and traces the elapsed time, at the trace level given, when disposed.
    /// </summary>
    public class FunctionTimer : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly TraceLevel _level;
        private readonly string _name;
        private readonly string _file;

        public FunctionTimer(int level)
            : this(level, new StackFrame(1).GetMethod().Name, string.Empty)
        {
        }

        public FunctionTimer(int level, string name, string file)
        {
            _level = (TraceLevel)level;
            _name = name;
            _file = file;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            AddInTrace.WriteInfo(string.Format("{0} {1} took {2} ms", _file, _name, _stopwatch.ElapsedMilliseconds).Trim(), _level);
        }
    }
}
