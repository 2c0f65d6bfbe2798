// Stand-in for Prism v2 CAL (Composite Application Library): DelegateCommand<T>.
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    /// <summary>
    /// Prism's DelegateCommand&lt;T&gt; also implements IActiveAware and holds CanExecuteChanged
    /// handlers by weak reference; this one implements only ICommand and holds them strongly.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        // The creating (UI) thread's dispatcher, if it has one: CanExecuteChanged is raised there.
        private readonly Dispatcher _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            if (_dispatcher != null && !_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)RaiseCanExecuteChanged);
                return;
            }
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}
