/*
 * Runs a console host around Remoting.Client: Main registers the remoting channel and multicast,
 * announces itself, points DataBase's callbacks at a fixed table of Player properties and aims the
 * DebugLogs memory pointers at four counters on its own stack. Each input line refreshes the
 * property and managed-memory counters, runs one command inside a try block, then calls
 * Utils.Update. End of input or "quit" leaves the loop, and multicast and channel are unregistered
 * in reverse order of registration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Remoting.Client;

namespace Remoting.Host {
    /// <summary>
    /// Exemple de programme hôte : il embarque Remoting.Client et fait la part de l'hôte, sans plus.
    /// </summary>
    public static unsafe class Program {
        /// <summary>
        /// Les propriétés des objets de l'hôte, par nom (Objet.Propriété).
        /// </summary>
        static Dictionary<String, Object> store = new Dictionary<String, Object> {
            { "Player.Life", 100 }, { "Player.Speed", 1.5f }, { "Player.Visible", true }, { "Player.Score", 0L }
        };

        public static void Main() {
            Utils.RegisterChannel();
            Utils.RegisterMulticast();
            Utils.SendMulticast();

            // DataBase calls these to describe, read and write this host's properties; they only
            // ever see entries already in store.
            DataBase.SearchObject = SearchObject;
            DataBase.ReadProperty = ReadProperty;
            DataBase.WriteProperty = WriteProperty;

            // Compteurs mémoire de l'hôte : propriétés, octets alloués, caractères loggés, mémoire managée.
            Int64* counters = stackalloc Int64[4];
            // The counters live in Main's stack frame, so these pointers stay valid only while
            // Main runs, which covers the whole command loop.
            DebugLogs.InstanceMemoryPointer = &counters[0];
            DebugLogs.RawMemoryPointer = &counters[1];
            DebugLogs.StringMemoryPointer = &counters[2];
            DebugLogs.OtherMemoryPointer = &counters[3];

            Console.WriteLine("hôte prêt : log SECTION TEXT, alloc CLASS SIZE, clear, announce, quit");
            String line;
            while ((line = Console.ReadLine()) != null && line != "quit") {
                // A limit of 3 keeps spaces in the text: "log Jeu a b" gives "log", "Jeu", "a b".
                // A bare "log" makes words[2] throw, which the catch prints.
                String[] words = line.Split(new[] { ' ' }, 3);
                counters[0] = store.Count;
                counters[3] = GC.GetTotalMemory(false);
                try {
                    switch (words[0]) {
                        case "log":
                            counters[2] += words[2].Length;
                            DebugLogs.Add(words[1], words[2]);
                            break;
                        case "alloc":
                            // A bad number throws before any counter changes. Two "alloc Player
                            // 32" lines give items with trace sizes 32, then 64.
                            Int32 size = Int32.Parse(words[2]);
                            counters[1] += size;
                            // Activité 0 : une allocation de données ; la trace compte tous les octets alloués.
                            MemoryLogs.Add(counters[1], 0, true, size, Marshal.AllocHGlobal(size), words[1]);
                            break;
                        case "clear":
                            DebugLogs.Clear();
                            MemoryLogs.Clear();
                            break;
                        case "announce":
                            Utils.SendMulticast();
                            break;
                        default:
                            Console.WriteLine("commandes : log SECTION TEXT, alloc CLASS SIZE, clear, announce, quit");
                            break;
                    }
                }
                catch (Exception e) { Console.WriteLine("erreur : " + e.Message); }
                // Outside the try, so it runs after every line, including one whose command
                // failed.
                Utils.Update();
            }

            Utils.UnregisterMulticast();
            Utils.UnregisterChannel();
        }

        // On décrit l'objet demandé à partir de ses propriétés.
        static void SearchObject(String name) {
            DataBase.BeginClass(name);
            foreach (KeyValuePair<String, Object> property in store) {
                // The trailing dot keeps "Play" from matching "Player.Life"; that key becomes
                // property "Life" of type "Int32". A name with no match still yields an empty
                // class.
                if (property.Key.StartsWith(name + ".")) DataBase.AddPropertie(property.Key.Substring(name.Length + 1), property.Value.GetType().Name);
            }
            DataBase.EndClass();
        }

        // On copie la valeur par le pointeur, selon le type de la valeur rangée.
        static void ReadProperty(String name, void* value) {
            Object stored;
            if (!store.TryGetValue(name, out stored)) return;
            // The stored value's own type, not the caller's, sets how many bytes are written, so
            // value must have room for it; an unknown name returns untouched.
            if (stored is Boolean) *(Boolean*)value = (Boolean)stored;
            if (stored is Int32) *(Int32*)value = (Int32)stored;
            if (stored is Single) *(Single*)value = (Single)stored;
            if (stored is Int64) *(Int64*)value = (Int64)stored;
        }

        static void WriteProperty(String name, void* value) {
            Object stored;
            if (!store.TryGetValue(name, out stored)) return;
            // The caller's bytes are read as the type already stored, so a write never changes a
            // property's type, and an unknown name is never added.
            if (stored is Boolean) store[name] = *(Boolean*)value;
            if (stored is Int32) store[name] = *(Int32*)value;
            if (stored is Single) store[name] = *(Single*)value;
            if (stored is Int64) store[name] = *(Int64*)value;
        }
    }
}
