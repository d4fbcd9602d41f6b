/*
 * Plays the debugger over loopback: the constructor catches the client's UDP announcement on port
 * 4000 and builds a remoting proxy to ClientControl, and each test drives the client through that
 * proxy or through a TCP connection it asks the client to open. xUnit builds a new instance per
 * test and then calls Dispose. Parallel runs are disabled because every test shares the static
 * Utils, DebugLogs, DataBase and MemoryLogs state and fixed ports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters.Binary;
using Remoting.Client;
using Remoting.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Remoting.Tests {
    /// <summary>
    /// Le test joue le debugger sur la boucle locale : il reçoit l'annonce et appelle ClientControl par .net Remoting.
    /// </summary>
    public unsafe class ClientTests : IDisposable {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        ClientInfos clientInfos;
        IClientControl control;

        public ClientTests() {
            // Set before Utils runs so the announcement goes to loopback; the UDP client is bound
            // first so the datagram is not missed, and the 5000 ms timeout fails the constructor
            // instead of hanging.
            Environment.SetEnvironmentVariable("REMOTING_MULTICAST_ADDRESS", "127.0.0.1");
            using (UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 4000))) {
                udpClient.Client.ReceiveTimeout = 5000;
                Utils.RegisterChannel();
                Utils.RegisterMulticast();
                Utils.SendMulticast();
                IPEndPoint from = null;
                clientInfos = (ClientInfos)binaryFormatter.Deserialize(new MemoryStream(udpClient.Receive(ref from)));
            }
            // GetObject only builds a proxy; the first call on control makes the connection.
            control = (IClientControl)Activator.GetObject(typeof(IClientControl), clientInfos.Uri.ToString());
        }

        public void Dispose() {
            Utils.Socket.Close();
        }

        // Le debugger ouvre son écoute et demande au client de s'y connecter.
        Socket Attach() {
            // Port 0 takes any free port, read back from LocalEndpoint. ConnectTo must come before
            // AcceptSocket, which blocks until the client connects; the listener stops after one
            // connection.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            control.ConnectTo(new ServerInfos((IPEndPoint)listener.LocalEndpoint));
            Socket socket = listener.AcceptSocket();
            listener.Stop();
            socket.ReceiveTimeout = 5000;
            return (socket);
        }

        Object Receive(Socket socket) {
            // Reads one object per call; the socket stays open since this NetworkStream does not
            // own it.
            return (binaryFormatter.Deserialize(new NetworkStream(socket)));
        }

        [Fact]
        public void AnnounceCarriesClientControlUri() {
            Assert.EndsWith("/ClientControl.rem", clientInfos.Uri.ToString());
            Assert.NotEmpty(clientInfos.Path);
        }

        [Fact]
        public void SpooledLogsAreSentWithTheNextOneOnceAttached() {
            Int64 instanceMemory = 1234;
            // Points at a local, so it is reset to null at the end before the frame goes away.
            DebugLogs.InstanceMemoryPointer = &instanceMemory;
            // Logged before any debugger is attached; it arrives later in one array together with
            // "après".
            DebugLogs.Add("Jeu", "avant");
            using (Socket debugger = Attach()) {
                DebugLogs.Add("Jeu", "après");
                DebugLogsItem[] items = (DebugLogsItem[])Receive(debugger);
                Assert.Equal(new[] { "avant", "après" }, Array.ConvertAll(items, item => item.Text));
                Assert.Equal("Jeu", items[0].Section);
                Assert.Equal(1234, items[0].MemoryInstance);
                Assert.NotEqual(default(DateTime), items[1].Time);

                // Once the backlog is sent, a single log arrives as a lone DebugLogsItem rather
                // than an array.
                DebugLogs.Add("Jeu", "seul");
                Assert.Equal("seul", ((DebugLogsItem)Receive(debugger)).Text);
            }
            // Le debugger s'est détaché ; il demande à nouveau la connexion et reçoit les logs suivants.
            using (Socket debugger = Attach()) {
                DebugLogs.Add("Jeu", "encore");
                Assert.Equal("encore", ((DebugLogsItem)Receive(debugger)).Text);
            }
            DebugLogs.InstanceMemoryPointer = null;
        }

        [Fact]
        public void SwitchedOffOrClearedLogsNeverReachTheDebugger() {
            // Logs sent while off and logs cleared before attaching must never arrive, so "allumé"
            // is the first object read.
            control.DebugLogs = false;
            DebugLogs.Add("Jeu", "éteint");
            control.DebugLogs = true;
            DebugLogs.Add("Jeu", "effacé");
            DebugLogs.Clear();
            using (Socket debugger = Attach()) {
                control.DebugLogs = false;
                DebugLogs.Add("Jeu", "éteint");
                control.DebugLogs = true;
                DebugLogs.Add("Jeu", "allumé");
                Assert.Equal("allumé", ((DebugLogsItem)Receive(debugger)).Text);
            }
        }

        [Fact]
        public void ObjectSourceComesFromSearchObject() {
            DataBase.SearchObject = null;
            Assert.Null(control.GetObjectFromDataBase("Player"));

            DataBase.SearchObject = name => {
                DataBase.BeginClass(name);
                DataBase.AddPropertie("Life", "Int32");
                DataBase.AddPropertie("Visible", "Boolean");
                DataBase.EndClass();
            };
            String source = control.GetObjectFromDataBase("Player");
            // The generated source uses CRLF lines, a private p_ field and a property wrapping it.
            Assert.Contains("\r\npublic class Player\r\n{\r\nprivate Int32 p_Life;\r\n", source);
            Assert.Contains("public Boolean Visible{ get { return (this.p_Visible); } set { this.p_Visible = value; } }\r\n}\r\n}\r\n", source);
        }

        [Fact]
        public void PropertiesAreWrittenAndReadThroughTheCallbacks() {
            DataBase.ReadProperty = null;
            DataBase.WriteProperty = null;
            // With both callbacks null, the write raises nothing here and the read gives null.
            control.WritePropertyFromDataBase("Int32", typeof(Int32), 5);
            Assert.Null(control.ReadPropertyFromDataBase("Int32", typeof(Int32)));

            // Les propriétés de l'hôte, rangées par nom de type, octet par octet.
            Dictionary<String, Byte[]> store = new Dictionary<String, Byte[]> {
                { "Boolean", new Byte[1] }, { "Int32", new Byte[4] }, { "Single", new Byte[4] }, { "Int64", new Byte[8] }
            };
            // Keys are Type.Name, so each buffer has that type's size: 1, 4, 4 and 8 bytes; 1L <<
            // 40 needs all eight.
            DataBase.ReadProperty = (name, value) => Marshal.Copy(store[name], 0, (IntPtr)value, store[name].Length);
            DataBase.WriteProperty = (name, value) => Marshal.Copy((IntPtr)value, store[name], 0, store[name].Length);
            foreach (Object value in new Object[] { true, 42, 2.5f, 1L << 40 }) {
                control.WritePropertyFromDataBase(value.GetType().Name, value.GetType(), value);
                Assert.Equal(value, control.ReadPropertyFromDataBase(value.GetType().Name, value.GetType()));
            }
            // Un autre type n'atteint pas les callbacks, qui ne connaissent pas "String".
            control.WritePropertyFromDataBase("String", typeof(String), "texte");
            Assert.Null(control.ReadPropertyFromDataBase("String", typeof(String)));
        }

        [Fact]
        public void MemoryLogsReachTheDebuggerService() {
            Hashtable properties = new Hashtable();
            properties["port"] = 25110;
            // A second TcpChannel in the AppDomain needs its own name, or RegisterChannel throws.
            properties["name"] = "debugger";
            TcpChannel channel = new TcpChannel(properties, null, null);
            ChannelServices.RegisterChannel(channel, false);
            MemoryLogsService service = new MemoryLogsService();
            RemotingServices.Marshal(service, "MemoryLogs.rem");

            MemoryLogs.Add(96, 1, true, 32, new IntPtr(0x1000), "Player");
            MemoryLogsItem item = service.Items[0];
            // Values compare boxed, hence 96L and (Byte)1 to match the Int64 and Byte properties.
            Assert.Equal(new Object[] { 96L, (Byte)1, true, 32, new IntPtr(0x1000), "Player" },
                new Object[] { item.TraceSize, item.Activity, item.IsData, item.Size, item.Pointer, item.ClassName });
            MemoryLogs.Clear();
            Assert.Empty(service.Items);
            // Frees port 25110 for later runs.
            ChannelServices.UnregisterChannel(channel);
        }

        public class MemoryLogsService : MarshalByRefObject, IMemoryLogs {
            public List<MemoryLogsItem> Items = new List<MemoryLogsItem>();

            public void Add(MemoryLogsItem item) { Items.Add(item); }
            public void Clear() { Items.Clear(); }
        }
    }
}
