/*
 * Adapts a delegate to a command: Execute passes its parameter straight to the delegate given at
 * construction.
 */
using System;

namespace CalmeVia.Common
{
    public class ActionCommand : CommandBase
    {
        private Action<object> _executeMethod;

        public ActionCommand(Action<object> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public override void Execute(object parameter)
        {
            _executeMethod(parameter);
        }
    }
}
