/*
 * Produces AsyncResult values for a signature, either by starting a subclass-supplied bootstrapper
 * or by deserializing a result saved by an earlier run. When Folder is set, the first lookup
 * deletes everything in Folder except the current Version subfolder, then loads the saved Record
 * files from that subfolder into the shared Records list, which is locked on every access. Each
 * bootstrapped result is written to disk when it completes, and later lookups find its Record by
 * signature prefix. If a saved result cannot be read, the deserializer falls back to bootstrapping
 * with the same input and signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Zalvevex.WIF;

namespace Zalvevex.WIF
{
    public abstract class AsyncResultFactory<TSource, TResult>
    {
        #region Abstract section

        protected abstract BaseBootstrapper NewBootstrapper();
        protected abstract string Folder { get; }
        protected abstract List<Record> Records { get; }

        /// <summary>
        /// Each part of the type's full name becomes a nested directory, with nested-type '+'
        /// treated like '.'. For example, root "r" and type "A.B+C" give r/A/B/C.
        /// </summary>
        protected static string SuggestedFolder(string root, Type type)
        {
            return type.FullName.Replace('+', '.').Split('.').Aggregate(root, Path.Combine);
        }
        protected string SuggestedFolder(string root)
        {
            return SuggestedFolder(root, GetType());
        }

        protected static void RestoreAll(string path, ICollection<Record> ledger)
        {
            if (!Directory.Exists(path)) return;
            var deserializer = new BinaryFormatter();
            // Only files ending in Record.Suffix are read, so the result files that sit beside
            // them are skipped. A file that fails to deserialize is deleted and logged instead of
            // stopping the scan.
            foreach (var file in Directory.GetFiles(path, "*" + Record.Suffix))
            {
                var stream = File.Open(file, FileMode.Open, FileAccess.Read);
                try
                {
                    var rec = (Record)deserializer.Deserialize(stream);
                    stream.Close();
                    ledger.Add(rec);
                }
                catch (Exception e)
                {
                    stream.Close();
                    File.Delete(file);
                    Log.Warning("Deserialization exception: " + e + "\n" +
                        "\tfile:  " + file);
                }
            }
        }
        protected virtual void Save(Record record, string path, string suffix, TResult result)
        {
            // A null or empty path disables persistence for this call.
            if (string.IsNullOrEmpty(path)) return;
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            // The result file is written before its record file, so a record file that RestoreAll
            // finds was only created after its result file was written.
            SaveResult(record, path, suffix, result);
            var serializer = new BinaryFormatter();
            var stream = File.Create(Path.Combine(path, record.Name + suffix + Record.Suffix));
            serializer.Serialize(stream, record);
            stream.Close();
        }
        protected virtual void SaveResult(Record record, string path, string suffix, TResult result)
        {
            var serializer = new BinaryFormatter();
            using (var stream = File.Create(Path.Combine(path, record.Name + suffix)))
                serializer.Serialize(stream, result);
        }
        /// <summary>
        /// Loads the records lazily through Init. It returns the last record whose stored Signature
        /// starts with the argument. Because stored signatures end in "#" plus a GUID, both the
        /// caller's full signature and any shorter prefix of it match.
        /// </summary>
        private Record GetRecord(string signature)
        {
            Init();
            Record ret = null; // candidate
            lock (Records)
                foreach (var record in Records)
                    if (record.Signature.StartsWith(signature))
                        ret = record;
            return ret;
        }

        #endregion

        #region Virtuals

        protected virtual BaseDeserializer NewDeserializer(){ return new BaseDeserializer();}
        protected virtual string Suffix { get { return string.Empty; } }
        protected virtual string Version { get { return "1"; } }
        #endregion

        #region Filesystem layout

        /// <summary>
        /// With Folder "f" and Version "1" this is f/1. With an empty Version it is Folder itself.
        /// </summary>
        private string VersionedFolder { get { return !string.IsNullOrEmpty(Version) ? Path.Combine(Folder, Version) : Folder; } }

        #endregion

        #region Constructor section

        private bool _initialized = false;

        private void Init()
        {
            // The flag is set before any disk work, so Init runs its body once even if Folder is
            // empty.
            if (_initialized) return;
            _initialized = true;
            // NOTE! If the Folder == null then this class works just
            // as an asynchronous factory. If the Folder is set the
            // class will persist objects between program sessions.

            if (string.IsNullOrEmpty(Folder)) return;
            CleanRecords();
            RestoreAll(VersionedFolder, Records);

        }
        /// <summary>
        /// Deletes loose files in Folder and every subfolder except Folder/Version. With Version
        /// "1", f/0 is removed and f/1 is kept. Nothing is deleted when Version is empty.
        /// </summary>
        private void CleanRecords()
        {
            if (string.IsNullOrEmpty(Version)) return;
            if (!Directory.Exists(Folder)) return;
            foreach (var file in Directory.GetFiles(Folder))
                File.Delete(file);
            var current = Path.Combine(Folder, Version);
            foreach (var folder in Directory.GetDirectories(Folder).Where(v => v != current))
                Directory.Delete(folder, true);
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// The saved copy is used only when a record matches and Folder is non-null. Otherwise a
        /// new bootstrap is started.
        /// </summary>
        public AsyncResult<TResult> GetResult(TSource input, string signature, object owner)
        {
            // Note. <code>signature</code> may be an abbreviation of the actual
            // cached record. It may not match the string representation of the
            // object, it may be in any other unique form.
            return GetRecord(signature) != null && Folder != null ? 
                GetPersistedResult(signature, owner, input) : GetBootstrappedResult(signature, input, owner);
        }
        public virtual AsyncResult<TResult> GetPersistedResult(string signature, object owner)
        {
            // Note. <code>signature</code> may be an abbreviation of the actual
            // cached record. It may not match the string representation of the
            // object, it may be in any other unique form.
            return GetRecord(signature) != null ? GetPersistedResult(signature, owner, default(TSource)) : null;
        }
        #endregion

        #region Internal API

        private AsyncResult<TResult> GetPersistedResult(string signature, object owner, TSource input)
        {
            var record = GetRecord(signature);
            if (record == null) return null;
            // Builds the same path that SaveResult wrote: VersionedFolder, Name and Suffix.
            string file = Path.Combine(VersionedFolder, record.Name + Suffix);
            var deserializer = NewDeserializer();
            deserializer.Owner = owner;
            deserializer.Factory = this;
            // Input and the stored Signature are handed over so that Restore can bootstrap again
            // if the file is unreadable.
            deserializer.Input = input;
            deserializer.Signature = record.Signature;
            return deserializer.Init(file);
        }
        private AsyncResult<TResult> GetBootstrappedResult(string signature, TSource input, object owner)
        {
            // The new record gets a fresh GUID. It is added to Records and saved only when Folder
            // is set.
            var record = new Record(signature);
            var bootstrapper = NewBootstrapper();
            bootstrapper.Owner = owner;
            var started = bootstrapper.Init(record, input);
            if (!string.IsNullOrEmpty(Folder))
            {
                lock (Records) Records.Add(record);
                // A result that has already completed is saved at once. Otherwise it is saved from
                // the completion callback, which may run on another thread.
                if (started.IsCompleted)
                    Save(record, VersionedFolder, Suffix, started.Result);
                else
                    started.CompletedEvent += (ar) => Save(record, VersionedFolder, Suffix, ar.Result);
            }
            return started;
        }

        // Event completion of some probably long and asynchronously started work.
        // But persist result only in case if Folder is set.
        public void Persist(TResult result, string signature)
        {
            // GetRecord is called before the Folder check, so records are loaded even when nothing
            // is persisted. If no record matches, a new one is made as GetBootstrappedResult does.
            var record = GetRecord(signature);
            if (string.IsNullOrEmpty(Folder)) return;
            // A missing record is created and registered so the saved result can be found by later
            // lookups.
            if (record == null)
                lock (Records) Records.Add(record = new Record(signature));
            Save(record, VersionedFolder, Suffix, result);
        }
        public virtual bool IsPersisted(string signature)
        {
            return GetRecord(signature) != null;
        }
        #endregion

        #region Nested classes

        protected abstract class BaseBootstrapper : AsyncResult<TResult>
        {
            public object Owner { get; internal set; }
            public abstract BaseBootstrapper Init(Record record, TSource item);
        }
        
        protected class BaseDeserializer : AsyncResult<TResult>
        {
            public object Owner { get; internal set; }
            public AsyncResultFactory<TSource, TResult> Factory { get; internal set; }
            public TSource Input { get; internal set; }
            public string Signature { get; internal set; }

            #region Virtuals
            protected virtual string Stage { get { return "Deserializing " + typeof(TResult).Name; } }
            #endregion

            #region Init

            public virtual BaseDeserializer Init(string file)
            {
                // Reports progress 0 before returning. The reading, progress 1 and completion then
                // happen on a thread-pool thread.
                ReportProgress(new ProgressEventArgs(Stage, 0){Owner = Owner});
                ThreadPool.QueueUserWorkItem(s =>
                {
                    var ar = Restore(file);
                    ReportProgress(new ProgressEventArgs(Stage, 1){Owner = Owner});
                    // Completes with the SyncResult of whatever Restore returned, which is either
                    // the read value or a fresh bootstrap.
                    Complete(ar.SyncResult);
                });
                return this;
            }
            protected virtual AsyncResult<TResult> Restore(string file)
            {
                try
                {
                    var deserializer = new BinaryFormatter();
                    TResult result;
                    using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                        result = (TResult)deserializer.Deserialize(stream);
                    return new ImmediateResult().Init(result);
                }
                catch (Exception e)
                {
                    // Any failure to open or read the file is logged and then handled by
                    // re-bootstrapping.
                    var mesg = "Deserialization exception: " + e + "\n";
                    mesg +=    "Factory: " + Factory.GetType() + "\n";
                    if (Owner != null) mesg += "Owner: " + Owner.GetType() + "\n";
                    mesg +=    "... attempting to recover by bootstrapping.";
                    Log.Warning(mesg);
                }
                // The stored signature "abc#g1" is passed through. The Record constructor cuts it
                // back to "abc" and appends a new GUID.
                return Factory.GetBootstrappedResult(Signature, Input, Owner);
            }

            /// <summary>
            /// Completes as soon as Init is called, which wraps an already read value as an
            /// AsyncResult.
            /// </summary>
            private class ImmediateResult : AsyncResult<TResult>
            {
                public ImmediateResult Init(TResult result)
                {
                    Complete(result);
                    return this;
                }
            }

            #endregion

            public override string ToString()
            {
                return base.ToString() + (Owner != null ? "(" + Owner.GetType() + ")" : "");
            }
        }

        [Serializable]
        protected class Record
        {
            public readonly string Signature;
            public const string Suffix = ".de";

            /// <summary>
            /// Not serialized, so this is null on any record loaded by RestoreAll.
            /// </summary>
            [NonSerialized] private object _associatedData;
            public string Name
            {
                get
                {
                    // For "abc#" plus a 36-character GUID, len is 40 and pos is 3, which is below
                    // 20, so Name is "abc". For a 50-character signature, pos is 50 and len/2 is
                    // 43, so Name is the GUID.
                    var pos = Signature.IndexOf("#", StringComparison.Ordinal);
                    var len = Signature.Length;
                    return pos >= len / 2 ? Signature.Substring(pos + 1) : Signature.Substring(0, pos);
                }
            }

            public object AssociatedData
            {
                get { return _associatedData; }
                set { _associatedData = value; }
            }

            public Record(string signature)
            {
                var sign = signature;
                // Anything from the first '#' onward is dropped, so signatures taken from existing
                // records do not gather a second suffix.
                if (sign.Contains("#"))
                    sign = sign.Substring(0, sign.IndexOf("#", System.StringComparison.Ordinal));
                Signature = sign + "#" + Guid.NewGuid();
            }
        }
        #endregion
    }
}
