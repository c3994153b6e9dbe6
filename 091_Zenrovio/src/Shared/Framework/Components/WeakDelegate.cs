using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace Shared.Framework.Components;

/// <summary>
/// A base class for all WeakDelegates that holds a weak reference to an instance's method.
///
/// With this being a common base class for all WeakDelegate classes, you can easily hold
/// a collection of WeakDelegates of any delagate type.
/// </summary>
public abstract class WeakDelegate : IWeakDelegate
{
    /// <summary>
    /// Enabling auto-collect first creates the finalizer-driven collector; the disposer list is
    /// assigned afterwards, so that collector must not run before this constructor finishes.
    /// </summary>
    static WeakDelegate()
    {
        SetAutoCollect(true);
        _disposers = new List<DisposerDelegate>();
    }

    protected WeakDelegate(object target, MethodInfo method)
    {
        _method = method;
        if (target != null)
        {
            _weakReference = new WeakReference(target);
        }
        // The hash is computed once at construction because AttemptDispose later clears the method
        // and weak reference; recomputing would change the key of an entry still held in a
        // Hashtable.
        _hashcode = (Target == null ? Method.GetHashCode() : Target.GetHashCode() ^ Method.GetHashCode());
    }

    public abstract Type GetDelegateType();

    public abstract ParameterInfo[] GetParameters();

    public abstract void DynamicInvoke(object[] args);

    /// <summary>
    /// Determines whether or not the WeakDelegate is bypassed for every new creation.
    ///
    /// Bypassing the WeakDelegate behavior could be useful for speed increases in situations
    /// where you want the instance class to unsubscribe manually and you do not want to use
    /// the auto-collection feature.
    /// </summary>
    public static bool IsBypassed
    {
        get { return _bypassed; }
    }

    /// <summary>
    /// Determines whether or not the WeakDelegate is bypassed for every new creation.
    ///
    /// Bypassing the WeakDelegate behavior could be useful for speed increases in situations
    /// where you want the instance class to unsubscribe manually and you do not want to use
    /// the auto-collection feature.
    /// </summary>
    public static void BypassAll(bool bypass)
    {
        _bypassed = bypass;
    }

    /// <summary>
    /// Gets the method that the delegate points to.
    /// </summary>
    public MethodInfo Method
    {
        get { return _method; }
    }

    /// <summary>
    /// Gets a value indicating whether or not the delegate is static.
    /// </summary>
    public bool IsStatic
    {
        get
        {
            if (Method == null)
                return false;
            return Method.IsStatic;
        }
    }

    /// <summary>
    /// Gets a value indicating whether or not the Target object is still alive.
    /// This is always true for static targets even if a Target object does not exist.
    /// </summary>
    public bool IsAlive
    {
        get
        {
            if (IsStatic)
                return true;
            if (_weakReference == null)
                return false;
            // IsAlive can be true while Target is already null, so both are checked.
            return (_weakReference.IsAlive && _weakReference.Target != null);
        }
    }

    /// <summary>
    /// Gets the traceable target object of the delegate.
    /// Null if the method is static or the target has been collected.
    /// </summary>
    public object Target
    {
        get
        {
            if (_weakReference == null)
                return null;
            // Target is read after the IsAlive check, but it can still turn null between the two
            // reads; callers must handle a null result.
            if (!_weakReference.IsAlive)
                return null;
            return _weakReference.Target;
        }
    }

    /// <summary>
    /// Returns the hashcode of the target object and method.
    /// Null targets are allowed as long as the method points to a static method.
    /// </summary>
    /// <returns>Return the combined hashcode of the target object and method, or just
    /// method if the target is null.</returns>
    public override int GetHashCode()
    {
        return _hashcode;
    }

