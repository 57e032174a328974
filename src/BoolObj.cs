/*
 * Wraps a single bool in a WifObject so that changes made through IsTrue refresh the shared update
 * stamp. The constructors and Clone copy only the value, so each new instance gets its own stamp
 * and GUID.
 */
using System;
using System.Runtime.Serialization.Formatters.Soap;
using System.Diagnostics;
using Zalvevex.WIF;

namespace Zalvevex.WIF
{
    [Serializable()]
    [DebuggerDisplay("{DbgStr}")]
    public class BoolObj : WifObject
    {
        bool _isTrue;

        [DebuggerStepThrough]
        public BoolObj(bool isTrue)
        {
            _isTrue = isTrue;
        }

        [DebuggerStepThrough]
        public BoolObj(BoolObj boolObj)
        {
            _isTrue = boolObj._isTrue;
        }

        [DebuggerStepThrough]
        public BoolObj()
        { }

        [DebuggerStepThrough]
        public BoolObj Clone()
        {
            return new BoolObj(_isTrue);
        }

        public bool IsTrue
        {
            [DebuggerStepThrough]
            set
            {
                // PropertyUpdate refreshes the stamp only when the value differs, so assigning the
                // current value leaves LastUpdateTicks unchanged.
                PropertyUpdate(ref _isTrue, value);
            }
            [DebuggerStepThrough]
            get
            {
                return _isTrue;
            }
        }
        
        [DebuggerStepThrough]
        public override string ToString()
        {
            // Reading LastUpdateTicks and GuidHex here can assign a stamp or create a GUID if the
            // object has none yet.
            return (IsTrue ?  "true" :  "false") + " @" + LastUpdateTicks + " ID=" + GuidHex;
        }

        public string DbgStr
        {
            [DebuggerStepThrough]
            get { return ToString(); }
        }

        [DebuggerStepThrough]
        public int DataHash()
        {
            return _isTrue.DataHash();
        }
    }
}
