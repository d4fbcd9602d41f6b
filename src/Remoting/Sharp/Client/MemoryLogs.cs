/*
 * Forwards memory trace entries to a remoting service on a fixed local TCP endpoint, obtaining the
 * proxy lazily on the first Add or Clear.
 */
using System;
using System.Windows.Forms;

namespace Remoting.Client {
    public static class MemoryLogs {
        static Interfaces.IMemoryLogs memoryLogs;

        static void Connect() {
            if (!IsConnect) {
                // Only builds a proxy, so IsConnect turns true even with no listening service.
                memoryLogs = Activator.GetObject(typeof(Interfaces.IMemoryLogs), "tcp://localhost:25110/MemoryLogs.rem") as Interfaces.IMemoryLogs;
            }
        }

        public static void Add(Int64 traceSize, Byte activity, Boolean isData, Int32 size, IntPtr pointer, String className) {
            Connect();

            try {
                memoryLogs.Add(new Interfaces.MemoryLogsItem(traceSize, activity, isData, size, pointer, className));
            }
            catch (Exception e) { MessageBox.Show(e.Message, "Erreur"); }
        }

        public static void Clear() {
            Connect();
            memoryLogs.Clear();
        }

        public static Boolean IsConnect {
            get { return (memoryLogs != null); }
        }
    }
}