    /// <summary>
    /// Compares the specified object with this WeakDelegate for equality.
    /// Two WeakDelegates are equal if they point to the same instance method
    /// on an object or for static methods, both point to the same type is static
    /// methods.
    /// </summary>
    /// <param name="obj">The object to compare to.</param>
    /// <returns>True if both target and method are the same of both WeakDelegates.</returns>
    public override bool Equals(object obj)
    {
        var other = obj as WeakDelegate;
        if (other == null) return false;
        // Targets are compared by reference, not by Equals, so two equal but distinct listener
        // objects give distinct WeakDelegates.
        return (Target == other.Target && (object)Method == (object)other.Method);
    }

    #region Auto-Collection

    /// <summary>
    /// Represents a delegate that can be used to manage WeakDelegate collection.
    /// </summary>
    protected delegate void DisposerDelegate();

    /// <summary>
    /// Maintains and attemps to dispose all WeakDelegates to collected targets.
    /// </summary>
    public static void Collect()
    {
        DisposerDelegate[] disposers;
        // The disposers are copied under the lock and invoked outside it, so a disposer that
        // registers another disposer does not deadlock or change the list while it is being
        // enumerated.
        lock (_disposers)
        {
            disposers = new DisposerDelegate[_disposers.Count];
            _disposers.CopyTo(disposers, 0);
        }
        foreach (var disposer in disposers)
        {
            disposer.Invoke();
        }
    }

    /// <summary>
    /// Adds a disposer delegate to be called for each WeakDelegate. A disposer delegate
    /// should attempt to dispose all WeakDelegates to collected targets. This also
    /// handles making sure the same disposer is not added twice.
    /// </summary>
    protected static void AddDisposer(DisposerDelegate disposer)
    {
        lock (_disposers)
        {
            // Each closed WeakDelegate<T> type registers one disposer from its static constructor;
            // Contains keeps a repeated registration from running the same sweep twice per
            // Collect.
            if (!_disposers.Contains(disposer))
            {
                _disposers.Add(disposer);
            }
        }
    }

    /// <summary>
    /// Attempts to dispose the WeakDelegate from the internal resources such as the reference
    /// to the target and the method info.
    /// </summary>
    protected virtual bool AttemptDispose()
    {
        // A live delegate, or any static one, is never disposed; returning false tells the derived
        // override to keep its tables intact.
        if (IsAlive)
            return false;
        if (_weakReference != null)
            _weakReference = null;
        if (_method != null)
            _method = null;
        return true;
    }
    #endregion

    #region Auto-Collect Garbage Collector

    /// <summary>
    /// Gets a value indicating whether or not Auto-Collection has been set for WeakDelegates.
    /// </summary>
    public static bool IsAutoCollectSet
    {
        get { return _autoCollect; }
    }

    /// <summary>
    /// Sets if the WeakDelegate classes should auto-collect targets that are collected
    /// rather than just marking them as dead. Default is true.
    /// </summary>
    /// <param name="autoCollect">True if a garbage collector should be instantiated if necessary.</param>
    public static void SetAutoCollect(bool autoCollect)
    {
        // A collector is only created on a false-to-true change; calling this with true twice does
        // not start a second finalizer loop.
        bool isSet = !(autoCollect == _autoCollect);
        _autoCollect = autoCollect;
        // The new object is not stored anywhere, so it becomes garbage at once; its finalizer then
        // runs after a collection and starts the sweep cycle.
        if (_autoCollect && isSet)
            new AutoCollector();
    }

    /// <summary>
    /// A class whose finalizer is used to check if the AppDomain has unloaded
    /// in order to shutdown the garbage collector.
    ///
    /// This is markedly more efficient than using the finalizer method of the
    /// Garbage Collector class to keep re-registering the delegate to the finalizer
    /// queue every time a Garbage Collector is called.
    /// </summary>
    private class AutoCollector
    {
        ~AutoCollector()
        {
            // Re-registering keeps the object finalizable, so one sweep runs after every
            // collection that finalizes it; this loop stops once auto-collect is turned off or the
            // domain is unloading.
            if (IsAutoCollectSet && !AppDomain.CurrentDomain.IsFinalizingForUnload())
            {
                Collect();
                GC.ReRegisterForFinalize(this);
            }
        }
    }
    #endregion

