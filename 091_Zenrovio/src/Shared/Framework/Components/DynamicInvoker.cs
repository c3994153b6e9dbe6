/*
 * Bridges strongly typed void delegates and DynamicInvoker delegates, which the helpers call or
 * are called with one object[] of arguments. DynamicInvokerFactory<T> inspects T's Invoke
 * signature, builds the name of the DynamicInvokerHelper class with the same arity, and caches the
 * resolved type in static fields that exist separately for each T. CreateDelegate wraps a
 * DynamicInvoker so a typed call packs its arguments into an array. CreateDynamicInvoker wraps a
 * typed handler so an array call is cast back into typed arguments. Each helper instance serves
 * one direction only, set by the constructor that built it.
 */
using System;
using System.Security.Permissions;
using System.Reflection;
using System.Globalization;
using System.Text;

namespace Shared.Framework.Components
{
  // builds typed delegates and invokers around the generic helper classes below.
  internal sealed class DynamicInvokerFactory<T> where T : class
  {
      /// <summary>
      /// Resolved closed helper type for T. A non-null value also marks registration as done; if
      /// lookup fails it stays null, so the next call registers again.
      /// </summary>
      private static Type _type = null;
      /// <summary>
      /// Parameters of T's Invoke method. They are set before the type lookup, so they are filled
      /// even when _type is still null.
      /// </summary>
      private static ParameterInfo[] _paramInfo;

      public static void RegisterDelegateType()
      {
          // Returns early only after a successful lookup.
          if (_type != null) return;

          if (!typeof(T).IsSubclassOf(typeof(Delegate)))
          {
              throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "The template type provided '{0}.{1}' is not a delegate type.", typeof(T).Namespace, typeof(T).Name));
          }

          StringBuilder genericTypeBuilder = new StringBuilder();

          MethodInfo invokeMethod = typeof(T).GetMethod("Invoke");
          _paramInfo = invokeMethod.GetParameters();

