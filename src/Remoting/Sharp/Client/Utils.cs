using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace Remoting.Client {
    public static class Utils {
        static Interfaces.ClientInfos clientInfos;
        static TcpChannel tcpChannel;
        /// <summary>
        /// Soket de communication avec le debugger.
        /// </summary>
        static Socket socket;
        /// <summary>
        /// Serialiseur/DeSerialiseur d'objet au format binaire.
        /// </summary>
        static BinaryFormatter binaryFormatter;
        /// <summary>
        /// Soket permettant d'interoger le réseau.
        /// </summary>
        static Socket multicastSocket;
        /// <summary>
        /// Buffer utilisé pour recevoir les réponses à l'interrogation du réseau.
        /// </summary>
        static Byte[] multicastBuffer;

        /// <summary>
        /// Enregistre le couple serveur/client au près du runtime de .net Remoting.
        /// </summary>
        public static void RegisterChannel() {
            // Si le channel n'est pas déjà ouvert, on en crée un nouveau.
            if (tcpChannel == null) {
                // On détermine le numero de port à partir duquel on va parcourir la liste 
                // des numeros de port jusqu'à en trouver un qui n'est pas occupé.
                UInt16 port = 25000;

                for (; port < 65535; port++) {
                    Hashtable hashtable = new Hashtable();
                    hashtable["port"] = port;
                    BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();
                    BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
                    serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

                    // On tente de créer un channel avec le N° de port indiqué.
                    try { tcpChannel = new TcpChannel(hashtable, clientSinkProvider, serverSinkProvider); }
                    // S'il y a eu un probleme, c'est que le numero de port est déjà occupé,
                    // on trace l'erreur et on teste le numero de port suivant.
                    catch (Exception e) {
                        System.Diagnostics.Trace.TraceWarning(e.Message);
                        continue;
                    }

                    // On sort de la boucle car on vient de créer un channel.
                    // En effet, seul le premier channel créé avec succés sera utilisé.
                    break;
                }

                // On s'enregistre au près du runtime de .net Remoting.
                ChannelServices.RegisterChannel(tcpChannel);

                // On enregistre la classe ClientControl comme gestionnaire de messages entrant.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ClientControl), "ClientControl.rem", WellKnownObjectMode.Singleton);

                String path = Application.ExecutablePath;                                                  // On récupére le chemin d'accès et le nom de l'application.
                IPAddress address = Array.Find(Dns.GetHostEntry(Dns.GetHostName()).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);  // La première adresse IPv4, celle qu'écoute le channel.
                String uri = "tcp://" + address + ":" + port + "/ClientControl.rem";    // On génére l'Url

                // On génére le paquet d'informations à propos de l'instance qui sera envoyé au serveur.
                clientInfos = new Interfaces.ClientInfos(path, new Uri(uri));
            }
        }

        /// <summary>
        /// Enlève le couple serveur/client au près du runtime de .net Remoting.
        /// </summary>
        public static void UnregisterChannel() {
            // Si la fermeture du channel a deja eu lien, on ne peut pas fermer à nouveau le channel.
            if (tcpChannel != null) {
                ChannelServices.UnregisterChannel(tcpChannel);
                tcpChannel = null;
            }
        }

        /// <summary>
        /// Enregistre la socket multicast à qui on donne l'adresse générique.
        /// </summary>
        public static void RegisterMulticast() {
            // On crée le format et la socket.
            binaryFormatter = new BinaryFormatter();
            multicastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // On donne les autorisations nécessaires à la socket.
            multicastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse("224.0.0.1"), IPAddress.Any));
            // On avance d'un routeur, ce qui evite signaux réseau infini.
            multicastSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
            // On désactive le bouclage.
            multicastSocket.MulticastLoopback = false;
            // On connecte la socket avec l'interface réseau.
            multicastSocket.Connect(new IPEndPoint(IPAddress.Parse(Environment.GetEnvironmentVariable("REMOTING_MULTICAST_ADDRESS") ?? "224.0.0.1"), 4000));

            // On alloue le buffer de réponse.
            multicastBuffer = new Byte[1024];

            // On prépare la socket de communication avec le debugger.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// Enlève la socket multicast.
        /// </summary>
        public static void UnregisterMulticast() {
            // On libère les ressources.
            multicastBuffer = null;

            // On ferme la socket et on libère les ressources.
            multicastSocket.Close();
            multicastSocket = null;

            // On ferme la connexion avec le debugger.
            socket.Close();

            if (clientInfos != null) {
                clientInfos = null;
            }
        }

        public static Socket Socket { get { return socket; } }

        public static void SendMulticast() {
            using (MemoryStream memoryStream = new MemoryStream()) {
                binaryFormatter.Serialize(memoryStream, clientInfos);
                multicastSocket.BeginSend(memoryStream.GetBuffer(), 0, (Int32)memoryStream.Length, SocketFlags.None, null, null);
            }
        }

        public static void ConnectTo(IPEndPoint ipEndPoint) {
            // Une socket déjà connectée ne peut l'être à nouveau : on la ferme et on en prend une neuve.
            socket.Close();
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(ipEndPoint);
        }

        public static void Update() {
        }
    }
}
