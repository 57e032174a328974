/*
 * Base class for change tracking: each detected change calls Updated, which stamps the object with
 * a value from a shared counter. A lazily created 32-character hex GUID gives the object an
 * identity and a DICOM-style UID. Reading UID records the current stamp, and
 * ModifyUidIfContentsChanged later compares that record with the stamp to drop the GUID once
 * contents changed. Derived setters assign through the PropertyUpdate overloads, which report
 * whether anything changed, and CopyProps and SwapProps move the stamp, associated data and GUID
 * between instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Diagnostics;

namespace Zalvevex.WIF
{
    [Serializable]
    public class WifObject
    {
        /// <summary>
        /// Ticks at last update
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        long _LastUpdateTicks;

        /// <summary>
        /// Zero is treated as "no stamp yet", so the first read assigns one; this covers instances
        /// whose non-serialized field came back as zero.
        /// </summary>
        public virtual long LastUpdateTicks
        {
            get
            {
                if (_LastUpdateTicks == 0) // if source came from deserialization
                    Updated();
                return _LastUpdateTicks;
            }
            set { _LastUpdateTicks = value; }
        }

        [DebuggerDisplay("{AdString}")]
        Dictionary<string, Object> _AssociatedData;

        [XmlIgnore]
        [DebuggerDisplay("{AdString}")]
        public Dictionary<string, Object> AssociatedData
        {
            // Created on first access, so objects that never attach data carry no dictionary;
            // AssociatedDataGet and AdString read the field directly and never create it.
            get
            {
                if (_AssociatedData == null)
                    _AssociatedData = new Dictionary<string, object>();
                return _AssociatedData;
            }
            set { _AssociatedData = value; }
        }

        public Object AssociatedDataGet(string Key)
        {
            // Returns null both for a missing key and for a key stored with a null value, so the
            // result alone cannot tell the two apart.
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

        [NonSerialized]
        [XmlIgnore]
        public bool UpdatedStackTraceEnabled;

        [NonSerialized]
        [XmlIgnore]
        public StackTrace UpdatedStackTrace;

        public string UID
        {
            get
            {
                string guidHex = GuidHex;
                // Splits the 32 hex characters into the first and last 16, parses each as an
                // unsigned 64-bit number and appends both in decimal with no separator, so the UID
                // length varies with the GUID.
                UInt64[] GuidLong = new UInt64[] { Convert.ToUInt64(guidHex.Substring(0, 16), 16), Convert.ToUInt64(guidHex.Substring(guidHex.Length - 16, 16), 16) };
                string uid = WifShared.DicomUidPrefixOfCompany + GuidLong[0].ToString() + GuidLong[1].ToString();
                // Records the raw field, not the property, so a stamp that is still zero is
                // recorded as zero; ModifyUidIfContentsChanged compares against this value.
                _ticksOnGuidSet = _LastUpdateTicks;
                return uid;

            }
        }

        public string GuidHex
        {
            get
            {
                // Guid.ToString() gives the 36-character hyphenated form, and removing the four
                // hyphens leaves 32 hex characters. A stored value of any other length, including
                // one set through the setter, is replaced by a new GUID on the next read.
                if (_Guid == null || _Guid.Length != 32)
                    _Guid = Guid.NewGuid().ToString().Replace("-","");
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
            // Example: reading UID at stamp 5 records 5; a later property change moves the stamp
            // to 9, so 5 < 9 and the GUID is dropped, and the next GuidHex or UID read makes a new
            // one.
            if (TicksOnUidSet < LastUpdateTicks)
            {
                ResetGuid();
            }
        }

        private string Ordinal
        {
            get
            {
                // Takes the last eight hex characters of the GUID as a short tag for ToString.
                return GuidHex.Substring(GuidHex.Length - "6a7d7af1".Length, "6a7d7af1".Length);
            }
        }

        public override string ToString()
        {
            return base.ToString() + "(" + Ordinal + "@" + LastUpdateTicks + ")";
        }

        public WifObject() //constructor
        {
            // Updated is virtual, so an override in a derived class runs here, before that class's
            // own constructor body.
            Updated();
        }

		/// <summary>
		/// Set LastUpdateTicks to Now.
		/// </summary>
        public virtual void Updated()
        {
            // The stack trace, with file and line info, is captured only when
            // UpdatedStackTraceEnabled is set, and it shows which call last changed the object.
            if (UpdatedStackTraceEnabled)
                UpdatedStackTrace = new StackTrace(true);
            LastUpdateTicks = WifShared.GlobalAutoIncrementCounter();
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // The GUID field is serialized but the stamp and the UID record are not, so both are
            // set here to the same fresh value, leaving ModifyUidIfContentsChanged with no pending
            // change until the next update.
            Updated();
            _ticksOnGuidSet = _LastUpdateTicks;
        }


        /// <summary>
        /// Copy Ticks and Ass. Data from the first object to the other
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Target"></param>
        public static void CopyProps(WifObject Source, WifObject Target)
        {
            // Reads the source's raw field, so a source whose stamp is still zero passes zero on
            // instead of getting a fresh stamp first; the target keeps its own GUID.
            Target.LastUpdateTicks = Source._LastUpdateTicks;
            if (Source._AssociatedData == null)
                Target._AssociatedData = null;
            else
            {
                // A new dictionary with the same keys and the same value references: adding or
                // removing keys later affects only one object, but mutating a shared value shows
                // in both.
                Target._AssociatedData = new Dictionary<string, Object>();
                foreach (string k in Source._AssociatedData.Keys)
                {
                    Target._AssociatedData.Add(k, Source._AssociatedData[k]);
                }
            }
        }


        /// <summary>
        /// swap AssociatedData and LastUpdateTicks between this and THE OTHER object
        /// </summary>
        /// <param name="other"></param>
        public void SwapProps(WifObject other)
        {
            MathUtils.Swap<Dictionary<string, Object>>(ref _AssociatedData, ref other._AssociatedData);
            MathUtils.Swap<long>(ref _LastUpdateTicks, ref other._LastUpdateTicks);
            MathUtils.Swap<string>(ref _Guid, ref other._Guid); // just the Guid is needed, we can keep the old "_ticksOnGuidSet" since it may have been
            // calculated earlier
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

        public bool PropertyUpdate(ref string PropVal, string NewVal)
        {
            // String == compares characters, so an equal but separate string instance is not a
            // change.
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

        public bool PropertyUpdate(ref SpaceMapperSimilarity PropVal, SpaceMapperSimilarity NewVal)
        {
            // Compares references only, so a distinct SpaceMapperSimilarity instance with the same
            // contents still counts as a change.
            if ((object)PropVal == (object)NewVal)
                return false;
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate(ref System.Drawing.Brush PropVal, System.Drawing.Brush NewVal)
        {
            if (PropVal == NewVal)
                return false;
            // Brush == compares references; when both are exactly SolidBrush their colors are
            // compared too, so replacing a brush with a new one of the same color is not a change.
            if (PropVal != null && NewVal != null && PropVal.GetType() == NewVal.GetType() && PropVal.GetType() == typeof(System.Drawing.SolidBrush))
            {
                if (((System.Drawing.SolidBrush)PropVal).Color == ((System.Drawing.SolidBrush)NewVal).Color)
                    return false;
            }
            PropVal = NewVal;
            Updated();
            return true;
        }

        public bool PropertyUpdate<T>(ref T PropVal, T NewVal)
        {
            // Two nulls match here. Value types are boxed separately and never match by reference,
            // so they fall through to Equals below; for reference types, anything but the same
            // instance counts as a change.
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
