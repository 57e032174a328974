/*
 * Wraps a single double in a WifObject; setting Value goes through PropertyUpdate, so only a
 * differing number advances the update stamp. Clone and the copy constructor carry over the number
 * but not the stamp, GUID or associated data.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;
using System.Diagnostics;
using Zalvevex.WIF;

namespace Zalvevex.WIF
{
    [Serializable()]
    [DebuggerDisplay("{DbgStr}")]
    public class F64Obj : WifObject
    {
        double _value;

        [DebuggerStepThrough]
        public F64Obj(double value)
        {
            _value = value;
        }

        [DebuggerStepThrough]
        public F64Obj(F64Obj F64Obj)
        {
            _value = F64Obj._value;
        }

        [DebuggerStepThrough]
        public F64Obj()
        {
            _value = 0;
        }

        [DebuggerStepThrough]
        public F64Obj Clone()
        {
            return new F64Obj(_value);
        }

        public double Value
        {
            [DebuggerStepThrough]
            set
            {
                // The comparison behind this call uses double ==, so writing NaN over NaN counts
                // as a change every time, while 0.0 and -0.0 compare equal and do not.
                PropertyUpdate(ref _value, value);
            }
            [DebuggerStepThrough]
            get
            {
                return _value;
            }
        }
        
        [DebuggerStepThrough]
        public override string ToString()
        {
            return _value.NumberToSignificantDigitString(4, 0, true) + " @" + LastUpdateTicks + " ID=" + GuidHex;
        }

        public string DbgStr
        {
            [DebuggerStepThrough]
            get { return ToString(); }
        }

        [DebuggerStepThrough]
        public int DataHash()
        {
            return _value.DataHash();
        }
    }
}
