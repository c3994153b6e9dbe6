using System;
using System.Collections.Generic;
using System.Reflection;

namespace Shared.Framework.Components;

/// <summary>
/// Represents a dynamic invocation method used in the internal handler
/// of the WeakMulticastDelegate.
/// </summary>
/// <param name="args">An array of method parameters to pass when invoking the delegate.</param>
internal delegate void DynamicInvoker(object[] args);

/// <summary>
/// Represents the interface required for any WeakMulticastDelegates.
/// </summary>
public interface IWeakDelegate
{
    /// <summary>
    /// Returns the type of delegate that this WeakMulticastDelegate is holding a weak reference in.
    /// </summary>
    Type GetDelegateType();

    /// <summary>
    /// Returns the parameter information required for type-safe dynamic invokes.
    /// </summary>
    ParameterInfo[] GetParameters();

    /// <summary>
    /// Invokes all the handlers contained in the WeakMulticastDelegate with the argument
    /// array being passed to the handler.
    /// </summary>
    /// <param name="args">The argument list to pass to the handlers.</param>
    void DynamicInvoke(object[] args);
}

/// <summary>
/// MulticastDelegates have two problems over normal delegates. It holds
/// strong references on the __target property of the delegate (which is
/// the same for all types of delegates, and holds the this of an object).
/// Secondly, it holds strong references on the _invocationList property,
/// which is an array of type MulticastDelegate containing a list of the
/// delegates from the invocation list.
///
/// However, MulticastDelegates have some tremendous advantages as well.
/// First of all, they're really fast, since they simply keep an array
/// of all handlers and cycle through a loop calling Invoke.  Secondly,
/// they have the primary advantage in that they're typesafe, so you can
/// simply assign a different type of handler to the same multicast delegate
/// and the compiler will even validate that it's legal.
///
/// This class holds no strong references to its Targets or to the
/// MulticastDelegates, so they can be collected if they leave scope. Otherwise
/// it works drastically like the MulticastDelegate class while keeping
/// the type-safe compiler checks.
/// </summary>
public sealed class WeakMulticastDelegate<T> : IWeakDelegate where T : class
{
    #region Construction
    /// <summary>
    /// Initializes a new instance of a WeakMulticastDelegate singlecast delegate.
    /// </summary>
    private WeakMulticastDelegate()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets the list of weak delegates.
    /// </summary>
    public List<WeakDelegate<T>> Delegates
    {
        get { return _delegates; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns the type of delegate that this WeakMulticastDelegate is holding a weak reference in.
    /// </summary>
    public Type GetDelegateType()
    {
        return typeof(T);
    }

    /// <summary>
    /// Returns the parameter information required for type-safe dynamic invokes.
    /// </summary>
    public ParameterInfo[] GetParameters()
    {
        return DynamicInvokerFactory<T>.GetParameters();
    }

    /// <summary>
    /// Gets the invoker delegate for actually calling the target method.
    /// This assigns the internal instance of the invoker if it does not exist.
    /// </summary>
    public T Invoke
    {
        get
        {
            if (_invoker == null)
                _invoker = DynamicInvokerFactory<T>.CreateDelegate(DynamicInvoke);
            return _invoker;
        }
    }

    /// <summary>
    /// Adds or increments a WeakMulticastDelegate to the delegate list. If the delegate
    /// was incremented, the delegate will now be invoked multiple times instead of once.
    /// </summary>
    /// <param name="multicastDelegate">Adds the delegate to this multicast delegate.</param>
    /// <param name="handler">Either creates or increments this handler in the delegate list.</param>
    public static void Add(ref WeakMulticastDelegate<T> multicastDelegate, T handler)
    {
        if (handler == null)
            return;
        // A single static lock for all instances of T makes the null check and creation on the
        // caller's field atomic, so two threads adding at once do not each create a delegate.
        lock (_lazyInitializationLock)
        {
            if (multicastDelegate == null)
                multicastDelegate = new WeakMulticastDelegate<T>();
            // Create returns the existing shared WeakDelegate for the same target and method, and
            // the list skips duplicates, so adding the same handler twice leaves one entry.
            multicastDelegate.Add(WeakDelegate<T>.Create(handler));
        }
    }

    /// <summary>
    /// Subtracts or decrements a WeakMulticastDelegate to the delegate list. If the delegate
    /// was decremented, the delegate will now be invoked fewer times instead of once.
    /// </summary>
    /// <param name="multicastDelegate">Removes the delegate from this multicast delegate.</param>
    /// <param name="handler">Either subtracts or decrements this handler in the delegate list.</param>
    public static void Remove(ref WeakMulticastDelegate<T> multicastDelegate, T handler)
    {
        if (handler == null)
            return;
        lock (_lazyInitializationLock)
        {
            if (multicastDelegate == null)
                return;
            // Create is called only to look up the shared instance matching the handler; it may
            // add a new entry to the global table if none existed.
            multicastDelegate.Remove(WeakDelegate<T>.Create(handler));
            // The caller's field is reset to null once empty, so a later Add starts a new
            // multicast delegate.
            if (multicastDelegate.Delegates == null || multicastDelegate.Delegates.Count == 0)
                multicastDelegate = null;
        }
    }

    /// <summary>
    /// Adds the specified delegate weakly to the WeakMulticastDelegate's queue.
    /// </summary>
    /// <param name="weakDelegate">The weak delegate to add to the multicast delegate.</param>
    internal void Add(WeakDelegate<T> weakDelegate)
    {
        if (weakDelegate == null)
            return;
        // Dead delegates are refused so they are never linked back into a list after disposal.
        if (!weakDelegate.IsAlive)
            return;
        lock (_collectionLock)
        {
            if (_delegates == null)
                _delegates = new List<WeakDelegate<T>>();
            if (!_delegates.Contains(weakDelegate))
                _delegates.Add(weakDelegate);
            // The back-link lets AttemptDispose remove the delegate from every multicast delegate
            // that holds it.
            weakDelegate.Add(this);
        }
    }

    /// <summary>
    /// Removes the specified delegate weakly from the WeakMulticastDelegate's queue.
    /// </summary>
    /// <param name="weakDelegate">The weak delegate to remove from the multicast delegate.</param>
    internal void Remove(WeakDelegate<T> weakDelegate)
    {
        if (weakDelegate == null)
            return;
        lock (_collectionLock)
        {
            if (_delegates == null)
                return;
            _delegates.Remove(weakDelegate);
            weakDelegate.Remove(this);
            if (_delegates.Count == 0)
                _delegates = null;
        }
    }

    /// <summary>
    /// Invokes each WeakDelegate in the queue by using the DynamicInvoke feature of delegates.
    /// </summary>
    /// <param name="args">The argument list to pass to the handlers.</param>
    public void DynamicInvoke(object[] args)
    {
        // _delegates is read before the lock, so a concurrent Remove can null it after this check.
        if (_delegates == null)
            return;
        WeakDelegate<T>[] delegateList;
        lock (_collectionLock)
        {
            if (_delegates == null)
                return;
            delegateList = new WeakDelegate<T>[_delegates.Count];
            // Invoking from a copy taken under the lock means a handler that adds or removes
            // handlers, or a dead delegate disposing itself, does not change the list while it is
            // being walked.
            _delegates.CopyTo(delegateList);
        }
        for (var i = 0; i < delegateList.Length; i++)
        {
            var invoker = delegateList[i];
            if (invoker != null)
                invoker.DynamicInvoke(args);
        }
    }
    #endregion

    #region Private
    T _invoker;
    List<WeakDelegate<T>> _delegates;
    object _collectionLock = new object();
    static object _lazyInitializationLock = new object();
    #endregion
}
