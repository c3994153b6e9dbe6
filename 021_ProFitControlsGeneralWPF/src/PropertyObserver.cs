/*
 * Maps property names to handlers and listens to the source through PropertyChangedEventManager
 * for each registered name. The source is held only through a WeakReference; once it has been
 * collected, registering and unregistering do nothing. Property names come from lambdas such as s
 * => s.Name rather than strings. RegisterHandler and UnregisterHandler return the observer, so
 * calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;

namespace ProFit.Controls.General.WPF
{
  /// <summary>
  /// Runs a handler when one named property of a source raises PropertyChanged. The source is listened to through
  /// PropertyChangedEventManager (a weak event), so the observer does not keep the source's listeners alive.
  /// </summary>
  public class PropertyObserver<TPropertySource> : IWeakEventListener where TPropertySource : INotifyPropertyChanged
  {
    /// <summary>
    /// There is one handler per property name, so registering a name again replaces its handler.
    /// </summary>
    private readonly Dictionary<string, Action<TPropertySource>> _propertyNameToHandlerMap = new Dictionary<string, Action<TPropertySource>>();
    private readonly WeakReference _propertySourceRef;

    public PropertyObserver(TPropertySource propertySource)
    {
      if (propertySource == null)
      {
        throw new ArgumentNullException(nameof(propertySource));
      }

      _propertySourceRef = new WeakReference(propertySource);
    }

    /// <summary>
    /// The expression is checked before the source is looked at, so an expression that does not
    /// name a property throws even when the source is gone.
    /// </summary>
    public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
    {
      if (handler == null)
      {
        throw new ArgumentNullException(nameof(handler));
      }

      var propertyName = GetPropertyName(expression);
      var propertySource = GetPropertySource();
      if (propertySource != null)
      {
        _propertyNameToHandlerMap[propertyName] = handler;
        PropertyChangedEventManager.AddListener(propertySource, this, propertyName);
      }

      return this;
    }

    public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
    {
      var propertyName = GetPropertyName(expression);
      var propertySource = GetPropertySource();
      // The manager's listener is removed only if a handler for that name was registered and the
      // source is still alive.
      if (propertySource != null && _propertyNameToHandlerMap.Remove(propertyName))
      {
        PropertyChangedEventManager.RemoveListener(propertySource, this, propertyName);
      }

      return this;
    }

    /// <summary>
    /// Events from any other manager type are refused with false. Every PropertyChanged event
    /// returns true, whether or not a handler matched.
    /// </summary>
    bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
    {
      if (managerType != typeof(PropertyChangedEventManager))
      {
        return false;
      }

      var propertyName = ((PropertyChangedEventArgs)e).PropertyName;
      var propertySource = (TPropertySource)sender;
      // The handlers are copied into a new list before the loop, so a handler that registers or
      // unregisters a name while the loop runs does not change the dictionary being enumerated.
      if (string.IsNullOrEmpty(propertyName))
      {
        // An empty name means every property changed.
        foreach (var handler in new List<Action<TPropertySource>>(_propertyNameToHandlerMap.Values))
        {
          handler(propertySource);
        }
      }
      else if (_propertyNameToHandlerMap.TryGetValue(propertyName, out var handler))
      {
        handler(propertySource);
      }

      return true;
    }

    private TPropertySource GetPropertySource()
    {
      return (TPropertySource)_propertySourceRef.Target;
    }

    private static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
    {
      // A value-type property such as an int Count is boxed to object, so the body is a Convert
      // UnaryExpression around the member access; unwrapping it yields "Count". A field or a
      // method call in the lambda throws ArgumentException.
      var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
      if (body is MemberExpression member && member.Member is PropertyInfo)
      {
        return member.Member.Name;
      }

      throw new ArgumentException("The expression must name a property of the source.", nameof(expression));
    }
  }
}
