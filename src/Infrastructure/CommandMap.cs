using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// Commands kept by name, so a view binds each one as Commands[Name].
    /// </summary>
    public class CommandMap
    {
        private readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>();

        public ICommand this[string commandName]
        {
            get { return mCommands[commandName]; }
        }

        public void AddCommand(string commandName, Action<object> execute)
        {
            mCommands[commandName] = new RelayCommand(execute);
        }
    }
}
