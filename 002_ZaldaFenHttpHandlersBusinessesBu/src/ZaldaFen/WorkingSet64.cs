using System;
using System.Diagnostics;

namespace ZaldaFen
{
    /// <summary>Trims the process's memory and keeps the working set it had after the last trim.</summary>
    public static class WorkingSet64
    {
        static long? trimmed;

        /// <summary>The working set after the last trim; the current one before any trim.</summary>
        public static long Get() => trimmed ?? Environment.WorkingSet;

        public static void Set()
        {
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
            GC.WaitForPendingFinalizers();
            trimmed = Environment.WorkingSet;
        }

        /// <summary>Trims only when the machine's memory load has reached the runtime's high threshold.</summary>
        public static bool SetIfLow()
        {
            var info = GC.GetGCMemoryInfo();
            if (info.MemoryLoadBytes < info.HighMemoryLoadThresholdBytes) return false;
            Set();
            return true;
        }
    }
}
