using System;
using System.Windows.Input;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// A command that runs the given action with the command parameter; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> mExecute;

        public RelayCommand(Action<object> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            mExecute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            mExecute(parameter);
        }
    }
}
