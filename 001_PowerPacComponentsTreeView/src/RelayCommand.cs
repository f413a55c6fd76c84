using System;
using System.Windows.Input;

namespace DRAVEVIO.Robotics.PowerPacComponents.TreeView
{
    /// <summary>
    /// A command that hands its execution on to a delegate: one taking the command parameter, or, for
    /// drag and drop, one taking the dragged object and the object it is over.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Action<object, object> _executeTwo;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public RelayCommand(Action<object, object> execute)
        {
            _executeTwo = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        /// <summary>Runs the command; a two-object command gets the parameter as its first object.</summary>
        public void Execute(object parameter) => Execute(parameter, null);

        /// <summary>Runs the command with the dragged object and the object it is over; a one-object command gets the dragged one.</summary>
        public void Execute(object dragged, object target)
        {
            if (_execute != null) _execute(dragged);
            else _executeTwo(dragged, target);
        }
    }
}
