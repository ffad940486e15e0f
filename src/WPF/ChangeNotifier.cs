/*
 * Forwards change notifications for derived properties. It hooks the PropertyChanged event of the
 * object behind a notifier delegate. Whenever one of the listed dependent properties changes, it
 * raises a second PropertyChanged for the derived property through the handler that the delegate
 * returns.
 */
using System;
using System.Linq;

namespace LOLRecord2.WPF
{
    public static class ChangeNotifier
    {
        /// <summary>
        /// Unwraps lambda bodies and unary nodes until a member access remains. For example, ()
        /// =&gt; Count typed as Func&lt;object&gt; arrives as Convert(Count) and yields "Count".
        /// </summary>
        private static string GetPropertyName(System.Linq.Expressions.Expression expression)
        {
            while(!(expression is System.Linq.Expressions.MemberExpression))
                if (expression is System.Linq.Expressions.LambdaExpression)
                    expression = ((System.Linq.Expressions.LambdaExpression)expression).Body;
                else if (expression is System.Linq.Expressions.UnaryExpression)
                    expression = ((System.Linq.Expressions.UnaryExpression)expression).Operand;

            return ((System.Linq.Expressions.MemberExpression)expression).Member.Name;
        }

        public static void CreateDependent<TValue>(
            System.Linq.Expressions.Expression<Func<TValue>> property,
            Func<System.ComponentModel.PropertyChangedEventHandler> notifier,
            params System.Linq.Expressions.Expression<Func<object>>[] dependents)
        {
            string name = GetPropertyName(property);
            string[] dependentNames = dependents.Select(
                GetPropertyName).ToArray();

            // The object the notifier delegate is bound to must implement INotifyPropertyChanged,
            // or this cast throws.
            var n = (System.ComponentModel.INotifyPropertyChanged)notifier.Target;
            n.PropertyChanged +=
                (object o, System.ComponentModel.PropertyChangedEventArgs e) =>
                {
                    // only notify if this is a property that we are dependent on.
                    if (dependentNames.Contains(e.PropertyName))
                    {
                        // The handler is fetched at event time rather than captured once, so
                        // subscribers added after CreateDependent still receive the derived
                        // notification, and none is raised when there are no subscribers.
                        var h = notifier();
                        if (h != null)
                            h(o, new System.ComponentModel.PropertyChangedEventArgs(name));
                    }
                };
        }
    }
}
