/*
 * Wraps a string as a serializable WifObject, sending edits through the base class's
 * PropertyUpdate and offering cloning, hashing and a debugger display.
 */
using System;
using System.Diagnostics;

namespace Zalvevex.WIF
{
    [Serializable]
    [DebuggerDisplay("{DbgStr}")]
    public class StringObj : WifObject
    {
        private string _value;

        [DebuggerStepThrough]
        public StringObj(string value)
        {
            _value = value;
        }

        [DebuggerStepThrough]
        public StringObj(StringObj StringObj)
        {
            _value = StringObj._value;
        }

        [DebuggerStepThrough]
        public StringObj()
        {
            _value = "";
        }

        [DebuggerStepThrough]
        public StringObj Clone() => new StringObj(_value);

        public string Value
        {
            [DebuggerStepThrough]
            get => _value;
            [DebuggerStepThrough]
            set => PropertyUpdate(ref _value, value);
        }

        [DebuggerStepThrough]
        public override string ToString() => "\"" + _value + "\"" + " @" + LastUpdateTicks + " ID=" + GuidHex;

        public string DbgStr
        {
            [DebuggerStepThrough]
            get => ToString();
        }

        [DebuggerStepThrough]
        public int DataHash() => _value.DataHash();
    }
}
