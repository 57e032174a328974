/*
 * Helpers for BinaryFormatter or SoapFormatter serialization: to and from files (gzip-compressed
 * when the extension is .gz), streams, byte arrays, and line-broken base64 of deflated bytes. They
 * also support hand-written ISerializable code. SerializeObjectFields writes a version number,
 * associated data and GUID for types whose direct base is WifObject or WifObjectMarshalByRef, then
 * every serializable instance field by name. DeserializeObjectFields reads the same key names back
 * and reports which fields had no stored value and which stored values matched no field. Both
 * sides use SerializableClassFields for the field list, so the list must match on both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Reflection;
using Zalvevex.WIF;
using System.Collections;

namespace Zalvevex.WIF
{
    public static class Serialization
    {
        // still useful for network, cache, or other cross-platform storages
        // not good for archiving - very slow and brittle (subject to changes in versions). use XmlSerializer instead if really needed.
        public static void SaveToFile(Object o, String filePath, bool UseSoapFormatter = false)
        {
            // ensure directory exists before creating file.
            string dir = Path.GetDirectoryName(filePath);
            // An empty directory part, as in a bare file name, means the current directory, so
            // nothing is created.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // File.Create replaces any existing file at this path.
            using (Stream ToStream = File.Create(filePath))
            {
                // if the file is zipped, save the file compressed
                if (Path.GetExtension(filePath).ToLower() == ".gz")
                {
                    // serialize memory
                    using (MemoryStream MemoryStreamSerialized = new MemoryStream())
                    {
                        // The object is serialized into memory first so the whole result can be
                        // passed through gzip in one write.
                        if (UseSoapFormatter)
                            new SoapFormatter().Serialize(MemoryStreamSerialized, o);
                        else
                            new BinaryFormatter().Serialize(MemoryStreamSerialized, o);
                        // compress memory to disk
                        using (MemoryStream MemoryStreamCompressed = new MemoryStream())
                        {
                            // leaveOpen is true so MemoryStreamCompressed remains usable after the
                            // gzip stream is closed. Closing that stream flushes the final
                            // compressed block, which must happen before the bytes are copied out.
                            using (GZipStream z = new GZipStream(MemoryStreamCompressed, CompressionMode.Compress, true))
                            {
                                // GetBuffer can be longer than the data, so Length limits the
                                // write to the bytes actually serialized.
                                z.Write(MemoryStreamSerialized.GetBuffer(), 0, (Int32)MemoryStreamSerialized.Length);
                                z.Close();
                            }
                            // Copies the entire compressed content to the file stream.
                            MemoryStreamCompressed.WriteTo(ToStream);
                            MemoryStreamCompressed.Close();
                        }
                    }
                }
                else // save the file in it's native binary/soap format
                {
                    // Any extension other than .gz, compared case-insensitively through ToLower,
                    // is written uncompressed.
                    if (UseSoapFormatter)
                        new SoapFormatter().Serialize(ToStream, o);
                    else
                        new BinaryFormatter().Serialize(ToStream, o);
                }
                ToStream.Flush();
                ToStream.Close();
            }
        }

        /// <summary>
        /// SaveToStream & LoadFromStream methods are designed to allow streaming across a network (in lieu of a file)
        /// </summary>

        /// <param name="o">any serializable object</param>
        /// <param name="stream">a stream object (Sockets, or Servers can return stream objects)</param>
        public static void SaveToStream(object o, Stream stream)
        {
            BinaryFormatter BF = new BinaryFormatter();
            // Writes one object graph at the stream's current position; the stream is left open
            // and stays owned by the caller.
            BF.Serialize(stream, o);
            stream.Flush();
        }

        /// <param name="stream">reads a serialized object from a stream</param>
        /// <returns>returns an object</returns>
        public static object LoadFromStream(Stream stream)
        {
            BinaryFormatter BF = new BinaryFormatter();
            // Reads one object graph from the current position and leaves the stream open; the
            // data must have been written with BinaryFormatter, as SaveToStream does.
            return BF.Deserialize(stream);
        }

        /// <summary>
        /// Use byte arrays to de/serialize when sending and reading from SQL datatypes (very atypical use)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] SerializeToByteArray(Object obj)
        {
            // Defaults to BinaryFormatter.
            return SerializeToByteArray(obj, false);
        }
        public static byte[] SerializeToByteArray(Object obj, bool UseSoapFormatter)
        {
            MemoryStream stream = new MemoryStream();
            if (UseSoapFormatter)
            {
                SoapFormatter formatter = new SoapFormatter();
                formatter.Serialize(stream, obj);
            }
            else
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
            }
            stream.Flush();
            // ToArray returns only the bytes written, not the stream's spare capacity.
            byte[] ArrayBytes = stream.ToArray();
            stream.Close();
            return ArrayBytes;
        }

        public static Object DeserializeFromByteArray(byte[] buffer)
        {
            return DeserializeFromByteArray(buffer, false);
        }

        /// <summary>
        /// Deserializes length bytes starting at startIndex; a range beyond the buffer makes
        /// Array.Copy throw an ArgumentException.
        /// </summary>
        public static Object DeserializeFromByteArray(byte[] buffer, int startIndex, int length)
        {
            byte[] subarray = new byte[length];
            Array.Copy(buffer, startIndex, subarray, 0, length);
            return DeserializeFromByteArray(subarray, false);
        }

        /// <summary>
        /// The formatter chosen here must be the one that produced the bytes; the two formats
        /// cannot read each other.
        /// </summary>
        public static Object DeserializeFromByteArray(byte[] buffer, bool UseSoapFormatter)
        {
            Object o = null;
            MemoryStream stream = new MemoryStream(buffer);
            if (UseSoapFormatter)
            {
                SoapFormatter formatter = new SoapFormatter();
                o = formatter.Deserialize(stream);
            }
            else
            {
                BinaryFormatter formatter = new BinaryFormatter();
                o = formatter.Deserialize(stream);
            }
            stream.Close();
            return o;
        }
        public static Object DeserializeFromGzippedByteArray(byte[] GzippedBuffer)
        {
            MemoryStream GzippedBufferMemoryStream = new MemoryStream(GzippedBuffer);
            MemoryStream DeGzippedBufferMemoryStream = new MemoryStream();
            GZipStream z = new GZipStream(GzippedBufferMemoryStream, CompressionMode.Decompress);
            byte[] readBuff = new byte[10000];
            int i = 0;
            // Decompresses in 10000-byte chunks until Read returns 0, then deserializes with
            // BinaryFormatter only.
            while ((i = z.Read(readBuff, 0, readBuff.Length)) != 0)
                DeGzippedBufferMemoryStream.Write(readBuff, 0, i);
            z.Close();
            return DeserializeFromByteArray(DeGzippedBufferMemoryStream.ToArray());
        }

        /// <summary>
        /// Load and Save functions - serialize/deserialize to/from a file and MemoryStream
        /// </summary>
        public static Object LoadFromFile(String filePath, bool UseSoapFormatter = false)
        {
            // A missing file yields null instead of an exception, the same result as a file
            // holding a serialized null.
            if (!File.Exists(filePath)) return null;

            Object o = null;
            using (Stream FromStream = File.OpenRead(filePath))
            {
                // check if we need to decompress gzip
                if (Path.GetExtension(filePath).ToLower() == ".gz")
                {
                    // Despite the name, this stream receives the decompressed bytes, which are
                    // then deserialized.
                    MemoryStream FromStreamCompressed = new MemoryStream();
                    GZipStream GZ = new GZipStream(FromStream, CompressionMode.Decompress);
                    byte[] readBuff = new byte[10000];
                    int i = 0;
                    while ((i = GZ.Read(readBuff, 0, readBuff.Length)) != 0)
                        FromStreamCompressed.Write(readBuff, 0, i);
                    GZ.Close();
                    // Writing leaves the position at the end; without the rewind, Deserialize
                    // would start at the end of the data and fail.
                    FromStreamCompressed.Position = 0; // rewind 

                    try
                    {
                        if (UseSoapFormatter)
                            o = new SoapFormatter().Deserialize(FromStreamCompressed);
                        else
                            o = new BinaryFormatter().Deserialize(FromStreamCompressed);
                    }
                    catch (Exception ExceptionObj)
                    {
                        // Closes the in-memory copy before passing the exception on to the caller.
                        FromStreamCompressed.Close(); throw ExceptionObj;
                    }
                    FromStreamCompressed.Close();
                }
                else // open DIRECTLY in native format
                {
                    try
                    {
                        if (UseSoapFormatter)
                            o = new SoapFormatter().Deserialize(FromStream);
                        else
                            o = new BinaryFormatter().Deserialize(FromStream);
                    }
                    catch (Exception ExceptionObj)
                    {
                        throw ExceptionObj;
                    }
                }
                FromStream.Close();
            }
            return o;
        }

        /// <summary>
        /// get all serializable fields (those without the NonSerialized attribute), excluding all event-associated fields
        /// </summary>
        /// <param name="clsType"></param>
        /// <returns>List<FieldInfo></returns>
        public static List<FieldInfo> SerializableClassFields(Type clsType)
        {
            // Fields come from GetFields with public, non-public and instance flags, so private
            // fields declared on base classes are not included.
            List<FieldInfo> SerializableFields = new List<FieldInfo>();

            // if the class has events!
            FieldInfo[] FI = clsType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // GetEvents with no flags returns public events only.
            EventInfo[] FIE = clsType.GetEvents();
            if (FIE.Length > 0)
            {
                // make a hashtable of the events, under the field names of VB ("<event>Event") and C# ("<event>")
                Hashtable HashEvent = new Hashtable();
                foreach (EventInfo theEvent in FIE)
                {
                    // Only the keys are used. Both the VB backing-field name ("<event>Event") and
                    // the C# one ("<event>") are entered, so delegate fields holding subscribers
                    // are left out of serialization.
                    HashEvent[theEvent.Name + "Event"] = null;
                    HashEvent[theEvent.Name] = null;
                }
                // create a list of fields excluding the events
                foreach (FieldInfo F in FI)
                    if (!F.IsNotSerialized && !HashEvent.ContainsKey(F.Name))
                        SerializableFields.Add(F);
            }
            else
            {
                // return all serializable fields
                foreach (FieldInfo F in FI)
                    if (!F.IsNotSerialized)
                        SerializableFields.Add(F);
            }

            return SerializableFields;
        }

        /// <summary>
        /// Serialize and Deserialize functions (note multi-generation versioning and deriving isn't yet supported completely - derived classes can't modify the serialized info set) 
        /// </summary>
        public static void SerializeObjectFields(object o,
              SerializationInfo info, StreamingContext context, int SerializationVersion)
        {
            // The version, associated data and GUID are added before the fields;
            // SerializationInfo.AddValue throws on a duplicate name, so a field named like one of
            // those keys cannot be stored.
            SerializeWifObjectMembersToStream(o, info, context, SerializationVersion);

            List<FieldInfo> SerializableFields = SerializableClassFields(o.GetType());
            foreach (FieldInfo F in SerializableFields)
                info.AddValue(F.Name, F.GetValue(o));
        }

        public static void SerializeWifObjectMembersToStream(object o,
              SerializationInfo info, StreamingContext context, int SerializationVersion)
        {
            info.AddValue("_SerializationVersion", SerializationVersion);
            // Only an exact base type of WifObject or WifObjectMarshalByRef qualifies; a class two
            // levels below either one gets only the version key.
            if ((o.GetType().BaseType == typeof(WifObject) || o.GetType().BaseType == typeof(WifObjectMarshalByRef)))
            {
                Dictionary<string, object> AssociatedData;
                if (o.GetType().BaseType == typeof(WifObject))
                {
                    AssociatedData = ((WifObject)o).AssociatedData;
                }
                else
                {
                    AssociatedData = ((WifObjectMarshalByRef)o).AssociatedData;
                }

                // Each entry i is stored as three keys, e.g. entry 0 as "_ADkey_0", "_ADvalType_0"
                // and "_ADval_0", and "_AD_count" tells the reader how many to expect.
                info.AddValue("_AD_count", AssociatedData.Count, typeof(int));
                if (AssociatedData.Count > 0)
                {
                    int i = 0;
                    foreach (KeyValuePair<string, object> KV in AssociatedData)
                    {
                        info.AddValue("_ADkey_" + i, KV.Key);
                        if (KV.Value != null)
                            info.AddValue("_ADvalType_" + i, KV.Value.GetType());
                        else // no type
                            info.AddValue("_ADvalType_" + i, typeof(Object));

                        info.AddValue("_ADval_" + i, KV.Value);
                        i++;
                    }
                }

                if (o.GetType().BaseType == typeof(WifObject))
                    info.AddValue("GuidHex", ((WifObject)o).GuidHex, typeof(String));
                else
                    info.AddValue("GuidHex", ((WifObjectMarshalByRef)o).GuidHex, typeof(String));
            }
        }

        public static void DeserializeObjectFields(object o, 
                SerializationInfo info, StreamingContext context, out int outSerializedVersion,
                Dictionary<string, object> outUnrestoredObjectFields, 
                Dictionary<string, object> outUnassignedDeserializedFields)
        {
            // The version stays 0 when the data holds no "_SerializationVersion" key.
            outSerializedVersion = 0;

            if (outUnrestoredObjectFields != null)
                outUnrestoredObjectFields.Clear();
            if (outUnassignedDeserializedFields != null)
            {
                outUnassignedDeserializedFields.Clear();
                SerializationInfoEnumerator infoEnum = info.GetEnumerator();
                while (infoEnum.MoveNext())
                {
                    // Associated-data keys are bookkeeping and are left out of the unassigned set,
                    // along with the version and GUID keys removed below; a field whose name
                    // starts with "_AD" is left out in the same way.
                    if (infoEnum.Name.Length >= 3 && infoEnum.Name.Substring(0, 3) == "_AD")
                        continue;
                    outUnassignedDeserializedFields[infoEnum.Name] = infoEnum.Value;
                }
                if (outUnassignedDeserializedFields.ContainsKey("_SerializationVersion"))
                    outUnassignedDeserializedFields.Remove("_SerializationVersion");
                outUnassignedDeserializedFields.Remove("GuidHex");
            }

            // GetValue throws SerializationException for a missing name; swallowing it lets data
            // without a version load as version 0.
            try { outSerializedVersion = (int)info.GetValue("_SerializationVersion", typeof(int)); }
            catch (SerializationException) { }

            // de-serailize the associated data into the list, if an object
            if ((o.GetType().BaseType == typeof(WifObject) || o.GetType().BaseType == typeof(WifObjectMarshalByRef)))
            {
                // If "_AD_count" is missing, both the associated data and the GUID are skipped. If
                // a later key is missing, entries read before it have already been set.
                try
                {
                    int count = (Int32)info.GetValue("_AD_count", typeof(int));
                    for (int i = 0; i < count; i++)
                    {
                        String key = info.GetValue("_ADkey_" + i, typeof(String)).ToString();
                        Type type = (Type)info.GetValue("_ADvalType_" + i, typeof(Type));
                        // Reads the value as the type recorded by
                        // SerializeWifObjectMembersToStream.
                        object value = info.GetValue("_ADval_" + i, type);
                        if (o.GetType().BaseType == typeof(WifObject))
                            ((WifObject)o).AssociatedDataSet(key, value);
                        else
                            ((WifObjectMarshalByRef)o).AssociatedDataSet(key, value);
                    }

                    if (o.GetType().BaseType == typeof(WifObject))
                        ((WifObject)o).GuidHex = info.GetValue("GuidHex", typeof(String)).ToString();
                    else
                        ((WifObjectMarshalByRef)o).GuidHex = info.GetValue("GuidHex", typeof(String)).ToString();
                }
                catch (SerializationException) { }
            }

            // get the field info and set it to the dictionary values
            List<FieldInfo> SerializableFields = SerializableClassFields(o.GetType());
            foreach (FieldInfo F in SerializableFields)
                try
                {
                    if (F.IsNotSerialized)
                        continue;
                    // A field with no stored value throws SerializationException here and keeps
                    // its current value, which is then reported in outUnrestoredObjectFields.
                    F.SetValue(o, info.GetValue(F.Name, F.FieldType));
                    // Removing each assigned name leaves only the stored values that matched no
                    // field.
                    if (outUnassignedDeserializedFields != null && outUnassignedDeserializedFields.ContainsKey(F.Name))
                        outUnassignedDeserializedFields.Remove(F.Name);
                }
                catch (SerializationException)
                {
                    if (outUnrestoredObjectFields != null)
                        outUnrestoredObjectFields[F.Name] = F.GetValue(o);
                }
        }

        public static void CopySerializeableFields(object FromObject, object ToObject)
        {
            // The field list comes from ToObject's type, so FromObject must be of that type or
            // derived from it, or FieldInfo.GetValue throws. Reference-type fields end up sharing
            // the same objects; nothing is cloned.
            List<FieldInfo> SerializableFields = SerializableClassFields(ToObject.GetType());

            foreach (FieldInfo F in SerializableFields)
                F.SetValue(ToObject, F.GetValue(FromObject));
        }

        /// <summary>
        /// Use byte arrays to de/serialize when sending and reading from SQL datatypes (very atypical use)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static String[] SerializeToBase64(object obj)
        {
            BinaryFormatter BF = new BinaryFormatter();
            MemoryStream MS_bin = new MemoryStream();
            BF.Serialize(MS_bin, obj);

            MemoryStream MS_gz = new MemoryStream();
            // Raw deflate with leaveOpen true, so closing GZ flushes the compressed data into
            // MS_gz without disposing it.
            DeflateStream GZ = new DeflateStream(MS_gz, CompressionMode.Compress, true);
            GZ.Write(MS_bin.ToArray(), 0, (Int32)MS_bin.Length);
            GZ.Close();
            MS_bin.Close();
            MS_gz.Close();

            // MemoryStream.ToArray still works after Close. InsertLineBreaks breaks the text every
            // 76 characters with "\r\n", so splitting on '\r' leaves a leading '\n' on every line
            // after the first. The Trim calls below remove it, and FromBase64String ignores it.
            return Convert.ToBase64String(MS_gz.ToArray(), Base64FormattingOptions.InsertLineBreaks).Split('\r');
        }

        public static void PrintBase64ToLog(String[] base64)
        {
            foreach (String line in base64)
                Log.Info("s += \"" + line.Trim() + "\"");
        }
        public static String CompactBase64Array(String[] base64)
        {
            String s = "";
            foreach (String line in base64)
                s += line.Trim();
            return s;
        }

        public static Object DeSerializeFromBase64(String[] base64)
        {
            // Lines are joined without trimming; the line-break characters left from the split are
            // whitespace, which FromBase64String skips.
            return DeSerializeFromBase64(String.Concat(base64));
        }

        public static Object DeSerializeFromBase64(String base64)
        {
            MemoryStream MS_gz = new MemoryStream(Convert.FromBase64String(base64));
              // Decompresses the raw deflate data produced by SerializeToBase64 while
              // BinaryFormatter reads from it.
              DeflateStream GZ = new DeflateStream(MS_gz, CompressionMode.Decompress);
            BinaryFormatter BF = new BinaryFormatter();
            Object obj = BF.Deserialize(GZ);
            MS_gz.Close();
            GZ.Close();
            return obj;
        }

        public static Int32 HashFromSerializedByteStream(Object obj)
        {
            BinaryFormatter BF = new BinaryFormatter();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            BF.Serialize(ms, obj);
            byte[] buffer = ms.ToArray();
            Int32 hash = 3; // Any is OK, but it must be deterministic
            for (Int32 i = 0; i < buffer.Length; i++)
                hash ^= buffer[i] << ((i % 4) * 8); // endian free
            return hash;
        }

    }
}
