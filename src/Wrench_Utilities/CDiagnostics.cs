/*
 * Writes trace lines around a service call: the Start trigger restarts the shared stopwatch and
 * logs the caller's name, and any other trigger logs the caller, the elapsed milliseconds and the
 * baton's process status. LogThis writes an exception as an error.
 */
using System;
using System.Diagnostics;
using Wrench_Shared;

namespace Wrench_Utilities
{
    /// <summary>Records the start and end of each service call, with its duration, in the trace log.</summary>
    public class CDiagnostics
    {
        private CBaton moBaton;
        private readonly Stopwatch moWatch = new Stopwatch();

        public CDiagnostics(ref CBaton oBaton)
        {
            moBaton = oBaton;
        }

        public void WrenchDiagnosis(CEnumerator.DiagnosisTrigger eTrigger)
        {
            string sMethod = new StackFrame(1).GetMethod()?.Name;
            if (eTrigger == CEnumerator.DiagnosisTrigger.Start)
            {
                moWatch.Restart();
                Trace.TraceInformation("{0:O} start {1}", DateTime.UtcNow, sMethod);
            }
            else
            {
                Trace.TraceInformation("{0:O} end {1} after {2} ms, status {3}", DateTime.UtcNow, sMethod, moWatch.ElapsedMilliseconds, moBaton.Messages.ProcessStatus);
            }
        }

        public void LogThis(int iLevel, Exception oException, bool bWithStack, bool bWithInner, int iModuleId)
        {
            // With the stack, the whole exception text is logged. Otherwise the inner message is
            // logged, falling back to the outer one, or else only the outer message.
            Trace.TraceError("{0:O} level {1} module {2}: {3}", DateTime.UtcNow, iLevel, iModuleId,
                bWithStack ? oException?.ToString() : bWithInner ? oException?.InnerException?.Message ?? oException?.Message : oException?.Message);
        }
    }
}
