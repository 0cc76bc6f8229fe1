/*
 * Base for ICommand implementations: CanExecute defaults to true, Execute must be supplied, and
 * subclasses call OnCanExecuteChanged so that bound controls query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace CalmeVia.Common
{
    public abstract class CommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public abstract void Execute(object parameter);

        protected void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
