// Small working replacement for Prism's delegate commands (Prism.Commands); not the vendor's code.
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler? CanExecuteChanged;

        public abstract bool CanExecute(object? parameter);

        public abstract void Execute(object? parameter);

        /// <summary>
        /// Raised on the thread that created the command, as bound controls expect.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        /// <summary>
        /// Prism throws ArgumentNullException for a null executeMethod or canExecuteMethod. Here a
        /// null canExecuteMethod means the command can always execute.
        /// </summary>
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public override bool CanExecute(object? parameter) => _canExecuteMethod?.Invoke() ?? true;

        public override void Execute(object? parameter) => _executeMethod();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        /// <summary>
        /// Prism rejects a T that is a non-nullable value type when the command is built. This stub
        /// accepts any T.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public override bool CanExecute(object? parameter) => _canExecuteMethod?.Invoke((T)parameter) ?? true;

        public override void Execute(object? parameter) => _executeMethod((T)parameter);
    }
}
