using System;

namespace Remoting.Interfaces {
    /// <summary>
    /// Paquet d'informations que le client annonce au réseau.
    /// </summary>
    [Serializable]
    public class ClientInfos {
        private String path;
        private Uri uri;

        public ClientInfos(String path, Uri uri) {
            this.path = path;
            this.uri = uri;
        }

        public String Path {
            get { return (path); }
        }
        public Uri Uri {
            get { return (uri); }
        }
    }
}
