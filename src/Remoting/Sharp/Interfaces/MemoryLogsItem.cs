/*
 * Carries one memory event to the debugger as a serializable, read-only object whose six values
 * all come from the constructor.
 */
using System;

namespace Remoting.Interfaces {
    /// <summary>
    /// Log mémoire envoyé au debugger : une allocation ou une libération.
    /// </summary>
    [Serializable]
    public class MemoryLogsItem {
        /// <summary>
        /// The host example passes its running total of bytes allocated, so its second 32-byte
        /// allocation reports 64.
        /// </summary>
        private Int64 traceSize;
        private Byte activity;
        private Boolean isData;
        private Int32 size;
        /// <summary>
        /// Only the address value travels; in the receiving process it cannot be used as memory.
        /// </summary>
        private IntPtr pointer;
        private String className;

        public MemoryLogsItem(Int64 traceSize, Byte activity, Boolean isData, Int32 size, IntPtr pointer, String className) {
            this.traceSize = traceSize;
            this.activity = activity;
            this.isData = isData;
            this.size = size;
            this.pointer = pointer;
            this.className = className;
        }

        public Int64 TraceSize {
            get { return (traceSize); }
        }
        public Byte Activity {
            get { return (activity); }
        }
        public Boolean IsData {
            get { return (isData); }
        }
        public Int32 Size {
            get { return (size); }
        }
        public IntPtr Pointer {
            get { return (pointer); }
        }
        public String ClassName {
            get { return (className); }
        }
    }
}
