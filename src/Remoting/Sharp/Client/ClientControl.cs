/*
 * Exposes a remotable object that the server calls into: each call is forwarded either to Utils to
 * open a connection or to the static DataBase for object lookup and property reads and writes.
 */
using System;

namespace Remoting.Client {
    /// <summary>
    /// Classe recevant les instructions du serveur.
    /// </summary>
    public class ClientControl : MarshalByRefObject, Interfaces.IClientControl {
        /// <summary>
        /// Static, so every ClientControl instance and the DebugLogs property read and write this
        /// one shared flag.
        /// </summary>
        public static Boolean debugLogs = true;

        // IClientControl
        public void ConnectTo(Interfaces.ServerInfos serverInfos) {
            Utils.ConnectTo(serverInfos.IPEndPoint);
        }

        public bool DebugLogs { get { return debugLogs; } set { debugLogs = value; } }

        public string GetObjectFromDataBase(string name) {
            return DataBase.GetObject(name);
        }
        public object ReadPropertyFromDataBase(string name, Type type) {
            return DataBase.GetObjectProperty(name, type);
        }
        public void WritePropertyFromDataBase(string name, Type type, object value) {
            DataBase.SetObjectProperty(name, type, value);
        }
    }
}
