/*
 * A one-component value struct whose hash mixes X with a fixed constant.
 */
using System;

namespace Zalvevex.WIF
{
    [Serializable]
    public struct Vector2
    {
        public double X;

        public int DataHash()
        {
            return 1149 ^ X.DataHash();
        }
    }
}
