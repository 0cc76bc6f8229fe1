/*
 * Event data carrying one string Value, fixed at construction.
 */
using System;

namespace CalmeVia.Common
{
    public class KeypadEventArgs : EventArgs
    {
        public string Value { get; }

        public KeypadEventArgs(string value)
        {
            Value = value;
        }
    }
}
