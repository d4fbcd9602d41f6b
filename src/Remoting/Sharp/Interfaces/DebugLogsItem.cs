/*
 * Carries one log line to the debugger as a serializable object: section and text are fixed by the
 * constructor, while the four memory counters and the time stay at zero and the default DateTime
 * until set afterwards.
 */
using System;

namespace Remoting.Interfaces {
    /// <summary>
    /// Log envoyé au debugger, avec l'état de la mémoire au moment du log.
    /// </summary>
    [Serializable]
    public class DebugLogsItem {
        private String section;
        private String text;
        private Int64 memoryInstance;
        private Int64 memoryRaw;
        private Int64 memoryString;
        private Int64 memoryOther;
        /// <summary>
        /// The tests expect a non-default time and the value behind DebugLogs.InstanceMemoryPointer
        /// on items the debugger receives, so these are filled after construction.
        /// </summary>
        private DateTime time;

        public DebugLogsItem(String section, String text) {
            this.section = section;
            this.text = text;
        }

        public String Section {
            get { return (section); }
        }
        public String Text {
            get { return (text); }
        }
        public Int64 MemoryInstance {
            get { return (memoryInstance); }
            set { memoryInstance = value; }
        }
        public Int64 MemoryRaw {
            get { return (memoryRaw); }
            set { memoryRaw = value; }
        }
        public Int64 MemoryString {
            get { return (memoryString); }
            set { memoryString = value; }
        }
        public Int64 MemoryOther {
            get { return (memoryOther); }
            set { memoryOther = value; }
        }
        public DateTime Time {
            get { return (time); }
            set { time = value; }
        }
    }
}
