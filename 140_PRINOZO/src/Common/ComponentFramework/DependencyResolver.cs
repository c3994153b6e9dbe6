using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework
{
	/// <summary>
	/// There are two main usages of the dependency resolver: <see cref="Resolve{TNeedsDependencyAttribute,TDependencyResolutionListener}(System.Collections.Generic.IEnumerable{object},System.Collections.Generic.IEnumerable{object},ConcurrentFallbackDependencyLookup,ConcurrentAmbiguousDependencyResolverFunc,ICategorizedLogger)"/>
	/// (likely called on the application layer that has knowledge about all components) and <see cref="ResolveSingle{TNeedsDependencyAttribute,TDependencyResolutionListener}(object,System.Collections.Generic.IEnumerable{object},ConcurrentFallbackDependencyLookup,ConcurrentAmbiguousDependencyResolverFunc,ICategorizedLogger)"/>
	/// (likely called to inject dependencies into a component that is loaded at runtime, meaning it won't have knowledge about
	/// all other components at its compilation point).
	/// </summary>
	public static class DependencyResolver
	{
		/// <summary>
		/// Recursively checks the specified objects and sets any members to which a <see cref="NeedsDependencyAttribute"/> is applied
		/// based on the (single) match in the list of known objects.
		/// </summary>
		/// <param name="componentsToResolve">All objects that have dependencies that need fulfilling. Typically these are system components.
		/// These components will be modified in place in order to fulfill their dependencies.
		/// Each time this method is called a new instance of the dependent objects is required.</param>
		/// <param name="additionalComponentsThatFulfillDependencies">Additional objects that have not been listed in <paramref name="componentsToResolve"/>,
		/// but whose properties fulfill the dependencies of other objects from <paramref name="componentsToResolve"/>.
		/// Typically these additional components are hardware components which will not need any dependencies.</param>
		/// <param name="fallbackDependencyLookup">
		/// Optional concurrent function to use to resolve dependencies in case there are no suitable candidate objects. It is called for each
		/// missing dependency and can return an object that will be used or null to throw an exception.
		/// </param>
		/// <param name="ambiguousDependencyResolver">
		/// Optional concurrent function to use to resolve dependencies in case there are multiple suitable candidate objects. It is called for each
		/// dependency where multiple candidates are possible and can return an object that will be used or null to fall back to the default behavior.
		/// </param>
		/// <param name="logger">Optional logger for information about decisions taken by the resolver.</param>
		/// <typeparam name="TNeedsDependencyAttribute">The type of attribute marking dependencies.</typeparam>
		/// <typeparam name="TDependencyResolutionListener">The kind of listener that will be notified after dependencies have been resolved.</typeparam>
		/// <exception cref="UnknownComponentDependencyException">One or more dependencies are missing and the missing dependency resolver returned null or is not set.</exception>
		public static void Resolve<TNeedsDependencyAttribute, TDependencyResolutionListener>(
			IEnumerable<object> componentsToResolve,
			IEnumerable<object> additionalComponentsThatFulfillDependencies = null,
			ConcurrentFallbackDependencyLookup fallbackDependencyLookup = null,
			ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver = null,
			ICategorizedLogger logger = null)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
			where TDependencyResolutionListener : IDependencyResolutionListener
		{
			// Materialised once so the components are enumerated only once, both as candidates and
			// as targets.
			IList<object> components = componentsToResolve as IList<object> ?? componentsToResolve.ToList();
			if (components.Count == 0)
			{
				return;
			}
			// Default delegates that always return null keep the later code free of null checks. A
			// null from the fallback means the dependency is missing. A null from the ambiguity
			// resolver means the default ambiguity handling applies.
			fallbackDependencyLookup = fallbackDependencyLookup ?? (type => null);
			ambiguousDependencyResolver = ambiguousDependencyResolver ?? ((x, y, z) => null);

			// Every component being resolved is also a candidate for the others. Candidates are
			// gathered before any injection happens, so each component sees the same candidate
			// set.
			List<object> objectsThatCanFulfillDependencies = GetAllDistinctObjectsThatCanFulfillDependencies(
				components.Concat(additionalComponentsThatFulfillDependencies ?? Enumerable.Empty<object>()).ToList());

			// Each component is resolved and notified in turn. An exception for one component
			// leaves the earlier ones already injected and notified.
			foreach (var component in components)
			{
				ResolveComponentAndNotifyListeners<TNeedsDependencyAttribute, TDependencyResolutionListener>(
					component,
					objectsThatCanFulfillDependencies,
					fallbackDependencyLookup,
					ambiguousDependencyResolver,
					logger);
			}
		}

		/// <summary>
		/// Same as the other overload but using the default dependency and receiver attributes.
		/// </summary>
		public static void Resolve(IEnumerable<object> componentsToResolve,
		                           IEnumerable<object> additionalComponentsThatFulfillDependencies = null,
		                           ConcurrentFallbackDependencyLookup fallbackDependencyLookup = null,
		                           ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver = null,
		                           ICategorizedLogger logger = null)
		{
			Resolve<NeedsDependencyAttribute, IDependencyResolutionListener>(componentsToResolve, additionalComponentsThatFulfillDependencies, fallbackDependencyLookup, ambiguousDependencyResolver, logger);
		}

		/// <summary>
		/// Same as <see cref="Resolve{TNeedsDependencyAttribute,TDependencyResolutionListener}(System.Collections.Generic.IEnumerable{object},System.Collections.Generic.IEnumerable{object},ConcurrentFallbackDependencyLookup,ConcurrentAmbiguousDependencyResolverFunc,ICategorizedLogger)"/>
		/// but for dynamically resolving dependencies at runtime in a single component that has not been checked at compile-time.
		/// This means that even if there's ambiguity, no exception will be thrown as the candidate list may not be complete.
		/// </summary>
		/// <param name="componentNeedingDependencies">
		/// The object for which to resolve dependencies. The object will be modified in-place to fulfill its dependencies.
		/// </param>
		/// <param name="objectsThatCanFulfillDependencies">All possible objects that might have members which could fulfill the dependencies of the specified object.</param>
		/// <param name="fallbackDependencyLookup">
		/// Optional concurrent function to use to resolve dependencies in case there are no suitable candidate objects. It is called for each
		/// missing dependency and can return an object that will be used or null to throw an exception.
		/// </param>
		/// <param name="ambiguousDependencyResolver">
		/// Optional concurrent function to use to resolve dependencies in case there are multiple suitable candidate objects. It is called for each
		/// dependency where multiple candidates are possible and can return an object that will be used or null to fall back to the default behavior.
		/// </param>
		/// <param name="logger">Optional logger to use for information about the decisions taken by the resolver.</param>
		public static void ResolveSingle<TNeedsDependencyAttribute, TDependencyResolutionListener>(
			object componentNeedingDependencies,
			IEnumerable<object> objectsThatCanFulfillDependencies,
			ConcurrentFallbackDependencyLookup fallbackDependencyLookup = null, ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver = null,
			ICategorizedLogger logger = null)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
			where TDependencyResolutionListener : IDependencyResolutionListener
		{
			componentNeedingDependencies.ThrowIfNull("componentNeedingDependencies");
			objectsThatCanFulfillDependencies.ThrowIfNull("objectsThatCanFulfillDependencies");
			fallbackDependencyLookup = fallbackDependencyLookup ?? (type => null);
			ambiguousDependencyResolver = ambiguousDependencyResolver ?? ((x, y, z) => null);

			// Unlike Resolve, the component itself is not added to the candidates. It is only a
			// target.
			List<object> objectsThatCanFulfillDependenciesList = GetAllDistinctObjectsThatCanFulfillDependencies(objectsThatCanFulfillDependencies.ToList());
			ResolveComponentAndNotifyListeners<TNeedsDependencyAttribute, TDependencyResolutionListener>(componentNeedingDependencies, objectsThatCanFulfillDependenciesList, fallbackDependencyLookup, ambiguousDependencyResolver, logger);
		}

		/// <summary>
		/// Same as the other overload but using the default dependency and receiver attributes.
		/// </summary>
		public static void ResolveSingle(object componentNeedingDependencies, IEnumerable<object> objectsThatCanFulfillDependencies, ConcurrentFallbackDependencyLookup fallbackDependencyLookup = null, ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver = null, ICategorizedLogger logger = null)
		{
			ResolveSingle<NeedsDependencyAttribute, IDependencyResolutionListener>(componentNeedingDependencies, objectsThatCanFulfillDependencies, fallbackDependencyLookup, ambiguousDependencyResolver, logger);
		}

		/// <summary>
		/// Can be used to check if the specified components can fulfill the dependencies of a type of components.
		/// So for example, if there's a part of code that has code like this: [NeedsDependency] public IFoo Foo { get; set; }
		/// And you want to call DependencyResolver.Resolve on it, it will fail if there are no objects that have an IFoo dependency.
		/// Calling DependencyResolver.CanFulfillDependencies(type, components), for example, would give you the chance to handle this
		/// specific case gracefully.
		/// <note>This method performs slightly faster than calling any of the other resolve methods in this class or PRINOZO.Common.WiringFramework.DependencyManager
		/// because it does not execute any actual value injection with reflection.</note>
		/// </summary>
		/// <typeparam name="TNeedsDependencyAttribute">The attribute marking dependencies on types.</typeparam>
		/// <param name="typeNeedingDependencies">The type to check, like in the above sample the declaring type of Foo.</param>
		/// <param name="componentsThatFulfillDependencies">The objects that are potential candidates for fulfilling other objects' dependencies.</param>
		/// <returns>True if there's at least one candidate for every dependency needed by the specified type.</returns>
		public static bool CanFulfillDependencies<TNeedsDependencyAttribute>(Type typeNeedingDependencies, IReadOnlyCollection<object> componentsThatFulfillDependencies)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			typeNeedingDependencies.ThrowIfNull("typeNeedingDependencies");
			componentsThatFulfillDependencies.ThrowIfNull("componentsThatFulfillDependencies");

			List<object> objectsThatCanFulfillDependenciesList = GetAllDistinctObjectsThatCanFulfillDependencies(componentsThatFulfillDependencies);

			// Declared members are checked regardless of their current values, because only a type
			// is given, not an instance.
			foreach (MemberInfo memberThatNeedsDependency in FindMembersDeclaringDependencies<TNeedsDependencyAttribute>(typeNeedingDependencies).ToArray())
			{
				Type type = GetFieldOrPropertyType(memberThatNeedsDependency);
				var compatibleComponents = CompatibleComponents(objectsThatCanFulfillDependenciesList, type);
				// Returns false for zero candidates and also for more than one. The ambiguity
				// resolver, the fallback and the preset index are not considered here, so this can
				// return false where Resolve would succeed.
				if (compatibleComponents.Count() != 1) // no ambiguity
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only fields and properties are ever passed in, because members come from the field and
		/// property lookups.
		/// </summary>
		static Type GetFieldOrPropertyType(MemberInfo memberInfo)
		{
			var fieldInfo = memberInfo as FieldInfo;
			if (fieldInfo != null)
			{
				return fieldInfo.FieldType;
			}
			var propertyInfo = memberInfo as PropertyInfo;
			if (propertyInfo != null)
			{
				return propertyInfo.PropertyType;
			}
			throw new ArgumentException("Member must be a field or property.", "memberInfo");
		}

		static void ResolveComponentAndNotifyListeners<TNeedsDependencyAttribute, TDependencyResolutionListener>(
			object componentNeedingDependencies,
			List<object> objectsThatCanFulfillDependencies,
			ConcurrentFallbackDependencyLookup fallbackDependencyLookup,
			ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver,
			ICategorizedLogger logger)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
			where TDependencyResolutionListener : IDependencyResolutionListener
		{
			var missingDependencyCollector = new MissingDependencyCollector();

			ISet<object> resolvedComponents = ResolveSingleRecursive<TNeedsDependencyAttribute>(
				componentNeedingDependencies,
				objectsThatCanFulfillDependencies,
				fallbackDependencyLookup,
				ambiguousDependencyResolver,
				missingDependencyCollector,
				logger);
			missingDependencyCollector.ThrowExceptionIfNeeded();

			// Listeners are notified only after every dependency of this component tree has been
			// set and no dependency was missing. A missing dependency throws first, so no listener
			// in the tree is notified. Only objects that actually received at least one value are
			// in the set, and each is notified once because the set removes repeats.
			foreach (object resolvedComponent in resolvedComponents
				.Where(component => component is TDependencyResolutionListener))
			{
				// Send notification to all objects that requested notification about dependency resolution, after everything has been resolved.
				typeof(TDependencyResolutionListener).GetMethod("OnDependenciesResolved").Invoke(resolvedComponent, null);
			}
		}

		static ISet<object> ResolveSingleRecursive<TNeedsDependencyAttribute>(
			object componentNeedingDependencies,
			List<object> objectsThatCanFulfillDependencies,
			ConcurrentFallbackDependencyLookup fallbackDependencyLookup,
			ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver,
			MissingDependencyCollector missingDependencyCollector,
			ICategorizedLogger logger)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			var resolvedComponents = new HashSet<object>();
			var resolvedSomethingOnTopComponent = false;
			// Members already holding a value are skipped unless they allow rebinding. This makes
			// repeated resolution keep earlier injections.
			MemberInfo[] dependentObjects = FindMembersNeedingDependencies<TNeedsDependencyAttribute>(componentNeedingDependencies).ToArray();

			foreach (FieldInfo field in dependentObjects.OfType<FieldInfo>())
			{
				object fulfillingComponent = FindSingleOrCollectionOfCompatibleComponent(field, field.FieldType, componentNeedingDependencies,
					objectsThatCanFulfillDependencies, fallbackDependencyLookup, ambiguousDependencyResolver, logger);
				if (fulfillingComponent != null)
				{
					field.SetValue(componentNeedingDependencies, fulfillingComponent);
					resolvedSomethingOnTopComponent = true;
				}
				else if (field.IsRequired<TNeedsDependencyAttribute>())
				{
					// A member that may rebind is reported only while it is still null. An
					// existing value counts as fulfilled. A member that may not rebind is selected
					// only while null, so reaching here means it is still unset.
					if (!field.MayRebind<TNeedsDependencyAttribute>() ||
					    field.GetValue(componentNeedingDependencies) == null)
					{
						// Collect missing dependencies, we'll fail at a later point, reporting everything we found.
						missingDependencyCollector.Add(componentNeedingDependencies.GetType(), field.FieldType);
					}
				}
			}

			foreach (PropertyInfo property in dependentObjects.OfType<PropertyInfo>())
			{
				object fulfillingComponent = FindSingleOrCollectionOfCompatibleComponent(property, property.PropertyType, componentNeedingDependencies,
					objectsThatCanFulfillDependencies, fallbackDependencyLookup, ambiguousDependencyResolver, logger);
				if (fulfillingComponent != null)
				{
					SetPropertyValue(property, componentNeedingDependencies, fulfillingComponent);
					resolvedSomethingOnTopComponent = true;
				}
				else if (property.IsRequired<TNeedsDependencyAttribute>())
				{
					// Same rule as for fields: a rebindable property that already holds a value is
					// not reported as missing.
					if (!property.MayRebind<TNeedsDependencyAttribute>() ||
				         property.GetValue(componentNeedingDependencies, null) == null)
					{
						// Collect missing dependencies, we'll fail at a later point, reporting everything we found.
						missingDependencyCollector.Add(componentNeedingDependencies.GetType(), property.PropertyType);
					}
				}
			}
			if (resolvedSomethingOnTopComponent)
			{
				// The top component is added only when one of its own members was set. Nested
				// objects add themselves through the recursion.
				resolvedComponents.Add(componentNeedingDependencies);
			}
			// Recurses into nested objects that declare their own dependencies. The same candidate
			// list and missing collector are shared, so a single exception lists every gap in the
			// whole tree.
			foreach (var member in DependencyAttributeHelpers.GetObjectsWhoseSubMembersNeedDependencies<TNeedsDependencyAttribute>(componentNeedingDependencies))
			{
				ISet<object> newlyResolvedComponents = ResolveSingleRecursive<TNeedsDependencyAttribute>(
					member,
					objectsThatCanFulfillDependencies,
					fallbackDependencyLookup,
					ambiguousDependencyResolver,
					missingDependencyCollector,
					logger);
				resolvedComponents.UnionWith(newlyResolvedComponents);
			}
			return resolvedComponents;
		}

		/// <summary>
		/// Recursively checks the specified objects and sets any members to which a <see cref="NeedsDependencyAttribute"/> is applied
		/// to null.
		/// </summary>
		/// <param name="componentsToResolve">All objects that have dependencies that need fulfilling. Typically these are system components.
		/// These components will be modified in place in order to fulfill their dependencies.
		/// Each time this method is called a new instance of the dependent objects is required.</param>
		/// <typeparam name="TNeedsDependencyAttribute">The type of attribute marking dependencies.</typeparam>
		public static void ResolveToNull<TNeedsDependencyAttribute>(IEnumerable<object> componentsToResolve)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			IList<object> components = componentsToResolve as IList<object> ?? componentsToResolve.ToList();
			if (components.Count == 0)
			{
				return;
			}
			foreach (var component in components)
			{
				ResolveToNullRecursive<TNeedsDependencyAttribute>(component);
			}
		}

		/// <summary>
		/// Same as <see cref="ResolveToNull{TNeedsDependencyAttribute}"/>
		/// but for dynamically resolving dependencies at runtime in a single component that has not been checked at compile-time.
		/// </summary>
		/// <param name="componentToResolve">
		/// The object for which to resolve dependencies to null. The object will be modified in-place to fulfill its dependencies with null
		/// but without affecting other components that do not declare the dependency.
		/// </param>
		public static void ResolveToNullSingle<TNeedsDependencyAttribute>(object componentToResolve)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			componentToResolve.ThrowIfNull("componentToResolve");
			ResolveToNullRecursive<TNeedsDependencyAttribute>(componentToResolve);
		}

		static void ResolveToNullRecursive<TNeedsDependencyAttribute>(object componentToResolve)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			if (componentToResolve == null)
			{
				return;
			}

			//Call the components own disconnect/reset function which will disconnect its internal references
			if (typeof(TNeedsDependencyAttribute).Name == "NeedsBinauralDependencyAttribute")
				componentToResolve.GetType().GetMethod("OnBinauralDisconnectReferences")?.Invoke(componentToResolve, null);

			// Only members that may rebind or currently hold a value are cleared. This mirrors the
			// selection used when resolving.
			MemberInfo[] dependentObjects = FindMembersWithAttributeNotNull<TNeedsDependencyAttribute>(componentToResolve).ToArray();

			foreach (FieldInfo field in dependentObjects.OfType<FieldInfo>())
			{
				field.SetValue(componentToResolve, null);
			}

			foreach (PropertyInfo property in dependentObjects.OfType<PropertyInfo>())
			{
				SetPropertyValue(property, componentToResolve, null);
			}

			// Nested objects are cleared too, using the same traversal as resolution.
			foreach (var member in DependencyAttributeHelpers.GetObjectsWhoseSubMembersNeedDependencies<TNeedsDependencyAttribute>(componentToResolve))
			{
				ResolveToNullRecursive<TNeedsDependencyAttribute>(member);
			}
		}

		static IEnumerable<MemberInfo> FindMembersWithAttributeNotNull<TNeedsDependencyAttribute>(object component)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			Type componentType = component.GetType();
			return
				componentType.FieldsWith<TNeedsDependencyAttribute>()
					.Where(f => f.MayRebind<TNeedsDependencyAttribute>() || f.GetValue(component) != null)
					.AsEnumerable<MemberInfo>()
					.Concat(componentType.PropertiesWith<TNeedsDependencyAttribute>(includePublic: false)
						.Where(p => p.MayRebind<TNeedsDependencyAttribute>() || p.GetValue(component, null) != null));
		}

		static void SetPropertyValue(PropertyInfo property, object componentNeedingDependencies, object componentFulfillingDependency)
		{
			// Properties with no setter are written through their compiler-generated backing
			// field. Any other getter-only property cannot be injected and throws.
			if (property.CanWrite)
			{
				property.SetValue(componentNeedingDependencies, componentFulfillingDependency, null);
			}
			else
			{
				FieldInfo backingField = property.GetBackingField();
				if (backingField == null)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
						"The dependency {0} could not be injected into the property {1}.{2}. Make sure the property either has a setter or is an auto-property without a setter.",
						componentFulfillingDependency?.GetType().Name, 
						componentNeedingDependencies.GetType().Name, 
						property.Name));
				}
				backingField.SetValue(componentNeedingDependencies, componentFulfillingDependency);
			}
		}

		class MissingDependencyCollector
		{
			Dictionary<Type, List<Type>> _missingTypes;

			public void Add(Type componentNeedingDependencies, Type typeThatIsMissing)
			{
				// The dictionary is created lazily, so a null dictionary means nothing was missing
				// and no exception is thrown.
				if (_missingTypes == null)
				{
					_missingTypes = new Dictionary<Type, List<Type>>();
				}
				if (!_missingTypes.ContainsKey(componentNeedingDependencies))
				{
					_missingTypes.Add(componentNeedingDependencies, new List<Type>());
				}
				// The same missing type may be listed more than once for one component type when
				// several members or instances need it.
				_missingTypes[componentNeedingDependencies].Add(typeThatIsMissing);
			}

			public void ThrowExceptionIfNeeded()
			{
				if (_missingTypes == null)
				{
					return;
				}
				var exceptionText = new StringBuilder();
				exceptionText.AppendLine("The following components are missing dependencies:");
				// The message groups all missing types under each component type, so one failure
				// reports every gap found in the tree.
				foreach (var componentNeedingDependencies in _missingTypes.Keys)
				{
					exceptionText.Append("\t").Append(componentNeedingDependencies).AppendLine(" needs the following type(s):");
					foreach (var typeThatIsMissing in _missingTypes[componentNeedingDependencies])
					{
						exceptionText.Append("\t\t").AppendLine(typeThatIsMissing.ToString());
					}
				}
				throw new UnknownComponentDependencyException(exceptionText.ToString());
			}
		}

		static object FindSingleOrCollectionOfCompatibleComponent(
			MemberInfo memberThatNeedsDependency,
			Type memberTypeThatNeedsDependency,
			object parentObjectOfMember,
			List<object> objectsThatCanFulfillDependencies,
			ConcurrentFallbackDependencyLookup fallbackDependencyLookup,
			ConcurrentAmbiguousDependencyResolverFunc ambiguousDependencyResolver,
			ICategorizedLogger logger)
		{
			Type memberType = memberTypeThatNeedsDependency;
			Type collectionType = null;
			// Any generic type with one argument is tested as a possible list dependency. For
			// example, a member of type IEnumerable<IFoo> accepts a List<IFoo>, so it is filled
			// with every IFoo candidate. A type such as Nullable<T>, which cannot hold a List<T>,
			// keeps its own type and is matched as a single dependency.
			if (memberTypeThatNeedsDependency.IsGenericType && memberType.GetGenericArguments().Length == 1)
			{
				Type genericType = memberTypeThatNeedsDependency.GetGenericArguments().Single();
				collectionType = typeof(List<>).MakeGenericType(genericType);
				if (memberTypeThatNeedsDependency.IsCompatibleComponentType(collectionType))
				{
					memberType = genericType;
				}
			}

			// A component is never offered as its own dependency, even when it implements the
			// requested type.
			var candidates = CompatibleComponents(objectsThatCanFulfillDependencies, memberType).Where(c => c != parentObjectOfMember);

			// List dependencies never reach the fallback or the ambiguity handling. With zero
			// candidates they receive an empty list, which is non-null, so a required list member
			// is never reported as missing.
			if (memberTypeThatNeedsDependency != memberType)
			{
				// Try first to create an IList implementation for this type.
				var list = Activator.CreateInstance(collectionType) as IList;
				// Then add all objects that are compatible with the type.
				foreach (var component in candidates)
				{
					list.Add(component);
				}
				// Finally, we'll set the list to the member requesting the composite dependency.
				return list;
			}
			// A single candidate is used directly. With none, the fallback decides, and its null
			// result is reported as missing by the caller.
			object[] array = candidates.ToArray();
			switch (array.Length)
			{
				case 1:
					return array[0];
				case 0:
					return fallbackDependencyLookup(memberTypeThatNeedsDependency);
				default:
					// Duplicates can appear because several candidates may expose the same
					// instance. Reference equality is used so that two distinct objects that
					// override Equals to compare equal are still counted as separate candidates.
					object[] distinctFulfillingObjects = array.Distinct(ReferenceEqualityComparer<object>.Default).ToArray();
					// All candidates are one instance, for example one object implementing two
					// interfaces that are both requested. That instance is reused with a warning
					// instead of being treated as ambiguous.
					if (distinctFulfillingObjects.Length == 1)
					{
						// This can happen with diamond inheritance, say an object Q implements two interfaces A and B and objects
						// have dependencies on both, though, only one shared instance of which exists.
						// It's not always desirable in those cases to create a copy of the object for each dependency, so we just
						// discard any additional dependencies in this case.
						if (logger != null)
						{
							logger.Warn("Multiple references to the same instance were discovered when looking for " +
								"a dependency of type {0} needed by an object of type {1}",
								memberTypeThatNeedsDependency.Name, parentObjectOfMember.GetType().Name);
						}
						return distinctFulfillingObjects[0];
					}
					var candidateObjects = distinctFulfillingObjects.Select(c => c as IHasPresetIndex).AsReadOnlyList();
					if (candidateObjects.All(c => c != null))
					{
						int? desiredPreset = (parentObjectOfMember as IHasPresetIndex)?.PresetIndex;
						if (desiredPreset.HasValue)
						{
							// When every candidate carries a preset index and the parent has one
							// too, the preset match decides. No match yields null, so the member
							// is reported as missing. More than one match makes SingleOrDefault
							// throw. The ambiguity resolver is never consulted on this path.
							return candidateObjects.SingleOrDefault(c => c.PresetIndex == desiredPreset.Value);
						}
					}
					// Reached when candidates lack a preset index or the parent has none. A
					// non-null answer from the resolver wins. Null leads to the ambiguity
					// exception, which the helper throws before any value is returned.
					object framework = ambiguousDependencyResolver(memberThatNeedsDependency, parentObjectOfMember, distinctFulfillingObjects);
					return framework ?? ThrowAmbiguousComponentDependenciesException(parentObjectOfMember, distinctFulfillingObjects);
			}
		}

		static List<object> GetAllDistinctObjectsThatCanFulfillDependencies(IReadOnlyCollection<object> inputComponents)
		{
			var allObjectsThatCanFulfillDependencies = new List<object>(inputComponents.Count);
			foreach (object component in inputComponents)
			{
				allObjectsThatCanFulfillDependencies.Add(component);
				// Candidates include both the components themselves and the objects they expose
				// for fulfilling dependencies.
				allObjectsThatCanFulfillDependencies.AddRange(component.GetObjectsThatFulfillDependencies());
			}
			// Removes repeats that occur when a component is passed in and is also exposed by
			// another component. Without this, one object would count as two candidates and
			// trigger needless ambiguity handling. This uses default equality, not reference
			// equality. The first occurrence keeps its position.
			return allObjectsThatCanFulfillDependencies.Distinct().ToList(allObjectsThatCanFulfillDependencies.Count);
		}

		static object ThrowAmbiguousComponentDependenciesException(object parentObject, IEnumerable<object> candidates)
		{
			throw new AmbiguousComponentDependenciesException(parentObject.GetType(), candidates.Select(c => c.GetType()).ToList());
		}

		static IEnumerable<MemberInfo> FindMembersNeedingDependencies<TNeedsDependencyAttribute>(object component)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			Type componentType = component.GetType();
			return componentType.FieldsWith<TNeedsDependencyAttribute>()
				.Where(f => f.MayRebind<TNeedsDependencyAttribute>() || f.GetValue(component) == null)
				.AsEnumerable<MemberInfo>()
				.Concat(componentType.PropertiesWith<TNeedsDependencyAttribute>(includePublic: false)
					.Where(p => p.MayRebind<TNeedsDependencyAttribute>() || p.GetValue(component, null) == null));
		}

		static IEnumerable<MemberInfo> FindMembersDeclaringDependencies<TNeedsDependencyAttribute>(Type componentType)
			where TNeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
		{
			return componentType.FieldsWith<TNeedsDependencyAttribute>()
				.AsEnumerable<MemberInfo>()
				.Concat(componentType.PropertiesWith<TNeedsDependencyAttribute>(includePublic: false));
		}

		static IEnumerable<object> CompatibleComponents(IEnumerable<object> objectsWhichCanFulfillDependencies, Type interfaceType)
		{
			return objectsWhichCanFulfillDependencies.Where(c => interfaceType.IsCompatibleComponentType(c.GetType()));
		}
	}
}