          // The largest helper below has ten type parameters, so no helper type exists for more.
          if (_paramInfo.Length > 10)
          {
              throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "The DynamicInvoker class is only capable of handling delegates with 10 arguments or less. Delegate type {0}.{1}", typeof(T).Namespace, typeof(T).Name));
          }

          // Every helper Invoke method returns void, so it could not be bound to a delegate with a
          // return value.
          if (invokeMethod.ReturnType != typeof(void))
          {
              throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "The DynamicInvoker class is only capable of handling delegates with void return types. Delegate type {0}.{1}", typeof(T).Namespace, typeof(T).Name));
          }

          // The name starts from DynamicInvoker's namespace, so the helpers declared in this file
          // are found only when that namespace is Shared.Framework.Components.
          genericTypeBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}.DynamicInvokerHelper", typeof(DynamicInvoker).Namespace);

          if (_paramInfo.Length > 0)
          {
              // This uses the runtime's generic name form. For a delegate void D(int, string) the
              // name becomes "…DynamicInvokerHelper`2[[System.Int32, …],[System.String, …]]". With
              // zero parameters no suffix is added and the non-generic helper is selected.
              genericTypeBuilder.AppendFormat(CultureInfo.InvariantCulture, "`{0}[", _paramInfo.Length);

              for (int i = 0; i < _paramInfo.Length; i++)
              {
                  if (i > 0)
                  {
                      genericTypeBuilder.Append(",");
                  }

                  // Helper methods take every argument by value, so ref and out parameters have no
                  // matching helper.
                  if (_paramInfo[i].ParameterType.IsByRef)
                  {
                      throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "The DynamicInvoker class cannot handle 'ref' or 'out' arguments. Delegate type {0}.{1}", typeof(T).Namespace, typeof(T).Name));
                  }
                  // Assembly-qualified names let GetType resolve argument types defined in other
                  // assemblies.
                  genericTypeBuilder.AppendFormat(CultureInfo.InvariantCulture, "[{0}]", _paramInfo[i].ParameterType.AssemblyQualifiedName);
              }

              genericTypeBuilder.Append("]");
          }

          try
          {
              // Looks the name up in the assembly containing this code, where the helpers live. An
              // unmatched name yields null here rather than a resolved type.
              _type = Assembly.GetExecutingAssembly().GetType(genericTypeBuilder.ToString());
          }  
          catch(Exception)
          {
          }
      }

      public static ParameterInfo[] GetParameters()
      {
          if (_type == null)
          {
              RegisterDelegateType();
          }

          return _paramInfo;
      }

      /// <summary>
      /// Returns a T whose invocation packs its arguments into an object[] in parameter order and
      /// passes them to target.
      /// </summary>
      public static T CreateDelegate(DynamicInvoker target)
      {
          if (target == null)
          {
              throw new ArgumentNullException("target");
          }

          if (_type == null)
          {
              RegisterDelegateType();
          }

          // generic type is preconstructed.
          object i = Activator.CreateInstance(_type, target);

          // The delegate binds to the helper instance's Invoke method, whose parameter types equal
          // T's by construction. The double cast is needed because T is constrained to class, not
          // Delegate.
          return (T)(object)Delegate.CreateDelegate(typeof(T), i, "Invoke");
      }

      /// <summary>
      /// Returns a DynamicInvoker that casts each array element back to T's parameter type and
      /// calls handler.
      /// </summary>
      public static DynamicInvoker CreateDynamicInvoker(T handler)
      {
          if ((object)handler == null)
          {
              throw new ArgumentNullException("target");
          }

          if (_type == null)
          {
              RegisterDelegateType();
          }

          // generic type is preconstructed.
          object h = Activator.CreateInstance(_type, (Delegate)(object)handler);

          // i know this is valid because i declared the constructor in this fashion in the actual helper instances below
          return new DynamicInvoker(((DynamicInvokerHelperBase)h).DynamicInvoke);
      }
  }

  // base class for the helper classes that forward calls to or from a DynamicInvoker.
  internal abstract class DynamicInvokerHelperBase
  {
      /// <summary>
      /// Set only by the DynamicInvoker constructor. Helpers built from a typed delegate leave it
      /// unset and use only DynamicInvoke.
      /// </summary>
      protected DynamicInvoker _target;

      /// <summary>
      /// args holds the values in delegate parameter order. Each element is cast to its parameter
      /// type, so a short array or an element of the wrong type throws.
      /// </summary>
      public abstract void DynamicInvoke(object[] args);


      /// <summary>
      /// Used by the Delegate constructors in the derived helpers, which fill their own handler
      /// field instead of _target.
      /// </summary>
      protected DynamicInvokerHelperBase(){}
      protected DynamicInvokerHelperBase(DynamicInvoker target)
      {
          _target = target;
      }

      // Rebinds each method of the invocation list to the helper's delegate type, keeping the
      // original target instances.
      protected static TDelegate Rebind<TDelegate>(Delegate target) where TDelegate : class
      {
          Delegate result = null;
          foreach (Delegate d in target.GetInvocationList())
              result = Delegate.Combine(result, Delegate.CreateDelegate(typeof(TDelegate), d.Target, d.Method));
          return (TDelegate)(object)result;
      }

      protected void HandleException(TargetInvocationException ex)
      {
          Exception myInnerException = null;

          // With no inner exception there is nothing to unwrap, so the original exception
          // propagates.
          if (ex.InnerException == null) throw ex;

          try
          {
              object[] constructorArgs = new object[2] { ex.InnerException.Message, ex.InnerException };

              // Builds a new exception of the inner exception's own type from its (message,
              // innerException) constructor. For example, an InvalidOperationException becomes a
              // new InvalidOperationException with the same message that wraps the original.
              myInnerException = (Exception)Activator.CreateInstance(ex.InnerException.GetType(), constructorArgs);
          }
          catch (Exception)
          {
              // A type without that constructor makes CreateInstance throw. The failure is dropped
              // so the fallback below runs.
              ;
          }

          // look for an exception type that can be persisted using the message and exception constructor
          if (myInnerException != null)
              throw myInnerException;

          // if none of the above worked, then try to throw the innerException for the TargetInvocationException
          throw ex.InnerException;
      }
  }

  /// <summary>
  /// Zero-argument helper. Its Invoke matches a parameterless void delegate, and DynamicInvoke
  /// ignores the array it receives.
  /// </summary>
  internal class DynamicInvokerHelper : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker handler)
            :base(handler)
        {
        }

        /// <summary>
        /// Rebinds each method of the invocation list to this helper's delegate type, keeping the original
        /// target instances; _target stays null for helpers built this way.
        /// </summary>
        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke()
        {
            // Only a TargetInvocationException is unwrapped through HandleException; any other
            // exception from the target passes out unchanged.
            try { _target.Invoke(new object[0]); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }

        public override void DynamicInvoke(object[] args)
        {
            // Requires the helper to have been built from a delegate, since only that constructor
            // sets _handler.
            _handler();
        }

        /// <summary>
        /// Private signature type that Rebind targets. Base-class code can create it because the
        /// type is passed in as a type argument.
        /// </summary>
        private delegate void MyDelegate();
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        /// <summary>
        /// Parameter types match T1, so Delegate.CreateDelegate in the factory can bind a
        /// one-argument delegate of that type to this method.
        /// </summary>
        public void Invoke(T1 a)
        {
            try { _target.Invoke(new object[] { a }); }
            catch (TargetInvocationException ex) { HandleException(ex); }

        }

        public override void DynamicInvoke(object[] args)
        {
            // A null element unboxed to a value type T1 throws. Elements beyond the first are
            // ignored.
            _handler((T1)args[0]);
        }
        private delegate void MyDelegate(T1 a);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b)
        {
            try { _target.Invoke(new object[] { a, b }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            // Same casting rule as the one-argument helper, applied element by element. The higher
            // arities below follow the same pattern up to ten arguments.
            _handler((T1)args[0], (T2)args[1]);
        }
        private delegate void MyDelegate(T1 a, T2 b);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c)
        {
            try { _target.Invoke(new object[] { a, b, c }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2]);
        }


        private delegate void MyDelegate(T1 a, T2 b, T3 c);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d)
        {
            try { _target.Invoke(new object[] { a, b, c, d }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4, T5> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e)
        {
            try { _target.Invoke(new object[] { a, b, c, d, e }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3], (T5)args[4]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d, T5 e);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4, T5, T6> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f)
        {
            try { _target.Invoke(new object[] { a, b, c, d, e, f }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3], (T5)args[4], (T6)args[5]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4, T5, T6, T7> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g)
        {
            try { _target.Invoke(new object[] { a, b, c, d, e, f, g }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3], (T5)args[4], (T6)args[5], (T7)args[6]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4, T5, T6, T7, T8> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g, T8 h)
        {
            try { _target.Invoke(new object[] { a, b, c, d, e, f, g, h }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3], (T5)args[4], (T6)args[5], (T7)args[6], (T8)args[7]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g, T8 h);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4, T5, T6, T7, T8, T9> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g, T8 h, T9 i)
        {
            try { _target.Invoke(new object[] { a, b, c, d, e, f, g, h, i }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3], (T5)args[4], (T6)args[5], (T7)args[6], (T8)args[7], (T9)args[8]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g, T8 h, T9 i);
        private MyDelegate _handler;
    }

    internal class DynamicInvokerHelper<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> : DynamicInvokerHelperBase
    {
        public DynamicInvokerHelper(DynamicInvoker target)
            :base(target)
        {
        }

        public DynamicInvokerHelper(System.Delegate target)
        {
            _handler = Rebind<MyDelegate>(target);
        }

        public void Invoke(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g, T8 h, T9 i, T10 j)
        {
            try { _target.Invoke(new object[] { a, b, c, d, e, f, g, h, i, j }); }
            catch (TargetInvocationException ex) { HandleException(ex); }
        }
        public override void DynamicInvoke(object[] args)
        {
            // args must hold at least ten elements; indexes 0 to 9 map to T1 through T10.
            _handler((T1)args[0], (T2)args[1], (T3)args[2], (T4)args[3], (T5)args[4], (T6)args[5], (T7)args[6], (T8)args[7], (T9)args[8], (T10)args[9]);
        }
        private delegate void MyDelegate(T1 a, T2 b, T3 c, T4 d, T5 e, T6 f, T7 g, T8 h, T9 i, T10 j);
        private MyDelegate _handler;
    }
}
