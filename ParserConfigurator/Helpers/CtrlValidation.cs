/*
 * Runs the validation of a window's controls before saving. The window's visual tree is searched
 * depth-first for every control of type T. Each binding on such a control is forced to write its
 * value to the source, which runs its validation rules, and then Validation.HasError is read. The
 * visual tree must already exist: if it has not been built, no controls are found and the result
 * is true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ParserConfigurator.Helpers
{
    /// <summary>
    /// Проверка введённых в окне значений перед сохранением.
    /// </summary>
    public static class CtrlValidation
    {
        /// <summary>
        /// Передаёт в источник привязки каждого элемента типа T в окне и возвращает true, если ни у
        /// одного из них нет ошибки проверки.
        /// </summary>
        public static bool Validate<T>(Window _window) where T : DependencyObject
        {
            // Stays true when the window holds no control of type T.
            bool _isValid = true;
            foreach (T _control in FindChildren<T>(_window))
            {
                // Only properties with local values are enumerated, so bindings applied through
                // styles or templates are not updated here.
                var _properties = new List<DependencyProperty>();
                LocalValueEnumerator _values = _control.GetLocalValueEnumerator();
                while (_values.MoveNext())
                {
                    _properties.Add(_values.Current.Property);
                }

                foreach (var _binding in _properties.Select(p => BindingOperations.GetBindingExpressionBase(_control, p)).Where(b => b != null))
                {
                    // UpdateSource runs the binding's validation rules, which sets or clears the
                    // HasError flag read below; for bindings with an explicit update trigger this
                    // is the only push.
                    _binding.UpdateSource();
                }

                // The loop does not stop at the first invalid control, so every control gets its
                // bindings pushed and shows its own error.
                if (Validation.GetHasError(_control))
                {
                    _isValid = false;
                }
            }
            return _isValid;
        }

        private static IEnumerable<T> FindChildren<T>(DependencyObject _parent) where T : DependencyObject
        {
            // Pre-order recursion: a matching child is yielded before its descendants, and the
            // descendants are still searched, so nested T controls are found too.
            for (int _i = 0; _i < VisualTreeHelper.GetChildrenCount(_parent); _i++)
            {
                DependencyObject _child = VisualTreeHelper.GetChild(_parent, _i);
                if (_child is T)
                {
                    yield return (T)_child;
                }
                foreach (T _descendant in FindChildren<T>(_child))
                {
                    yield return _descendant;
                }
            }
        }
    }
}
