/*
 * Relays remote requests to callbacks supplied by the host. The host sets the three delegates, and
 * GetObject, GetObjectProperty and SetObjectProperty pass names and value pointers to them.
 * BeginClass, AddPropertie and EndClass build the C# source text of a class in currentString.
 * GetObject returns that text once the search callback returns, so the callback is expected to
 * call them synchronously. Without a search callback, GetObject returns null.
 */
using System;

namespace Remoting.Client {
    public static class DataBase {
        public unsafe delegate void ReadPropertyDelegate(string name, void* value);
        public delegate void SearchObjectDelegate(string name);
        public unsafe delegate void WritePropertyDelegate(string name, void* value);

        private static SearchObjectDelegate searchObject;
        private static ReadPropertyDelegate readProperty;
        private static WritePropertyDelegate writeProperty;
        /// <summary>
        /// Shared by all callers and rebuilt from empty by each BeginClass.
        /// </summary>
        private static String currentString;

        public static SearchObjectDelegate SearchObject {
            get { return (searchObject); }
            set { searchObject = value; }
        }
        public static ReadPropertyDelegate ReadProperty {
            get { return (readProperty); }
            set { readProperty = value; }
        }
        public static WritePropertyDelegate WriteProperty {
            get { return (writeProperty); }
            set { writeProperty = value; }
        }

        public static String GetObject(String name) {
            if (searchObject != null) {
                searchObject(name);
                return (currentString);
            }

            return (null);
        }
        /// <summary>
        /// Only Boolean, Int32, Single and Int64 are handled; any other type, or a missing read
        /// callback, gives null. The callback receives the address of an uninitialised stack local
        /// and must write exactly that type's size, for example 4 bytes for Int32, before the local
        /// is boxed and returned.
        /// </summary>
        public unsafe static Object GetObjectProperty(String name, Type type) {
            if (type == typeof(Boolean) && readProperty != null) {
                Boolean value;
                readProperty(name, &value);
                return (value);
            }
            if (type == typeof(Int32) && readProperty != null) {
                Int32 value;
                readProperty(name, &value);
                return (value);
            }
            if (type == typeof(Single) && readProperty != null) {
                Single value;
                readProperty(name, &value);
                return (value);
            }

            if (type == typeof(Int64) && readProperty != null) {
                Int64 value;
                readProperty(name, &value);
                return (value);
            }

            return (null);
        }
        /// <summary>
        /// Unboxes value to the requested type, so a boxed value of another type throws
        /// InvalidCastException; unsupported types or a missing write callback are ignored without
        /// error.
        /// </summary>
        public unsafe static void SetObjectProperty(String name, Type type, Object value) {
            if (type == typeof(Boolean) && writeProperty != null) {
                Boolean typedValue = (Boolean)value;
                writeProperty(name, &typedValue);
            }
            if (type == typeof(Int32) && writeProperty != null) {
                Int32 typedValue = (Int32)value;
                writeProperty(name, &typedValue);
            }
            if (type == typeof(Single) && writeProperty != null) {
                Single typedValue = (Single)value;
                writeProperty(name, &typedValue);
            }
            if (type == typeof(Int64) && writeProperty != null) {
                Int64 typedValue = (Int64)value;
                writeProperty(name, &typedValue);
            }
        }

        /// <summary>
        /// Reset first, so text from a previously generated class is discarded.
        /// </summary>
        public static void BeginClass(String name) {
            currentString = String.Empty;

            // On génére l'entête du fichier résultant.
            currentString += "using System;\r\n";
            currentString += "namespace Remoting.Client.DataBaseObjects\r\n";
            currentString += "{\r\n";

            // On génére le début de la classe.
            currentString += "public class " + name + "\r\n";
            currentString += "{\r\n";
        }
        public static void AddPropertie(String name, String typeName) {
            // On génére les accesseurs.
            currentString += "private " + typeName + " p_" + name + ";\r\n";
            // For name "Speed" and type "float" this emits a backing field p_Speed and a public
            // property Speed wrapping it.
            currentString += "public " + typeName + " " + name + "{ get { return (this.p_" + name + "); } set { this.p_" + name + " = value; } }\r\n";
        }
        public static void EndClass() {
            // On génére le pied de la classe.
            currentString += "}\r\n";

            // On génére le pied du fichier résultant.
            currentString += "}\r\n";
        }
    }
}
