namespace Remoting.Interfaces {
    /// <summary>
    /// Service du debugger recevant les logs mémoire.
    /// </summary>
    public interface IMemoryLogs {
        void Add(MemoryLogsItem item);
        void Clear();
    }
}
