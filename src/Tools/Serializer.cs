/*
 * Converts objects to and from binary bytes for network messages, and to and from XML strings and
 * files. Binary reading goes through RestrictedBinder, which only resolves types from this
 * assembly, common primitive and value types, arrays of allowed types, and List or Nullable of
 * allowed types. Any other type makes Deserialize throw. The XML methods need the expected type
 * passed in, and SerialiseToFile replaces any existing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace SimServerApp.Tools
{
    public class Serializer
    {

        /// <summary>
        /// Rebuilds an object from bytes made by ObjectToByteArray. A type name in the stream that
        /// the binder rejects raises SerializationException. A null array throws when its Length is
        /// read.
        /// </summary>
        public static object ByteArrayToObject(byte[] arrBytes)
        {
            MemoryStream memStream = new MemoryStream();
            BinaryFormatter binForm = new BinaryFormatter();
            // The binder must be set before Deserialize, because Deserialize asks it to resolve
            // the type names read from the stream.
            binForm.Binder = new RestrictedBinder();
            memStream.Write(arrBytes, 0, arrBytes.Length);
            memStream.Seek(0, SeekOrigin.Begin);
            object obj = binForm.Deserialize(memStream);

            return obj;
        }
        /// <summary>
        /// A null object gives a null array rather than an exception. Serializing does not use the
        /// binder.
        /// </summary>
        public static byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// obj must not be null, because its runtime type chooses the XmlSerializer.
        /// </summary>
        public static string SerialiseToString(object obj)
        {
            var xmlSerializer = new XmlSerializer(obj.GetType());
            using (var textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, obj);
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// The text must hold XML for the given type, otherwise XmlSerializer throws
        /// InvalidOperationException.
        /// </summary>
        public static object DeSerialiseFromString(Type type, string text)
        {
            var xmlSerializer = new XmlSerializer(type);
            using (TextReader reader = new StringReader(text))
            {
                object info = xmlSerializer.Deserialize(reader);
                return info;
            }
        }

        public static void SerialiseToFile(object obj, string path)
        {
            // A null object is written as a nil element, which reads back as no object.
            var xmlSerializer = new XmlSerializer(obj == null ? typeof(object) : obj.GetType());
            // The old file is deleted first. The writer opens in append mode, so without this step
            // a second XML document would be added after the old one.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            using (TextWriter writer = new StreamWriter(path, true))
            {
                xmlSerializer.Serialize(writer, obj);
            }
        }

        public static object DeSerialiseFromfile(Type type, string path)
        {
            var xmlSerializer = new XmlSerializer(type);

            // The second argument tells StreamReader to detect the encoding from a byte-order
            // mark, if one is present.
            using (TextReader reader = new StreamReader(path, true))
            {
                var info = xmlSerializer.Deserialize(reader);
                return info;
            }
        }

        /// <summary>
        /// Resolves type names during binary deserialization and throws for any type that IsAllowed
        /// rejects. For example, List&lt;SimForServer&gt; is accepted because List&lt;&gt; is
        /// allowed and SimForServer is in this assembly.
        /// </summary>
        private sealed class RestrictedBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Joining the names builds an assembly-qualified name. Passing false makes an
                // unknown type return null, which is rejected, instead of throwing a different
                // exception.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type not allowed: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// The checks run in order and the first match decides. Arrays are judged by their
            /// element type, so int[][] reduces to int and is allowed. Delegates are refused even
            /// when declared in this assembly, because that test comes before the assembly test.
            /// Any other generic type, such as Dictionary&lt;,&gt;, falls through to false.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (typeof(Delegate).IsAssignableFrom(type))
                    return false;
                if (type.Assembly == typeof(Serializer).Assembly)
                    return true;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
                    return true;
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    // Only List<T> and Nullable<T> are allowed, and only when every type argument
                    // passes the same checks.
                    if (definition == typeof(List<>) || definition == typeof(Nullable<>))
                    {
                        foreach (Type argument in type.GetGenericArguments())
                        {
                            if (!IsAllowed(argument))
                                return false;
                        }
                        return true;
                    }
                }
                return false;
            }
        }
    }

}
