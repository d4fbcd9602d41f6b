// Stand-in du debugger (voir Program.cs) : son service des logs mémoire, qui les affiche.
using System;
using Remoting.Interfaces;

namespace Remoting.Debugger {
    /// <summary>
    /// Service des logs mémoire publié à tcp://localhost:25110/MemoryLogs.rem.
    /// </summary>
    public class MemoryLogsService : MarshalByRefObject, IMemoryLogs {
        public void Add(MemoryLogsItem item) {
            Console.WriteLine("mémoire : " + item.ClassName + ", " + item.Size + " octets en 0x" + item.Pointer.ToString("X")
                + ", activité " + item.Activity + ", données " + item.IsData + ", trace " + item.TraceSize);
        }

        public void Clear() {
            Console.WriteLine("mémoire : logs effacés");
        }

        // Le service vit aussi longtemps que le debugger.
        public override Object InitializeLifetimeService() {
            return (null);
        }
    }
}
