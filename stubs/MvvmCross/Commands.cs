// Stand-in for MvvmCross' commands (ICommand with Execute/ExecuteAsync and CanExecute).
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
        void RaiseCanExecuteChanged();
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        protected MvxCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }

        public void Execute() => Execute(null);
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand<T> : MvxCommand
    {
        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
            : base(p => execute((T)p), canExecute == null ? null : p => canExecute((T)p))
        {
        }
    }

    public class MvxAsyncCommand : IMvxAsyncCommand
    {
        private readonly Func<object, Task> _execute;
        private readonly Func<object, bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
            : this(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        protected MvxAsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Unlike MvvmCross, whose async command by default reports false while it is running, this
        /// CanExecute ignores IsRunning, so a second Execute starts alongside the first.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public async void Execute(object parameter) => await ExecuteAsync(parameter);

        public void Execute() => Execute(null);

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            IsRunning = true;
            try
            {
                await _execute(parameter);
            }
            finally
            {
                IsRunning = false;
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommand
    {
        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
            : base(p => execute((T)p), canExecute == null ? null : p => canExecute((T)p))
        {
        }
    }
}
