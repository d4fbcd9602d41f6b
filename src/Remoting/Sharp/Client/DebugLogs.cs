using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace Remoting.Client {
    /// <summary>
    /// Gére la redirection des logs au debugger.
    /// </summary>
    public static unsafe class DebugLogs {
        /// <summary>
        /// Sérialiseur permettant d'envoyer les données au format binaire.
        /// </summary>
        static BinaryFormatter binaryFormatter = new BinaryFormatter();

        /// <summary>
        /// File FIFO permettant de contenir les données.
        /// </summary>
        static Queue<Interfaces.DebugLogsItem> itemQueue = new Queue<Interfaces.DebugLogsItem>();

        static long* instanceMemoryPointer;
        static long* rawMemoryPointer;
        static long* stringMemoryPointer;
        static long* otherMemoryPointer;

        public static void Add(String section, String text) {
            // Si le debugger a coupé les logs, on ne les envoie ni ne les spool.
            if (!ClientControl.debugLogs) return;

            try {
                using (MemoryStream memoryStream = new MemoryStream()) {
                    Interfaces.DebugLogsItem item = new Interfaces.DebugLogsItem(section, text);
                    if (instanceMemoryPointer != null) item.MemoryInstance = *instanceMemoryPointer;
                    if (rawMemoryPointer != null) item.MemoryRaw = *rawMemoryPointer;
                    if (stringMemoryPointer != null) item.MemoryString = *stringMemoryPointer;
                    if (otherMemoryPointer != null) item.MemoryOther = *otherMemoryPointer;
                    item.Time = DateTime.Now;

                    // On vérifie si la connexion est actif.
                    if (Utils.Socket.Connected) {
                        // Si il y a dans la file des messages non encore traités, on les envoie avec le message actuel.
                        if (itemQueue.Count > 0) {
                            itemQueue.Enqueue(item);
                            // On sérialise la file des messages non encore traités.
                            binaryFormatter.Serialize(memoryStream, itemQueue.ToArray());
                        }
                        // Sinon on envoie le message actuel.
                        else {
                            // On sérialise le message actuel.
                            binaryFormatter.Serialize(memoryStream, item);
                        }

                        // On envoie le buffer binaire actuel au debugger.
                        Utils.Socket.BeginSend(memoryStream.GetBuffer(), 0, (Int32)memoryStream.Length, SocketFlags.None, null, null);
                        // On nétoye la file des messages une fois l'envoi lancé, pour ne pas les perdre s'il échoue.
                        itemQueue.Clear();
                    }
                    // Si la connexion est fermée, on spool dans la file.
                    else itemQueue.Enqueue(item);
                }
            }
            catch (Exception e) { Trace.TraceWarning(e.Message); }
        }
        public static void Clear() {
            // On oublie les messages spoolés non encore envoyés.
            itemQueue.Clear();
        }

        public static long* InstanceMemoryPointer { set { instanceMemoryPointer = value; } }
        public static long* RawMemoryPointer { set { rawMemoryPointer = value; } }
        public static long* StringMemoryPointer { set { stringMemoryPointer = value; } }
        public static long* OtherMemoryPointer { set { otherMemoryPointer = value; } }
    }
}
