/*
 * Wraps delegates as WPF ICommand objects that any bound control can invoke. The generic command
 * casts the command parameter to T before calling its action, and the non-generic one adapts a
 * parameterless Action to it. CanExecute always returns true, so bound controls are never disabled
 * by the command.
 */
using System;
using System.Windows.Input;

namespace ParserConfigurator.Commands
{
    /// <summary>
    /// Команда, выполняющая действие без параметра.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        /// <summary>
        /// The parameter sent by the bound control is dropped before the action runs.
        /// </summary>
        public DelegateCommand(Action _execute) : base(_parameter => _execute())
        {
        }
    }

    /// <summary>
    /// Команда, выполняющая действие с параметром команды.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_execute;

        public DelegateCommand(Action<T> _execute)
        {
            m_execute = _execute;
        }

        /// <summary>
        /// Handlers go straight to CommandManager.RequerySuggested, so WPF's own requery events
        /// drive re-evaluation and the command keeps no list of its own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object _parameter)
        {
            return true;
        }

        public void Execute(object _parameter)
        {
            // A parameter of a type other than T makes this cast throw before the action runs.
            m_execute((T)_parameter);
        }
    }
}
