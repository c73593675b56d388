using System;
using System.Windows.Input;

namespace com.dormetro.windows.MVVMKit
{
    public class ICRelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public ICRelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _execute != null;
        }

        public void Execute(object parameter)
        {
            _execute?.Invoke(parameter);
        }
    }
}
