using System;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Raised by a setup page when the underlying model cannot be changed safely.
    /// </summary>
    public class SetupRuleException : Exception
    {
        public SetupRuleException(string message) : base(message)
        {
        }
    }
}