    #region Subscription Helpers

    /// <summary>
    /// A tuple for holding an event subscription weakly.
    /// </summary>
    protected struct EventSubscription
    {
        public object Target;
        public EventInfo Event;
    }
    #endregion

    private int _hashcode;
    private MethodInfo _method;
    private WeakReference _weakReference;
    private static List<DisposerDelegate> _disposers;
    private static bool _bypassed;
    private static bool _autoCollect;
}

/// <summary>
/// A class that holds a weak reference to the target instance and the method of a delegate type.
///
/// This class is useful on its own, but is more useful as an element of WeakMulticastDelegate
/// where the weak delegate is added to a large collection.
/// </summary>
public sealed class WeakDelegate<T> : WeakDelegate where T : class
{
    /// <summary>
    /// Initializes a new instance of the WeakDelegate class, which holds a weak reference to the target and
    /// the method to invoke on it.
    /// </summary>
    /// <param name="target">The target instance whose method is used.</param>
    /// <param name="method">The method info to hold weakly.</param>
    private WeakDelegate(object target, MethodInfo method)
        : base(target, method)
    {
    }

    static WeakDelegate()
    {
        _handlers = new Hashtable();
        // Registration comes before AddDisposer so that the invoker factory knows T before any
        // sweep can touch delegates of this type.
        DynamicInvokerFactory<T>.RegisterDelegateType();
        AddDisposer(new DisposerDelegate(Disposer));
    }

    /// <summary>
    /// Returns a new instance of a WeakDelegate using the existing resource as
    /// one may already exist. This allows one to subscribe numerous times without
    /// any new WeakDelegates being constructed.
    /// </summary>
    public static WeakDelegate<T> Create(T handler)
    {
        if (handler == null)
            throw new ArgumentNullException("handler is null");
        var d = (Delegate)(object)handler;
        var target = d.Target;
        var method = d.Method;
        if (method == null)
            throw new NullReferenceException("handler.Method is null");
        if (!method.IsStatic && target == null)
            throw new NullReferenceException("handler.Target cannot be null unless handler.Method is static.");
        // A fresh instance serves as the lookup key because equality and hash depend only on
        // target and method, so it finds an existing entry for the same handler.
        var weakDelegate = new WeakDelegate<T>(target, method);
        lock (_handlers)
        {
            if (_handlers.ContainsKey(weakDelegate))
            {
                var existingHandler = (WeakDelegate<T>)_handlers[weakDelegate];
                // A matching but dead entry is dropped and replaced, so a target whose reference
                // was cleared is not handed back.
                if (existingHandler != null && existingHandler.IsAlive)
                    return existingHandler;
                _handlers.Remove(existingHandler);
            }
            _handlers.Add(weakDelegate, weakDelegate);
        }
        // In bypass mode the target is held strongly through _bypass, so it stays alive until this
        // delegate is disposed or bypass is cleared.
        if (IsBypassed)
            weakDelegate._bypass = target;
        return weakDelegate;
    }

    public override Type GetDelegateType()
    {
        return typeof(T);
    }

