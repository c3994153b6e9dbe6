using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Watches the PropertyChanged event of one source and calls the handler registered for the
    /// property that changed (written from its callers in 096). Registrations chain.
    /// </summary>
    /// <typeparam name="TPropertySource">The type of the observed object.</typeparam>
    public class PropertyObserver<TPropertySource> where TPropertySource : INotifyPropertyChanged
    {
        private readonly TPropertySource _propertySource;
        private readonly Dictionary<string, Action<TPropertySource>> _propertyNameToHandlerMap = new Dictionary<string, Action<TPropertySource>>();

        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException(nameof(propertySource));
            }
            _propertySource = propertySource;
            _propertySource.PropertyChanged += OnPropertyChanged;
        }

        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }
            _propertyNameToHandlerMap[GetPropertyName(expression)] = handler;
            return this;
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
        {
            _propertyNameToHandlerMap.Remove(GetPropertyName(expression));
            return this;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null name means all properties changed.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (var handler in new List<Action<TPropertySource>>(_propertyNameToHandlerMap.Values))
                {
                    handler(_propertySource);
                }
            }
            else if (_propertyNameToHandlerMap.TryGetValue(e.PropertyName, out var handler))
            {
                handler(_propertySource);
            }
        }

        private static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("The expression does not name a property.", nameof(expression));
        }
    }
}
