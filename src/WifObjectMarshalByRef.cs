/*
 * Repeats WifObject's change tracking on a MarshalByRefObject base: Updated writes a
 * shared-counter stamp, the lazily created GUID feeds UID, and ModifyUidIfContentsChanged drops
 * the GUID once the stamp has moved past the one recorded at the last UID read. Here Updated is
 * not virtual and writes the field directly, UpdateIfNewer merges in a stamp from elsewhere, and
 * PropertyUpdate has no string overload, so strings use the generic version.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Zalvevex.WIF
{
    [Serializable]
    public class WifObjectMarshalByRef : MarshalByRefObject
    {
        /// <summary>
        /// Ticks at last update
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        long _lastUpdateTicks;

        [NonSerialized]
        [XmlIgnore]
        public bool UpdatedStackTraceEnabled;

        [NonSerialized]
        [XmlIgnore]
        public StackTrace UpdatedStackTrace;

        public virtual long LastUpdateTicks
        {
            get
            {
                // Zero means no stamp yet; the first read assigns one, covering a non-serialized
                // field that came back as zero.
                if (_lastUpdateTicks == 0) // if source came from deserialization
                    Updated();
                return _lastUpdateTicks;
            }
            set { _lastUpdateTicks = value; }
        }

        [DebuggerDisplay("{AdString}")]
        Dictionary<string, Object> _AssociatedData;

        [XmlIgnore]
        [DebuggerDisplay("{AdString}")]
        public Dictionary<string, Object> AssociatedData
        {
            get
            {
                // Created lazily; AssociatedDataGet and AdString read the field and never create
                // it.
                if (_AssociatedData == null)
                    _AssociatedData = new Dictionary<string, object>();
                return _AssociatedData;
            }
            set { _AssociatedData = value; }
        }

        public Object AssociatedDataGet(string Key)
        {
            // A missing key and a stored null both give null.
            if (_AssociatedData == null || (!_AssociatedData.ContainsKey(Key)))
                return null;
            return _AssociatedData[Key];
        }

        /// <summary>
        /// Synonym of AssociatedData[Key]=NewValue;
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="NewValue"></param>
        public void AssociatedDataSet(string Key, Object NewValue)
        {
            if (_AssociatedData == null)
                _AssociatedData = new Dictionary<string, object>();
            _AssociatedData[Key] = NewValue;
        }

        public string AdString
        {
            get
            {
                String s = "";
                if (_AssociatedData == null)
                    return s;
                foreach (var item in _AssociatedData)
                {
                    s += item.Key + ": " + item.Value.ToString() + "\r\n";
                }
                return s;
            }
        }

        string _Guid;
        [NonSerialized]
        [XmlIgnore]
        long _ticksOnGuidSet;

        public string UID
        {
            get
            {
                string guidHex = GuidHex;
                // The first and last 16 hex characters are each parsed as a 64-bit number and
                // appended in decimal, so the UID length depends on the GUID.
                UInt64[] GuidLong = new UInt64[] { Convert.ToUInt64(guidHex.Substring(0, 16), 16), Convert.ToUInt64(guidHex.Substring(guidHex.Length - 16, 16), 16) };
                string uid = WifShared.DicomUidPrefixOfCompany + GuidLong[0].ToString() + GuidLong[1].ToString();
                // Records the raw field, so a stamp still at zero is recorded as zero.
                _ticksOnGuidSet = _lastUpdateTicks;
                return uid;

            }
        }

        public string GuidHex
        {
            get
            {
                // Removing the four hyphens from the 36-character GUID string leaves 32 hex
                // characters; a value of any other length is replaced on the next read.
                if (_Guid == null || _Guid.Length != 32)
                    _Guid = System.Guid.NewGuid().ToString().Replace("-", "");
                return _Guid;
            }
            set { _Guid = value; }
        }

        public void ResetGuid()
        {
            _Guid = null;
        }

        public long TicksOnUidSet
        {
            get { return _ticksOnGuidSet; }
        }

        public void ModifyUidIfContentsChanged()
        {
            // Example: UID read at stamp 12 records 12; after an update moves the stamp to 20, 12
            // < 20 and the GUID is reset.
            if (TicksOnUidSet < LastUpdateTicks)
            {
                ResetGuid();
            }
        }

        public WifObjectMarshalByRef() //constructor
        {
            Updated();
        }

        /// <summary>
        /// Set LastUpdateTicks to Now.
        /// </summary>
        public void Updated()
        {
            // The stack trace is captured only when enabled, and it records the call that last
            // changed the object.
            if (UpdatedStackTraceEnabled)
                UpdatedStackTrace = new System.Diagnostics.StackTrace(true);
            _lastUpdateTicks = WifShared.GlobalAutoIncrementCounter();
        }

        public void UpdateIfNewer(long otherLastUpdateTicks)
        {
            // Passes the current and the given stamp to MathUtils.Max and stores the result
            // directly, so no stack trace is captured and the UID record is left alone.
            _lastUpdateTicks = MathUtils.Max(_lastUpdateTicks, otherLastUpdateTicks);
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Stamp and UID record are not serialized, so both are set here to the same fresh
            // value, leaving no pending change.
            Updated();
            _ticksOnGuidSet = _lastUpdateTicks;
        }

        /// <summary>
        /// Copy Ticks and Ass. Data from the first object to the other
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Target"></param>
        public static void CopyProps(WifObjectMarshalByRef Source, WifObjectMarshalByRef Target)
        {
            // Copies the raw stamp directly, bypassing the lazy assignment in the getter; the
            // target keeps its own GUID.
            Target._lastUpdateTicks = Source._lastUpdateTicks;
            if (Source._AssociatedData == null)
                Target._AssociatedData = null;
            else
            {
                // New dictionary holding the same value references: key changes stay separate, but
                // changes to a shared value show in both objects.
                Target._AssociatedData = new Dictionary<string, Object>();
                foreach (string k in Source._AssociatedData.Keys)
                {
                    Target._AssociatedData.Add(k, Source._AssociatedData[k]);
                }
            }
        }

        /// <summary>
        /// swap AssociatedData between this and THE OTHER object
        /// </summary>
        /// <param name="other"></param>
        public void SwapProps(WifObjectMarshalByRef other)
        {
            // Swaps references, so after the call each object holds the other's dictionary
            // instance itself, not a copy.
            var ad = _AssociatedData;
            _AssociatedData = other._AssociatedData;
            other._AssociatedData = ad;

            var tu = _lastUpdateTicks;
            _lastUpdateTicks = other._lastUpdateTicks;
            other._lastUpdateTicks = tu;

            var tempGuid = other._Guid;
            other._Guid = _Guid; // just the Guid is needed, we can keep the old "_ticksOnGuidSet" since it may have been
            _Guid = tempGuid; // calculated earlier
        }

        /// <summary>
        /// Compare PropVal with NewVal; if they differ the PropVal and LastUpDate properties are updated; if not, nothing is done
        /// </summary>
        /// <param name="PropVal"></param>
        /// <param name="NewVal"></param>
        /// <returns></returns>
        public bool PropertyUpdate(ref double PropVal, double NewVal)
        {
            if (PropVal == NewVal)
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate(ref int PropVal, int NewVal)
        {
            if (PropVal == NewVal)
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate(ref long PropVal, long NewVal)
        {
            if (PropVal == NewVal)
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate(ref bool PropVal, bool NewVal)
        {
            if (PropVal == NewVal)
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate(ref DateTime PropVal, DateTime NewVal)
        {
            if (PropVal == NewVal)
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate<T>(ref T PropVal, T NewVal)
        {
            // Strings take this path here as reference types, so a separate string with the same
            // characters counts as a change; value types are boxed separately and reach the Equals
            // check.
            if ((object)PropVal == (object)NewVal)
                return false;
            if (((object)PropVal) != null && PropVal.GetType().IsValueType && PropVal.Equals(NewVal))
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }
    }
}