    public override ParameterInfo[] GetParameters()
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
            // The invoker is cached so the same delegate instance is passed to AddEventHandler and
            // RemoveEventHandler; a new instance each time would keep removal from matching.
            if (_invoker == null)
                _invoker = DynamicInvokerFactory<T>.CreateDelegate(DynamicInvoke);
            return _invoker;
        }
    }

    /// <summary>
    /// Tracks the the multicast delegates that this weak delegate is an element of.
    /// </summary> 
    internal void Add(WeakMulticastDelegate<T> multicastDelegate)
    {
        if (multicastDelegate == null)
            return;
        if (_multicastDelegates == null)
            _multicastDelegates = new List<WeakMulticastDelegate<T>>();
        if (!_multicastDelegates.Contains(multicastDelegate))
            _multicastDelegates.Add(multicastDelegate);
    }

    /// <summary>
    /// Stops tracking a multicast delegate when it no longer contains this weak delegate.
    /// </summary>
    internal void Remove(WeakMulticastDelegate<T> multicastDelegate)
    {
        if (multicastDelegate == null || _multicastDelegates == null)
            return;
        _multicastDelegates.Remove(multicastDelegate);
        // The list is nulled when empty because AttemptDispose loops on it being non-null.
        if (_multicastDelegates.Count == 0)
            _multicastDelegates = null;
    }

    #region Subscription

    /// <summary>
    /// Adds a weak event handler to a specified event on a target object.
    /// </summary>
    /// <param name="target">The target object with the specified event.</param>
    /// <param name="eventName">The name of the event to subscribe to.</param>
    /// <param name="handler">The handler delegate to subscribe.</param>
    public static void Add(object target, string eventName, T handler)
    {
        var weakDelegate = Create(handler);
        weakDelegate.DoSubscription(target, eventName, true);
    }

    /// <summary>
    /// Adds a weak event handler to a specified event on a target object.
    /// </summary>
    /// <param name="target">The target object with the specified event.</param>
    /// <param name="eventInfo">The EventInfo of the event to subscribe to.</param>
    /// <param name="handler">The handler delegate to subscribe.</param>
    public static void Add(object target, EventInfo eventInfo, T handler)
    {
        var weakDelegate = Create(handler);
        weakDelegate.DoSubscription(target, eventInfo, true);
    }

    /// <summary>
    /// Removes a weak event handler to a specified event on a target object.
    /// </summary>
    /// <param name="target">The target object with the specified event.</param>
    /// <param name="eventName">The name of the event to unsubscribe from.</param>
    /// <param name="handler">The handler delegate to unsubscribe.</param>
    public static void Remove(object target, string eventName, T handler)
    {
        var weakDelegate = Create(handler);
        weakDelegate.DoSubscription(target, eventName, false);
    }

    /// <summary>
    /// Removes a weak event handler to a specified event on a target object.
    /// </summary>
    /// <param name="target">The target object with the specified event.</param>
    /// <param name="eventInfo">The EventInfo of the event to unsubscribe from.</param>
    /// <param name="handler">The handler delegate to unsubscribe.</param>
    public static void Remove(object target, EventInfo eventInfo, T handler)
    {
        var weakDelegate = Create(handler);
        weakDelegate.DoSubscription(target, eventInfo, false);
    }

    /// <summary>
    /// Adds or removes an event handler to the event using the event name.
    /// This is no different than declaring an event and subscribing to it by
    /// writing:
    ///
    /// MyObject.MyEvent += someInstance.SomeEventHandler;
    /// </summary>
    /// <param name="target">The instance of the object to subscribe to.</param>
    /// <param name="eventName">The name of the event you want to assign the EventHandler to.</param>
    /// <param name="subscribe">True if subscribing to the event, false if removing subscription.</param>
    private void DoSubscription(object target, string eventName, bool subscribe)
    {
        if (target == null)
            throw new ArgumentNullException("target");
        if (eventName == null)
            throw new ArgumentNullException("eventName");
        Type type;
        // Passing a Type selects a static event: the target becomes null for AddEventHandler and
        // RemoveEventHandler.
        if (target is Type)
        {
            type = (Type)target;
            target = null;
        }
        else
        {
            type = target.GetType();
        }
        var eventInfo = type.GetEvent(eventName);
        if (eventInfo == null)
            throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "The '{0}' event was not found on the '{1}.{2}' class.", eventName, type.Namespace, type.Name));
        DoSubscription(target, eventInfo, subscribe);
    }

    /// <summary>
    /// Adds or removes an event handler to the specified event.
    /// This is no different than declaring an event and subscribing to it
    /// by writing:
    ///
    /// MyObject.MyEvent += someInstance.SomeEventHandler;
    /// </summary>
    /// <param name="target">The instance of the object to subscribe to.</param>
    /// <param name="eventInfo">The event info that represents the event you want to assign the EventHandler to.</param>
    /// <param name="subscribe">True if subscribing to the event, false if removing subscription.</param>
    private void DoSubscription(object target, EventInfo eventInfo, bool subscribe)
    {
        if (eventInfo == null)
            throw new ArgumentNullException("eventInfo");
        // The handler type must match exactly; a compatible but different delegate type is
        // rejected.
        if (eventInfo.EventHandlerType != typeof(T))
            throw new InvalidCastException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "The '{0}' event is not a type of {0}.{1}.", typeof(T).Namespace, typeof(T).Name));

        var subscription = new EventSubscription();
        subscription.Target = target;
        subscription.Event = eventInfo;

        if (subscribe)
        {
            eventInfo.AddEventHandler(target, (Delegate)(object)Invoke);
            if (_eventSubscriptions == null)
                _eventSubscriptions = new List<EventSubscription>();
            // EventSubscription is a struct, so Contains compares target and event by value;
            // subscribing twice adds the handler to the event twice but records it once.
            if (!_eventSubscriptions.Contains(subscription))
                _eventSubscriptions.Add(subscription);
        }
        else
        {
            eventInfo.RemoveEventHandler(target, (Delegate)(object)Invoke);
            // subscription.Event was set from eventInfo, which was checked for null above, so this
            // return only happens when no subscriptions are recorded.
            if (subscription.Event == null || _eventSubscriptions == null)
                return;
            _eventSubscriptions.Remove(subscription);
            // Nulling the empty list ends the removal loop in AttemptDispose.
            if (_eventSubscriptions.Count == 0)
                _eventSubscriptions = null;
        }
    }
    #endregion

    public override void DynamicInvoke(object[] args)
    {
        // The target is read into a local first so that a live result keeps it reachable for the
        // call.
        var target = Target;
        if (IsAlive)
            Method.Invoke(target, args);
        else
            AttemptDispose();
    }

    #region Auto-Collection

    private static void Disposer()
    {
        lock (_handlers)
        {
            // Keys are copied first because AttemptDispose removes entries from _handlers during
            // the loop; the lock can be re-entered on the same thread.
            var weakDelegates = new WeakDelegate<T>[_handlers.Keys.Count];
            _handlers.Keys.CopyTo(weakDelegates, 0);
            foreach (var handler in weakDelegates)
            {
                handler.AttemptDispose();
            }
        }
    }

    protected override bool AttemptDispose()
    {
        // Only a dead delegate gets past this point, so the cleanup below never detaches a
        // listener that is still alive.
        if (!base.AttemptDispose())
            return false;
        // Remove the bypass... we can get finalize after a target is referenced held strongly
        _bypass = null;
        // Remove the handler
        lock (_handlers)
        {
            // Removing by this instance works because the hash was cached at construction and is
            // unaffected by clearing the method.
            _handlers.Remove(this);
        }
        // Remove from multicast delegates
        while (_multicastDelegates != null)
            _multicastDelegates[0].Remove(this);
        // Remove subscriptions
        while (_eventSubscriptions != null)
            DoSubscription(_eventSubscriptions[0].Target, _eventSubscriptions[0].Event, false);
        // Both loops rely on each Remove or DoSubscription call shrinking the list and nulling it
        // when empty; otherwise they would never end.
        // Remove the invoker so we don't resurrect the target
        _invoker = default(T);
        return true;
    }
    #endregion

    //
    // Invokes the handler through the dynamic invoker.
    //
    private T _invoker;

    //
    // Holds a strong reference to the target if tracking so that the target is never
    // collected, while still taking advantage of the global handler collection for targets
    // that go out of scope.
    //
    private object _bypass;

    //
    // Caches the multicast delegates that this WeakDelegate belongs to so the remove
    // element from the dictionary only needs to be examined from a Dispose call.
    //
    private List<WeakMulticastDelegate<T>> _multicastDelegates;

    //
    // Caches the attached eventInfo and target to remove the subscription as necessary
    //
    private List<EventSubscription> _eventSubscriptions;

    //
    // Holds the global handler list to pull a single WeakDelegate from.
    //
    private static Hashtable _handlers;
}
