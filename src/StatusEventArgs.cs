/*
 * Event arguments carrying one status message, with implicit conversions to and from string so a
 * message can be passed or read directly as text.
 */
using System;

namespace Zalvevex.WIF
{
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }

        public static implicit operator StatusEventArgs(string s)
        {
            return new StatusEventArgs(s);
        }
        public static implicit operator string(StatusEventArgs s)
        {
            return s.Message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
