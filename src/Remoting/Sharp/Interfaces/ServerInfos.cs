using System;
using System.Net;

namespace Remoting.Interfaces {
    /// <summary>
    /// Point d'accès du debugger auquel le client envoie ses logs.
    /// </summary>
    [Serializable]
    public class ServerInfos {
        private IPEndPoint ipEndPoint;

        public ServerInfos(IPEndPoint ipEndPoint) {
            this.ipEndPoint = ipEndPoint;
        }

        public IPEndPoint IPEndPoint {
            get { return (ipEndPoint); }
        }
    }
}
