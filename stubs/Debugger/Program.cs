// Stand-in du debugger : ce n'est pas le vrai debugger (un autre programme, absent ici), mais une console
// qui en fait le travail sur le réseau pour que Remoting.Client ait quelqu'un à qui parler.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Remoting.Interfaces;

namespace Remoting.Debugger {
    /// <summary>
    /// Reçoit les annonces des clients, s'attache au dernier, affiche ses logs et lui envoie les commandes tapées.
    /// </summary>
    public static class Program {
        static IClientControl client;

        public static void Main() {
            // On publie le service des logs mémoire sur le port 25110, comme Utils.RegisterChannel le fait côté client.
            Hashtable hashtable = new Hashtable();
            hashtable["port"] = 25110;
            BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
            serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;
            ChannelServices.RegisterChannel(new TcpChannel(hashtable, new BinaryClientFormatterSinkProvider(), serverSinkProvider), false);
            RemotingServices.Marshal(new MemoryLogsService(), "MemoryLogs.rem");

            new Thread(ReceiveAnnounces) { IsBackground = true }.Start();
            Console.WriteLine("debugger prêt : annonces sur UDP 4000, logs mémoire sur tcp://localhost:25110/MemoryLogs.rem");

            String line;
            while ((line = Console.ReadLine()) != null) {
                try { Command(line.Split(' ')); }
                catch (Exception e) { Console.WriteLine("erreur : " + e.Message); }
            }
        }

        static void ReceiveAnnounces() {
            UdpClient udpClient = new UdpClient(4000);
            while (true) {
                IPEndPoint from = null;
                try {
                    ClientInfos clientInfos = (ClientInfos)new BinaryFormatter().Deserialize(new MemoryStream(udpClient.Receive(ref from)));
                    Console.WriteLine("client : " + clientInfos.Path + " à " + clientInfos.Uri);
                    Attach((IClientControl)Activator.GetObject(typeof(IClientControl), clientInfos.Uri.ToString()));
                }
                catch (Exception e) { Console.WriteLine("erreur : " + e.Message); }
            }
        }

        // On ouvre une écoute, on demande au client de s'y connecter et on lit ses logs.
        static void Attach(IClientControl control) {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            control.ConnectTo(new ServerInfos((IPEndPoint)listener.LocalEndpoint));
            Socket socket = listener.AcceptSocket();
            listener.Stop();
            client = control;
            new Thread(() => ReadLogs(new NetworkStream(socket, true))) { IsBackground = true }.Start();
        }

        static void ReadLogs(NetworkStream stream) {
            try {
                while (true) {
                    Object logs = new BinaryFormatter().Deserialize(stream);
                    foreach (DebugLogsItem item in logs as DebugLogsItem[] ?? new[] { (DebugLogsItem)logs }) {
                        Console.WriteLine("log " + item.Time.ToString("HH:mm:ss.fff") + " [" + item.Section + "] " + item.Text + " (mémoire : instances "
                            + item.MemoryInstance + ", brute " + item.MemoryRaw + ", chaînes " + item.MemoryString + ", autre " + item.MemoryOther + ")");
                    }
                }
            }
            catch (Exception e) { Console.WriteLine("logs terminés : " + e.Message); }
        }

        static void Command(String[] words) {
            if (client == null) {
                Console.WriteLine("aucun client attaché");
                return;
            }
            switch (words[0]) {
                case "object":
                    Console.WriteLine(client.GetObjectFromDataBase(words[1]) ?? "null");
                    break;
                case "read":
                    Console.WriteLine(client.ReadPropertyFromDataBase(words[1], Type.GetType("System." + words[2], true)) ?? "null");
                    break;
                case "write":
                    Type type = Type.GetType("System." + words[2], true);
                    client.WritePropertyFromDataBase(words[1], type, Convert.ChangeType(words[3], type, CultureInfo.InvariantCulture));
                    break;
                case "logs" when words[1] == "on" || words[1] == "off":
                    client.DebugLogs = words[1] == "on";
                    break;
                default:
                    Console.WriteLine("commandes : object NAME, read NAME TYPE, write NAME TYPE VALUE, logs on|off");
                    break;
            }
        }
    }
}
