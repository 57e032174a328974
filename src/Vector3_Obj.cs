/*
 * A 3D point held as a reference type. Its setters go through the WifObject base's PropertyUpdate,
 * which receives each backing field by ref so the base method writes the field itself.
 */
using System;
using System.Diagnostics;

namespace Zalvevex.WIF
{
    /// <summary>
    /// A 3D point that records a tick whenever one of its components actually changes.
    /// </summary>
    [Serializable()]
    public class Vector3_Obj : WifObject
    {
        double _x;
        double _y;
        double _z;

        public double X
        {
            // DebuggerStepThrough stops the debugger from stepping into these short accessors.
            [DebuggerStepThrough]
            set { PropertyUpdate(ref _x, value); }
            [DebuggerStepThrough]
            get { return _x; }
        }

        public double Y
        {
            [DebuggerStepThrough]
            set { PropertyUpdate(ref _y, value); }
            [DebuggerStepThrough]
            get { return _y; }
        }

        public double Z
        {
            [DebuggerStepThrough]
            set { PropertyUpdate(ref _z, value); }
            [DebuggerStepThrough]
            get { return _z; }
        }
    }
}
