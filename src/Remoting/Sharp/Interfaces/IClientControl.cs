using System;

namespace Remoting.Interfaces {
    /// <summary>
    /// Instructions que le debugger envoie au client par .net Remoting.
    /// </summary>
    public interface IClientControl {
        void ConnectTo(ServerInfos serverInfos);
        Boolean DebugLogs { get; set; }
        String GetObjectFromDataBase(String name);
        Object ReadPropertyFromDataBase(String name, Type type);
        void WritePropertyFromDataBase(String name, Type type, Object value);
    }
}
