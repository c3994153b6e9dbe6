/*
 * Turns objects of type T into dictionaries of values keyed by ParameterIdentifier, and writes
 * such dictionaries back into objects. It does this by building expression trees from the
 * attributed members of T and compiling them into delegates. Each public entry point builds its
 * delegate on first use, stores it in a field and reuses it afterwards; the association methods
 * only take the keys from the matching serialization. Plain members are read or written directly.
 * Aggregate members are handed to nested CompiledDynamicParameterSerializer instances, and
 * aggregate collections are walked element by element with a serializer chosen by each element's
 * runtime type. Nested serializers live in a per-instance cache reached through GetSubSerializer,
 * both while building and from inside the compiled code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Common.Serialization.Parameters.Attributes;

namespace PRINOZO.Common.Serialization.Parameters.Compiled
{
    /// <summary>
    ///     A parameter serializer that uses compiled LINQ expressions.
    /// </summary>
    /// <typeparam name="T">The type of the object being serialized.</typeparam>
    public class CompiledParameterSerializer<T> : IParameterSerializer<T>
    {
        /// <summary>
        ///     This enum is used to determine which parameters we are going to serialize.
        /// </summary>
        private enum ParameterFilter
        {
            /// <summary>
            ///     Serialize all parameters.
            /// </summary>
            All,

            /// <summary>
            ///     Only serialize the required parameters; filter out the optional ones.
            /// </summary>
            OnlyRequired,

            /// <summary>
            ///     Only serialize the optional parameters; filter out the required ones.
            /// </summary>
            OnlyOptional
        }

        /// <summary>
        /// Compiled delegates, one per ParameterFilter value plus one for deserializing; each stays
        /// null until its public method is first called.
        /// </summary>
        private Func<T, Dictionary<ParameterIdentifier, object>> _serializingMethod;
        private Func<T, Dictionary<ParameterIdentifier, object>> _requiredParameterSerializingMethod;
        private Func<T, Dictionary<ParameterIdentifier, object>> _optionalParameterSerializingMethod;
        private Action<Dictionary<ParameterIdentifier, object>, T> _deserializeIntoMethod;

        /// <summary>
        /// When set, every contextless identifier this instance reads or writes carries this index,
        /// the index is passed down to aggregate sub-serializers, and aggregate collections may not
        /// use preset indexes.
        /// </summary>
        private readonly int? _identifierIndex;

        /// <summary>
        /// Nested serializers keyed by type and then by index, with a null index stored under key
        /// 0. It is filled at build time for aggregate members and at run time by the compiled
        /// loops over aggregate collections.
        /// </summary>
        private Dictionary<Type, Dictionary<int?, CompiledDynamicParameterSerializer>> _subSerializerCache =
            new Dictionary<Type, Dictionary<int?, CompiledDynamicParameterSerializer>>();

        /// <summary>
        ///     Creates a new compiled parameter serializer.
        /// </summary>
        public CompiledParameterSerializer(int? identifierIndex = null)
        {
            // Fixed for the life of the instance, because it is baked as a constant into every
            // delegate built later.
            _identifierIndex = identifierIndex;
        }

        /// <summary>
        ///     Returns a dictionary of all the parameters identified in <paramref name="obj"/>, keyed by identifier contexts and
        ///     names.
        /// </summary>
        public Dictionary<ParameterIdentifier, object> GetParameterValues(T obj)
        {
            // The delegate is built once and then reused. If building throws, the field stays
            // null, so every later call attempts the build again and throws again.
            if (_serializingMethod == null)
            {
                _serializingMethod = BuildSerializingMethod(ParameterFilter.All);
            }

            // The compiled method creates a new dictionary on each call, so the caller owns the
            // result.
            return _serializingMethod(obj);
        }

        /// <summary>
        ///     Returns a dictionary of all the <em>required</em> parameters identified in <paramref name="obj"/>, keyed by
        ///     identifier contexts and names.
        /// </summary>
        public Dictionary<ParameterIdentifier, object> GetRequiredParameterValues(T obj)
        {
            // The filter only drops optional plain members; parameters from aggregate members and
            // aggregate collections are included whatever the filter (see BuildSerializingMethod).
            if (_requiredParameterSerializingMethod == null)
            {
                _requiredParameterSerializingMethod = BuildSerializingMethod(ParameterFilter.OnlyRequired);
            }

            return _requiredParameterSerializingMethod(obj);
        }

        /// <summary>
        ///     Returns a dictionary of all the <em>optional</em> parameters identified in <paramref name="obj"/>, keyed by
        ///     identifier contexts and names.
        /// </summary>
        public Dictionary<ParameterIdentifier, object> GetOptionalParameterValues(T obj)
        {
            // Mirror of GetRequiredParameterValues; aggregate parameters are still included in
            // full.
            if (_optionalParameterSerializingMethod == null)
            {
                _optionalParameterSerializingMethod = BuildSerializingMethod(ParameterFilter.OnlyOptional);
            }

            return _optionalParameterSerializingMethod(obj);
        }

        /// <summary>
        ///     Deserializes a dictionary of parameters into <paramref name="obj"/>.
        /// </summary>
        public void DeserializeParametersInto(IDictionary<ParameterIdentifier, object> parameters, T obj)
        {
            // Building checks that every plain member is writable, so a read-only member makes the
            // first call throw InvalidOperationException.
            if (_deserializeIntoMethod == null)
            {
                _deserializeIntoMethod = BuildDeserializeIntoMethod();
            }

            // The compiled method takes a concrete Dictionary, so the caller's IDictionary goes
            // through AsDictionary first. Identifiers absent from it leave their members
            // unchanged.
            _deserializeIntoMethod(parameters.AsDictionary(), obj);
        }

        /// <summary>
        ///     Returns the parameter associations in <paramref name="obj"/>.
        /// </summary>
        public IEnumerable<ParameterIdentifier> ParameterAssociations(T obj)
        {
            // Runs the full serializer, so every member is read and every enumerable member is
            // copied just to obtain the keys.
            return GetParameterValues(obj).Select(kvp => kvp.Key);
        }

        /// <summary>
        ///     Returns the required parameter associations in <paramref name="obj"/>.
        /// </summary>
        public IEnumerable<ParameterIdentifier> RequiredParameterAssociations(T obj)
        {
            return GetRequiredParameterValues(obj).Select(kvp => kvp.Key);
        }

        /// <summary>
        ///     Returns the optional parameter associations in <paramref name="obj"/>.
        /// </summary>
        public IEnumerable<ParameterIdentifier> OptionalParameterAssociations(T obj)
        {
            return GetOptionalParameterValues(obj).Select(kvp => kvp.Key);
        }

        #region Polymorphism support

        /// <summary>
        /// Returns the cached nested serializer for a type and index, creating it on first request.
        /// A null index is stored under key 0, so an explicit 0 is rejected: it would otherwise
        /// share a slot with the unindexed serializer. Compiled loops pass 1-based positions and
        /// never hit this check. Example: three elements of one runtime type with preset indexes
        /// create serializers for indexes 1, 2 and 3; unindexed calls all reuse the single key-0
        /// entry.
        /// </summary>
        private CompiledDynamicParameterSerializer GetSubSerializer(Type t, int? index)
        {
            if (index.HasValue && index.Value == 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (!_subSerializerCache.ContainsKey(t))
            {
                _subSerializerCache[t] = new Dictionary<int?, CompiledDynamicParameterSerializer>();
            }

            if (!_subSerializerCache[t].ContainsKey(index ?? 0))
            {
                _subSerializerCache[t][index ?? 0] = new CompiledDynamicParameterSerializer(t, index);
            }

            return _subSerializerCache[t][index ?? 0];
        }

        #endregion

        #region Serializing

        /// <summary>
        /// Compiles a Func that creates a dictionary, adds an entry for each plain member that
        /// passes the filter, then appends the entries that nested serializers produce for
        /// aggregate members and for each element of aggregate collections, and finally returns the
        /// dictionary. Members and attributes are read here, once. At run time the only dynamic
        /// steps are GetType and GetSubSerializer for collection elements. Every insertion uses
        /// Dictionary.Add, so any identifier produced twice makes the compiled method throw
        /// ArgumentException.
        /// </summary>
        private Func<T, Dictionary<ParameterIdentifier, object>> BuildSerializingMethod(ParameterFilter parameterFilter)
        {
            #region LinqExpression generation voodoo and utility methods

            // Making the LINQy bits accessible but short to type

            MethodInfo addMethod = typeof (Dictionary<ParameterIdentifier, object>).GetMethod("Add", new[] {typeof (ParameterIdentifier), typeof (object)});
            // Non-public instance method on the nested serializer, found by name alone; the
            // compiled loops enumerate the dictionary it returns.
            MethodInfo getParameterValuesMethod = typeof (CompiledDynamicParameterSerializer).GetMethod("UncheckedGetParameterValues", BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.FlattenHierarchy);
            PropertyInfo keyProperty = typeof(KeyValuePair<ParameterIdentifier, object>).GetProperty("Key");
            PropertyInfo valueProperty = typeof(KeyValuePair<ParameterIdentifier, object>).GetProperty("Value");
            // GetSubSerializer is private, so it is looked up with NonPublic on the runtime type.
            // Compiled code calls it on this instance through a constant.
            MethodInfo getSubSerializerMethod = GetType().GetMethod("GetSubSerializer", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            MethodInfo getTypeMethod = typeof(object).GetMethod("GetType");
            ConstructorInfo identifierWithContextConstructor = typeof (ParameterIdentifier).GetConstructor(new[] {typeof (string), typeof (string)});
            ConstructorInfo identifierWithoutContextConstructor = typeof(ParameterIdentifier).GetConstructor(new[] { typeof(string) });
            ConstructorInfo identifierWithoutContextAndArrayIndexConstructor = typeof (ParameterIdentifier).GetConstructor(new[] {typeof (string), typeof (int)});

            PropertyInfo nullableHasValue = typeof (int?).GetProperty("HasValue");
            PropertyInfo nullableValue = typeof (int?).GetProperty("Value");

            // Expression<Func<T, Dictionary>> lambda method signature
            ParameterExpression inObj = Expression.Parameter(typeof (T));
            ParameterExpression perObjectIdentifierIndex = Expression.Parameter(typeof(int?));

            // Local variables
            ParameterExpression resultDictionary = Expression.Variable(typeof(Dictionary<ParameterIdentifier, object>));
            // Block variables gathered while building. They are declared with resultDictionary in
            // the final block, so every ParameterExpression a loop introduces must be added here,
            // or compilation fails on an undefined variable.
            List<ParameterExpression> localParameters = new List<ParameterExpression>();

            // Local identifier variable we reuse since it's a class
            ParameterExpression identifier = Expression.Parameter(typeof(ParameterIdentifier));

            // Local counter variable we use for our foreach statements
            ParameterExpression localArrayIndex = Expression.Parameter(typeof(int));
            // Local counter variable we use for the nested foreach statements
            ParameterExpression collectionSubsetIndex = Expression.Parameter(typeof(int));

            // identifier is reassigned before each Add, so one variable serves every plain member.
            localParameters.Add(identifier);
            // localArrayIndex counts element positions in aggregate collections.
            // collectionSubsetIndex counts nested entries and is shared by every inner loop, which
            // is possible because ForEach resets its counter to 0 before each loop.
            localParameters.Add(localArrayIndex);
            localParameters.Add(collectionSubsetIndex);

            // Our method body: an ordered list of expressions. The start of our method will contain a block that defines
            // local variables used; because they're one per each respective serialization-critical data member, this
            // could get to be many local variables.
            List<Expression> expressions = new List<Expression>();
            // First statement of the body, so each invocation starts with an empty dictionary.
            expressions.Add(Expression.Assign(resultDictionary, Expression.New(typeof(Dictionary<ParameterIdentifier, object>))));

            #endregion

            #region Regular serialization attributes

            // Process all the regular serialization parameters
            var members = typeof(T).ParameterAssociationMembers();
            // Entries are added in the order the members come back from
            // ParameterAssociationMembers.
            foreach (MemberInfo member in members)
            {
                // The member is read and boxed to object, the dictionary's value type.
                Expression memberValue = Expression.Convert(Expression.MakeMemberAccess(inObj, member), typeof(object));
                Type memberType = member.GetFieldOrPropertyType();
                ParameterAssociationAttribute psa;

                // Strings are enumerables of char but are stored unchanged; every other enumerable
                // member is replaced by a copy.
                if (memberType != typeof (string) && typeof (IEnumerable).IsAssignableFrom(memberType))
                {
                    // If it's IEnumerable, copy it - safely - before we serialize it. This helps
                    // avoid errors caused by the collection changing during our initial enumeration and record-taking run.
                    // Effectively what the code below is doing is converting M.ToArray() to SafeConstructList.Copy(M).
                    Type enumeratedType = memberType.GetEnumerableType();
                    Type tempListType = typeof (List<>).MakeGenericType(enumeratedType);
                    Type enumerableType = typeof (IEnumerable<>).MakeGenericType(enumeratedType);

                    // GetMethod("Copy") needs a single public method of that name; it is closed
                    // over the element type.
                    MethodInfo safeListCopyMethod =
                        typeof (SafeConstructList).GetMethod("Copy").MakeGenericMethod(enumeratedType);

                    // The stored value is the copy returned by SafeConstructList.Copy (rebuilt as the
                    // member type when that type cannot hold the copy; null stays null), typed as
                    // object, not the live member collection.
                    Expression copiedValue = Expression.Call(null, safeListCopyMethod, Expression.Convert(memberValue, enumerableType));
                    ConstructorInfo copyConstructor = memberType.GetConstructor(new[] {tempListType});
                    // Arrays never take the rebuild branch; deserialization instead accepts a
                    // stored List<E> for an array member and converts it with ToArray. Example: a
                    // member typed ObservableCollection<int> whose copy it cannot hold is rebuilt
                    // through its List<int> constructor.
                    if (!memberType.IsArray && !memberType.IsAssignableFrom(copiedValue.Type) && copyConstructor != null)
                    {
                        // The null test is on the original member value, so a null collection
                        // yields a typed null instead of a constructor call.
                        copiedValue = Expression.Condition(Expression.Equal(memberValue, Expression.Constant(null)), Expression.Constant(null, memberType), Expression.New(copyConstructor, copiedValue));
                    }
                    memberValue = Expression.Convert(copiedValue, typeof(object));
                }

                // Only the first ParameterAssociationAttribute found, inherited ones included, is
                // used; First throws if there is none.
                psa = member.GetCustomAttributes(typeof(ParameterAssociationAttribute), true).Cast<ParameterAssociationAttribute>().First();
                // The filter is applied at build time, so excluded members generate no code at
                // all. It applies only to plain members.
                if (parameterFilter == ParameterFilter.All || (parameterFilter == ParameterFilter.OnlyRequired && psa.Required) || (parameterFilter == ParameterFilter.OnlyOptional && !psa.Required))
                {
                    // Example: with ParameterName "Gain" and no context, an index of 2 yields
                    // ParameterIdentifier("Gain", 2) and a null index yields
                    // ParameterIdentifier("Gain"). A ContextName of "Amp" yields ("Amp", "Gain")
                    // and ignores the index.
                    if (psa.ContextName == null)
                    {
                        expressions.Add(Expression.Assign(identifier,
                                                          _identifierIndex.HasValue
                                                              ? Expression.New(identifierWithoutContextAndArrayIndexConstructor, Expression.Constant(psa.ParameterName), Expression.Constant(_identifierIndex.Value))
                                                              : Expression.New(identifierWithoutContextConstructor, Expression.Constant(psa.ParameterName))));
                    }
                    else
                    {
                        expressions.Add(Expression.Assign(identifier, Expression.New(identifierWithContextConstructor, Expression.Constant(psa.ContextName), Expression.Constant(psa.ParameterName))));
                    }

                    // Add throws ArgumentException at run time if two members map to the same
                    // identifier.
                    expressions.Add(Expression.Call(resultDictionary, addMethod, identifier, memberValue));
                }
            }

            #endregion
            #region Aggregate serialization attributes

            // Process the aggregate serializations

            foreach (MemberInfo aggregateMember in typeof (T).AggregateMembers())
            {
                // Resolved once, at build time, from the member's declared type and this
                // instance's index, then embedded as a constant; the runtime type of the member's
                // value is never consulted.
                CompiledDynamicParameterSerializer dynamicSerializer =
                    GetSubSerializer(aggregateMember.GetFieldOrPropertyType(), _identifierIndex);

                ParameterExpression enumerator;
                // Typed as KeyValuePair, so ForEach enumerates IEnumerable<KeyValuePair<...>>,
                // which the returned dictionary implements.
                ParameterExpression loopVariable = Expression.Parameter(typeof(KeyValuePair<ParameterIdentifier, object>));
                // The member value is boxed for UncheckedGetParameterValues. Each entry it returns
                // is copied with Add, so a nested key that equals an existing one throws.
                expressions.Add(ForEach(Expression.Call(Expression.Constant(dynamicSerializer), getParameterValuesMethod, Expression.Convert(Expression.MakeMemberAccess(inObj, aggregateMember), typeof(object))), //enumerable
                                        loopVariable, // loopVariable
                                        collectionSubsetIndex,
                                        Expression.Call(resultDictionary, addMethod, Expression.MakeMemberAccess(loopVariable, keyProperty), Expression.MakeMemberAccess(loopVariable, valueProperty)),  // body
                                        out enumerator));
                // The enumerator and loop variable created for this member must be declared in the
                // final block.
                localParameters.Add(enumerator);
                localParameters.Add(loopVariable);

            }

            #endregion
            #region Aggregate serialization attributes with collection lookups

            // Process the aggregate serializations

            foreach (MemberInfo aggregateMember in typeof (T).AggregateCollectionMembers())
            {
                // AssumePresetIndexes decides whether each element gets a serializer indexed by
                // its 1-based position or the shared unindexed one.
                bool perMemoryAssociation =
                    aggregateMember.GetCustomAttributes(typeof (IncludeAggregateParametersAttribute), true).Cast
                                                                                                             <IncludeAggregateParametersAttribute>().First().AssumePresetIndexes;

                // Checked while building, so this exception surfaces on the first call to
                // whichever public method triggers the build.
                if (perMemoryAssociation && _identifierIndex.HasValue)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Member {0} in type {1} may not have PerMemoryAssociation if the object itself is in a memory.",
                            aggregateMember, aggregateMember.DeclaringType));
                }

                ParameterExpression itemEnumerator;
                ParameterExpression subEnumerator;


                // Elements are typed object, so the member must enumerate as IEnumerable<object>.
                // Each element's runtime type selects its serializer.
                ParameterExpression enumerableLoopVariable = Expression.Parameter(typeof(object));
                ParameterExpression kvpLoopVariable = Expression.Parameter(typeof(KeyValuePair<ParameterIdentifier, object>));
                // Holds the serializer chosen for the current element within the outer loop body.
                ParameterExpression dynamicSerializer = Expression.Parameter(typeof(CompiledDynamicParameterSerializer));

                // For each element, GetSubSerializer runs at run time with the element's type and
                // either its 1-based position or null, and an inner loop copies that serializer's
                // entries. Example: two elements of one type with preset indexes use the cached
                // serializers for indexes 1 and 2; without preset indexes both use the key-0
                // serializer. Elements must be non-null, because GetType is called on each.
                expressions.Add(ForEach(Expression.MakeMemberAccess(inObj, aggregateMember),  //enumerable
                                        enumerableLoopVariable,
                                        localArrayIndex,

                                        Expression.Block(Expression.Assign(dynamicSerializer,
                                                                           perMemoryAssociation
                                                                               ? Expression.Call(Expression.Constant(this), getSubSerializerMethod, Expression.Call(enumerableLoopVariable, getTypeMethod), Expression.Convert(localArrayIndex, typeof(int?)))
                                                                               : Expression.Call(Expression.Constant(this), getSubSerializerMethod, Expression.Call(enumerableLoopVariable, getTypeMethod), Expression.Convert(Expression.Constant(null), typeof(int?)))),

                                        ForEach(Expression.Call(dynamicSerializer, getParameterValuesMethod, enumerableLoopVariable),   //enumerable
                                                             kvpLoopVariable ,  // loopVariable
                                                             collectionSubsetIndex,
                                                             Expression.Call(resultDictionary, addMethod, Expression.MakeMemberAccess(kvpLoopVariable, keyProperty), Expression.MakeMemberAccess(kvpLoopVariable, valueProperty)),  // body
                                                             out subEnumerator)), // body
                                        out itemEnumerator));

                // All five variables created for this member must be declared in the final block.
                localParameters.Add(itemEnumerator);
                localParameters.Add(subEnumerator);
                localParameters.Add(enumerableLoopVariable);
                localParameters.Add(kvpLoopVariable);
                localParameters.Add(dynamicSerializer);

            }

            #endregion

            #region Finish up

            // Return out local dictionary
            expressions.Add(resultDictionary);

            // Compile this method
            return Expression.Lambda<Func<T, Dictionary<ParameterIdentifier, object>>>(Expression.Block(new List<ParameterExpression>() {resultDictionary}.Concat(localParameters), expressions), inObj).Compile();

            #endregion
        }
        #endregion

        #region Deserializing

        /// <summary>
        /// Compiles an Action that, for each plain member whose identifier is in the dictionary,
        /// checks the value's type and assigns it. It then has nested serializers fill aggregate
        /// member objects and each element of aggregate collections. Aggregate objects and elements
        /// are only filled, never created or replaced. Elements are matched by position, so indexed
        /// lookups line up only if the collection keeps the order it had when serialized.
        /// </summary>
        private Action<Dictionary<ParameterIdentifier, object>, T> BuildDeserializeIntoMethod()
        {
            #region Un-LINQable (C# conversion-able) bits

            MethodInfo containsKeyMethod = typeof (Dictionary<ParameterIdentifier, object>).GetMethod("ContainsKey", new[] {typeof (ParameterIdentifier)});
            PropertyInfo itemProperty = typeof (Dictionary<ParameterIdentifier, object>).GetProperty("Item");
            MethodInfo getTypeMethod = typeof (object).GetMethod("GetType");
            // Invoked at run time on a constant Type, to test each stored value's runtime type.
            MethodInfo isAssignableFromMethod = typeof (Type).GetMethod("IsAssignableFrom");
            MethodInfo uncheckedDeserializerMethod = typeof (CompiledDynamicParameterSerializer).GetMethod("UncheckedDeserializeParametersInto", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            // The overload taking IEnumerable<string> joins the list StringList builds into the
            // mismatch message.
            MethodInfo stringConcatenatorMethod = typeof (string).GetMethod("Concat", new[] {typeof (IEnumerable<string>)});
            MethodInfo getSubSerializerMethod = GetType().GetMethod("GetSubSerializer", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            ConstructorInfo identifierWithContextConstructor = typeof (ParameterIdentifier).GetConstructor(new[] {typeof (string), typeof (string)});
            ConstructorInfo identifierWithoutContextConstructor = typeof (ParameterIdentifier).GetConstructor(new[] {typeof (string)});
            ConstructorInfo identifierWithoutContextAndArrayIndexConstructor = typeof (ParameterIdentifier).GetConstructor(new[] {typeof (string), typeof (int)});

            ConstructorInfo typeMismatchExceptionConstructor = typeof (InvalidOperationException).GetConstructor(new[] {typeof (string)});
            #endregion

            #region LinqExpression generation

            // Expression<Action<obj, Dictionary>> lambda method signature
            ParameterExpression inObj = Expression.Parameter(typeof (T));
            ParameterExpression items = Expression.Parameter(typeof (Dictionary<ParameterIdentifier, object>));

            // Local variables
            ParameterExpression value = Expression.Parameter(typeof (object), "value");
            // value and lookupId are reassigned for each member, so one pair serves every plain
            // member.
            ParameterExpression lookupId = Expression.Parameter(typeof (ParameterIdentifier), "id");
            ParameterExpression arrayIndex = Expression.Parameter(typeof (int));
            ParameterExpression loopStart = Expression.Parameter(typeof (int));
            ParameterExpression errorString = Expression.Parameter(typeof (string), "errorString");

            // Variables declared in the final block; the loop variables of aggregate collections
            // are appended to this list later.
            List<ParameterExpression> localParameters = new List<ParameterExpression> {value, lookupId, arrayIndex, loopStart, errorString};

            // Our method body: an ordered list of expressions.
            // Start the body of our expression
            List<Expression> expressions = new List<Expression>();


            #endregion

            #region Regular serialization attributes

            // Process all the regular serialization parameters
            foreach (MemberInfo member in typeof (T).ParameterAssociationMembers())
            {
                PropertyInfo propertyInfo = member as PropertyInfo;
                if (propertyInfo != null)
                {
                    // Checked at build time. A property without a setter, or a readonly field,
                    // fails the whole build even if the dictionary would never contain its key.
                    if (!propertyInfo.CanWrite)
                    {
                        throw new InvalidOperationException(FormattableString.Invariant($"Cannot deserialize into the {propertyInfo.DeclaringType.Name}.{propertyInfo.Name} property because it has no setter."));
                    }
                }
                else
                {
                    FieldInfo fieldInfo = (FieldInfo) member;
                    if (fieldInfo.IsInitOnly)
                    {
                        throw new InvalidOperationException(FormattableString.Invariant($"Cannot deserialize into the {member.DeclaringType.Name}.{member.Name} field because it is read-only."));
                    }
                }

                MethodInfo convertToArrayMethod = null;
                Type actualListType = null;
                Type memberType = member.GetFieldOrPropertyType();

                // Array members accept either an instance of the array type or a List<E>. Example:
                // a stored List<int> {1, 2} becomes int[] {1, 2} through ToArray.
                if (memberType.IsArray)
                {
                    Type elementType = memberType.GetElementType();
                    actualListType = typeof (List<>).MakeGenericType(elementType);
                    convertToArrayMethod = actualListType.GetMethod("ToArray");
                }

                ParameterAssociationAttribute psa = member.GetCustomAttributes(typeof (ParameterAssociationAttribute), true).Cast<ParameterAssociationAttribute>().First();
                
                // Built exactly as in BuildSerializingMethod, so keys written there are found
                // here.
                if (psa.ContextName == null)
                {
                    expressions.Add(Expression.Assign(lookupId,
                                                      _identifierIndex.HasValue ?
                                                        Expression.New(identifierWithoutContextAndArrayIndexConstructor, Expression.Constant(psa.ParameterName), Expression.Constant(_identifierIndex.Value))
                                                        : Expression.New(identifierWithoutContextConstructor, Expression.Constant(psa.ParameterName))));
                }
                else
                {
                    expressions.Add(Expression.Assign(lookupId, Expression.New(identifierWithContextConstructor, Expression.Constant(psa.ContextName), Expression.Constant(psa.ParameterName))));
                }

                // Nothing happens unless the key is present. For arrays, the List<E> branch
                // requires that exact type; any other value is cast to the array type. A null
                // value, or one whose type the member accepts, is then assigned. Anything else
                // throws InvalidOperationException naming the parameter. Example: a string stored
                // for an int member fails IsAssignableFrom, which throws "Types do not match for "
                // plus the name.
                expressions.Add(Expression.IfThen(Expression.Call(items, containsKeyMethod, lookupId), // if (items.ContainsKey(id)) {
                                                  Expression.Block(
                                                        (convertToArrayMethod == null)
                                                          ? Expression.Assign(value, Expression.Property(items, itemProperty, lookupId))
                                                          : Expression.Assign(value, 
                                                                              Expression.Condition(Expression.AndAlso(Expression.NotEqual(Expression.Property(items, itemProperty, lookupId), Expression.Constant(null)), Expression.Equal(Expression.Call(Expression.Property(items, itemProperty, lookupId), getTypeMethod), Expression.Constant(actualListType))), // if (parameters[Id] != null && parameters[Id].GetType() == typeof(List<T>)) {
                                                                                                   Expression.Call(Expression.Convert(Expression.Property(items, itemProperty, lookupId), actualListType), convertToArrayMethod), // ((List<T>) (parameters[Id])).ToArray();
                                                                                                   Expression.Convert(Expression.Property(items, itemProperty, lookupId), memberType))), // } else { (T) (parameters[Id]); }

                                                  // value = parameters[id]

                                                  Expression.IfThenElse(Expression.OrElse(Expression.Equal(value, Expression.Constant(null)), Expression.Call(Expression.Constant(memberType), isAssignableFromMethod, Expression.Call(value, getTypeMethod))), // if (value == null || memberType.IsAssignableFrom(value.GetType()))
                                                                        Expression.Assign(Expression.MakeMemberAccess(inObj, member), Expression.Convert(value, member.GetFieldOrPropertyType())),
                                                                        Expression.Block(
                                                                            Expression.Assign(errorString, Expression.Call(stringConcatenatorMethod, StringList(Expression.Constant("Types do not match for "), Expression.Constant(psa.ParameterName)))),
                                                                            Expression.Throw(Expression.New(typeMismatchExceptionConstructor, errorString), typeof (void)))))));
            }

            #endregion

            #region Aggregate serialization attributes

            // Process the aggregate serialization attributes
            foreach (MemberInfo member in typeof (T).AggregateMembers())
            {
                // As in serialization, the nested serializer inherits this serializer's identifier
                // index, so the nested keys written and the keys looked up match.
                CompiledDynamicParameterSerializer dynamicSerializer = GetSubSerializer(member.GetFieldOrPropertyType(), _identifierIndex);
                // Deserializes into the object the member already holds, boxed to object; the
                // member itself is not reassigned.
                expressions.Add(Expression.Call(Expression.Constant(dynamicSerializer), uncheckedDeserializerMethod, items, Expression.Convert(Expression.MakeMemberAccess(inObj, member), typeof (object))));
            }

            #endregion

            #region Aggregate serialization attributes with collection lookups

            // Mirrors the serializing loop, so indexes and serializers are chosen the same way for
            // each element.
            foreach (MemberInfo member in typeof (T).AggregateCollectionMembers())
            {
                bool perMemoryAssociation =
                    member.GetCustomAttributes(typeof (IncludeAggregateParametersAttribute), true).Cast
                                                                                                   <IncludeAggregateParametersAttribute>().First().AssumePresetIndexes;

                // Same build-time restriction as when serializing: preset element indexes cannot
                // be combined with this instance's own index.
                if (perMemoryAssociation && _identifierIndex.HasValue)
                {
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Member {0} in type {1} may not have PerMemoryAssociation if the object itself is in a memory.",
                            member, member.DeclaringType));
                }

                ParameterExpression enumerableLoopVariable = Expression.Parameter(typeof (object));
                ParameterExpression loopEnd;
                
                // For each element at its 1-based position, picks a serializer from the element's
                // runtime type and either that position or null. That serializer then reads the
                // shared dictionary into the element.
                expressions.Add(
                    ForEach(
                        Expression.MakeMemberAccess(inObj, member),
                        enumerableLoopVariable,
                        arrayIndex,
                        Expression.Call(
                                (perMemoryAssociation)
                                     ? Expression.Call(
                                              Expression.Constant(this), getSubSerializerMethod,
                                              Expression.Call(enumerableLoopVariable, getTypeMethod),
                                              Expression.Convert(arrayIndex, typeof (int?)))
                                     : Expression.Call(
                                              Expression.Constant(this), getSubSerializerMethod,
                                              Expression.Call(enumerableLoopVariable, getTypeMethod),
                                              Expression.Convert(Expression.Constant(null), typeof (int?))),
                                uncheckedDeserializerMethod,
                                items,
                                enumerableLoopVariable),
                        out loopEnd));

                // Both variables must be declared in the final block.
                localParameters.Add(enumerableLoopVariable);
                localParameters.Add(loopEnd);

            }
            #endregion

            #region Finish up

            // If we didn't generate any expressions, add an Empty() because a block needs at least one expression.
            if (!expressions.Any())
            {
                expressions.Add(Expression.Empty());
            }

            // Compile the method and return it
            return Expression.Lambda<Action<Dictionary<ParameterIdentifier, object>, T>>(Expression.Block(localParameters, expressions), items, inObj).Compile();

            #endregion
        }

        #endregion

        #region LINQ loop generator

        /// <summary>
        /// Builds a loop over enumerable through IEnumerable&lt;variable.Type&gt;.GetEnumerator.
        /// The counter is set to 0, and on each MoveNext the loop assigns Current, adds 1 to the
        /// counter and runs body; it breaks when MoveNext returns false. The counter is raised
        /// before body, so body sees 1 for the first element, which matters because
        /// GetSubSerializer rejects 0. The caller must declare variable, counter and the enumerator
        /// handed out here as block variables.
        /// </summary>
        private static Expression ForEach(Expression enumerable, ParameterExpression variable, ParameterExpression counter, Expression body, out ParameterExpression enumerator)
        {
            // The enumerable expression's type must be assignable to this interface, otherwise
            // Expression.Call throws while building.
            MethodInfo getEnumeratorMethod = typeof (IEnumerable<>).MakeGenericType(variable.Type).GetMethod("GetEnumerator");
            enumerator = Expression.Variable(getEnumeratorMethod.ReturnType);

            // MoveNext comes from the non-generic IEnumerator, which the generic enumerator type
            // extends.
            MethodInfo moveNextMethod = typeof (IEnumerator).GetMethod("MoveNext");
            PropertyInfo propertyInfo = enumerator.Type.GetProperty("Current");
            LabelTarget breakLabel = Expression.Label();

            return Expression.Block(Expression.Assign(enumerator, Expression.Call(enumerable, getEnumeratorMethod)),
                                    Expression.Assign(counter, Expression.Constant(0)),
                                    Expression.Loop(
                                        Expression.IfThenElse(
                                            Expression.Call(enumerator, moveNextMethod),
                                            Expression.Block(new List<Expression>
                                            {
                                                // For each 
                                                Expression.Assign(variable, Expression.MakeMemberAccess(enumerator, propertyInfo)),

                                                // Increment the counter we've been passed
                                                Expression.AddAssign(counter, Expression.Constant(1)),

                                                // Iterate the expression
                                                body
                                            }),
                                            Expression.Break(breakLabel))
                                        , breakLabel));
        }

        #endregion

        #region Expression helper methods

        /// <summary>
        /// Creates a List&lt;string&gt; whose initializer calls Add with each expression in order.
        /// The result feeds string.Concat(IEnumerable&lt;string&gt;).
        /// </summary>
        private static Expression StringList(params Expression[] errorStrings)
        {
            return Expression.ListInit(Expression.New(typeof (List<string>)), errorStrings);
        }

        #endregion
    }
}
