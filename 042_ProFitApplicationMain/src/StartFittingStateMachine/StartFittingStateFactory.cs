/*
 * Creates start-fitting state objects by reflection, filling each parameter of the state type's
 * first public constructor from values supplied by the caller or from the five services handed to
 * the factory. Caller values are checked first, matched by type compatibility, and a service is
 * used only when no caller value fits and the parameter's declared type is exactly one of the
 * stored interface types. Optional parameters with no match receive null. A required parameter
 * with no match is logged and the exception is rethrown, so no state is created.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Application.Main.StartFittingStateMachine.States;
using PRINOZO.Common.ComponentFramework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.Main.StartFittingStateMachine
{
    public class StartFittingStateFactory : IStartFittingStateFactory
    {
        /// <summary>
        /// Keys are the exact interface types, so a constructor parameter declared as a derived or
        /// concrete type never finds a service here.
        /// </summary>
        private readonly Dictionary<Type, object> _interfaces;
        public StartFittingStateFactory(IStartFittingStateMachine startFittingStateMachine, IFittingSideAccess sideAccess, IFittingTypeAccess typeAccess,
            IStateMachineContinuationScheduler continuationScheduler, IStartFittingAidsAccess startFittingAidsAccess)
        {
            startFittingStateMachine.ThrowIfNull(nameof(startFittingStateMachine));
            startFittingStateMachine.ThrowIfNull(nameof(sideAccess));
            startFittingStateMachine.ThrowIfNull(nameof(typeAccess));
            startFittingStateMachine.ThrowIfNull(nameof(continuationScheduler));
            startFittingStateMachine.ThrowIfNull(nameof(startFittingAidsAccess));

            _interfaces = new Dictionary<Type, object>
            {
                {typeof(IStartFittingStateMachine), startFittingStateMachine },
                {typeof(IFittingSideAccess), sideAccess },
                {typeof(IFittingTypeAccess), typeAccess },
                {typeof(IStateMachineContinuationScheduler), continuationScheduler },
                {typeof(IStartFittingAidsAccess), startFittingAidsAccess }
            };
        }

        public T CreateStartFittingState<T>() where T : StartFittingStateBase
        {
            // A null array leaves every parameter to the stored services or to null when optional.
            return CreateStartFittingState<T>(null);
        }

        public T CreateStartFittingState<T>(params object[] providedParams) where T : StartFittingStateBase
        {
            // Takes whichever public constructor comes first; a state type with no public
            // constructor makes First throw InvalidOperationException.
            var constructor = typeof(T).GetConstructors().First();
            var parameters = constructor.GetParameters();
            var values = new object[parameters.Length];

            for (var i = 0; i < values.Length; i++)
            {
                var parameterIsOptional = parameters[i].IsOptional;
                // For optional parameters the supplied values are matched against the underlying
                // type of a nullable, or against the declared type for a non-nullable type.
                var paramType = parameterIsOptional ? Nullable.GetUnderlyingType(parameters[i].ParameterType) ?? parameters[i].ParameterType : parameters[i].ParameterType;
                // The first compatible supplied object wins, and the same object can fill several
                // parameters of the same type.
                var providedParam = providedParams != null ? providedParams.FirstOrDefault(x => x.GetType().IsCompatibleComponentType(paramType)) : null;

                try
                {
                    object constructedParam = null;
                    // A caller value takes precedence, and the lookup is skipped entirely when one
                    // was found; an optional parameter with neither match falls through with
                    // constructedParam still null.
                    if (providedParam == null && !_interfaces.TryGetValue(parameters[i].ParameterType, out constructedParam) && !parameterIsOptional)
                    {
                        throw new InvalidOperationException("Required parameter not provided.");
                    }

                    // An optional parameter left null gets null (or default for a value type)
                    // through Invoke, not its declared default value.
                    values[i] = providedParam ?? constructedParam;
                }
                catch (Exception e)
                {
                    if (parameterIsOptional)
                    {
                        values[i] = null;
                    }
                    else
                    {
                        // Invariant formatting keeps the logged type names culture-independent;
                        // the bare throw rethrows with the original stack.
                        var logMessage = FormattableString.Invariant($"{typeof(T).FullName} could not be created as an object of type {parameters[i].ParameterType.FullName} was not found.");
                        Framework.Components.BasicLogManager.GetLogger(GetType()).Error(logMessage, e);
                        throw;
                    }
                }
            }

            // Exceptions from the state's constructor arrive wrapped in TargetInvocationException.
            return (T)constructor.Invoke(values);
        }
    }
}
