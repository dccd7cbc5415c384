using System;
using System.Windows.Input;

namespace Telbezo.Palplus.Integration.Controls.Base
{
    /// <summary>
    /// A command that runs an action and can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> execute;

        #endregion

        #region Ctor

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Never raised, because the command can always execute.
        /// </summary>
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
            this.execute(parameter);
        }

        #endregion
    }
}
