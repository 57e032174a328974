/*
 * Complex arithmetic on a mutable value struct: each operator builds a new value from the
 * components, and ToString prints them in invariant culture.
 */
using System;
using System.Globalization;

namespace Zalvevex.WIF
{
    /// <summary>
    /// A mutable complex number; the fields can be set in place inside an array.
    /// </summary>
    [Serializable]
    public struct Complex
    {
        public double Re;
        public double Im;

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.Re + b.Re, a.Im + b.Im);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.Re - b.Re, a.Im - b.Im);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            // (a+bi)(c+di) = (ac-bd) + (ad+bc)i; for example (1+2i)(3+4i) gives 3-8 = -5 and 4+6 =
            // 10, so -5+10i.
            return new Complex(a.Re * b.Re - a.Im * b.Im, a.Re * b.Im + a.Im * b.Re);
        }

        public static Complex operator *(double f, Complex a)
        {
            return new Complex(f * a.Re, f * a.Im);
        }

        public static Complex operator /(Complex a, double f)
        {
            return new Complex(a.Re / f, a.Im / f);
        }

        /// <summary>
        /// Division by zero gives NaN or infinite components.
        /// </summary>
        public static Complex operator /(Complex a, Complex b)
        {
            // d is the squared magnitude of b, and multiplying by b's conjugate then dividing by d
            // gives the quotient: (1+2i)/(3+4i) has d = 25, real (3+8)/25 = 0.44, imaginary
            // (6-4)/25 = 0.08.
            double d = b.Re * b.Re + b.Im * b.Im;
            return new Complex((a.Re * b.Re + a.Im * b.Im) / d, (a.Im * b.Re - a.Re * b.Im) / d);
        }

        public override string ToString()
        {
            // The sign is written as a separator with the magnitude of Im after it, so (1, -2)
            // reads "1 - 2i"; a negative zero Im is not below zero and prints with " + ".
            return Re.ToString(CultureInfo.InvariantCulture) + (Im < 0 ? " - " : " + ") + Math.Abs(Im).ToString(CultureInfo.InvariantCulture) + "i";
        }
    }
}
