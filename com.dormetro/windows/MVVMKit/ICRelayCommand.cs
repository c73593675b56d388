/*
 * Wraps a delegate as a WPF command that runs it on Execute.
 */
using System;

namespace com.dormetro.windows.MVVMKit {
    public class ICRelayCommand : System.Windows.Input.ICommand {
        public Action<object> Function { get; set; }

        public ICRelayCommand(Action<object> function) {
            Function = function;
        }

        /// <summary>
        /// Enabled exactly while Function is set; the parameter is ignored.
        /// </summary>
        public bool CanExecute(object parameter) {
            if (Function != null) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested, so bound controls re-query CanExecute when
        /// WPF suggests it, not when Function changes.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            if (Function != null) {
                Function(parameter);
            }
        }
    }
}
