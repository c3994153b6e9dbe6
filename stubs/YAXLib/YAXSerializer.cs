// Stand-in for the outside YAXLib XML serialization library (not served as a package here): an
// attribute-driven XML serializer over System.Xml.Linq and reflection, written from what the
// repository's files call (constructor with a type, Serialize to a string, Deserialize from one)
// and from the attributes they place on their types.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using YAXLib.Attributes;
using YAXLib.Customization;
using YAXLib.Enums;
using YAXLib.Exceptions;

namespace YAXLib
{
    /// <summary>
    /// Writes an object of the given type as XML and reads it back. Members are chosen by the type's
    /// <see cref="YAXSerializableTypeAttribute"/> (public properties when it has none) and by the
    /// member attributes; a member carrying any of the member attributes takes part whatever the
    /// type's choice. A null value is written as an element marked xsi:nil, and a value whose type
    /// differs from the declared one carries xsi:type. A member missing on reading keeps the value
    /// the constructor gave it, takes its DefaultValue when marked YAXErrorIfMissed(Ignore), and
    /// fails when marked YAXErrorIfMissed(Error).
    /// </summary>
    public class YAXSerializer
    {
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XName NilName = Xsi + "nil";
        private static readonly XName TypeName = Xsi + "type";
        private static readonly ConcurrentDictionary<Type, TypeSpec> TypeSpecs = new();

        private readonly Type _type;
        private readonly HashSet<object> _objectsBeingWritten = new(ReferenceEqualityComparer.Instance);

        public YAXSerializer(Type type)
        {
            _type = type ?? throw new ArgumentNullException(nameof(type));
        }

        /// <summary>Returns the XML of <paramref name="obj"/>, without an XML declaration.</summary>
        public string Serialize(object obj)
        {
            _objectsBeingWritten.Clear();
            var root = WriteElement(GetTypeSpec(obj?.GetType() ?? _type).ElementName, obj, _type, null);
            if (root.DescendantsAndSelf().Attributes().Any(a => a.Name.Namespace == Xsi))
            {
                root.SetAttributeValue(XNamespace.Xmlns + "xsi", Xsi.NamespaceName);
            }

            return root.ToString();
        }

        /// <summary>Reads an object of the serializer's type from XML text.</summary>
        public object Deserialize(string input)
        {
            XElement root;
            try
            {
                root = XElement.Parse(input);
            }
            catch (System.Xml.XmlException ex)
            {
                // Malformed XML throws YAXBadlyFormedInput in this stub, whereas real YAXLib
                // reports it as a YAXBadlyFormedXML exception.
                throw new YAXBadlyFormedInput(_type.Name, input, ex);
            }

            return ReadElement(root, _type, null);
        }

        #region Writing

        private XElement WriteElement(XName name, object value, Type declaredType, MemberSpec member)
        {
            var element = new XElement(name);
            if (value == null)
            {
                element.SetAttributeValue(NilName, "true");
                return element;
            }

            var type = value.GetType();
            if (type != declaredType && Nullable.GetUnderlyingType(declaredType) != type && !IsSimple(declaredType))
            {
                // This stub marks a value whose runtime type differs from the declared one with
                // the standard xsi:type attribute, and ResolveType reads it back from there. Real
                // YAXLib instead records the runtime type in its own realtype attribute under its
                // own namespace.
                element.SetAttributeValue(TypeName, type.FullName);
            }

            var custom = member?.CustomSerializer ?? GetTypeSpec(type).CustomSerializer;
            if (custom != null)
            {
                custom.Invoke("SerializeToElement", value, element, new Context(type, member?.Member));
            }
            else if (IsSimple(type))
            {
                element.Value = ToText(value);
            }
            else if (IsDictionary(type, member))
            {
                WriteDictionary(element, (IEnumerable)value, member?.Dictionary);
            }
            else if (IsCollection(type, member))
            {
                WriteCollection(element, (IEnumerable)value, member?.Collection);
            }
            else if (!WriteMembers(element, value, type))
            {
                return null;
            }

            return element;
        }

        /// <summary>Writes the members; false when the object is already being written further up.</summary>
        private bool WriteMembers(XElement element, object obj, Type type)
        {
            var spec = GetTypeSpec(type);
            if (!type.IsValueType && !_objectsBeingWritten.Add(obj))
            {
                if (spec.Options.HasFlag(YAXSerializationOptions.ThrowUponSerializingCyclingReferences))
                {
                    throw new YAXCannotSerializeSelfReferentialTypes(type);
                }

                return false;
            }

            foreach (var member in spec.Members)
            {
                var value = member.GetValue(obj);
                if (value == null && (member.DontSerializeIfNull || spec.Options.HasFlag(YAXSerializationOptions.DontSerializeNullObjects)))
                {
                    continue;
                }

                if (member.AsAttribute || (spec.Options.HasFlag(YAXSerializationOptions.SerializeAsAttributes) && CanBeText(member.Type, member)))
                {
                    if (value == null)
                    {
                        continue;
                    }

                    var attribute = new XAttribute(member.XmlName, string.Empty);
                    var custom = member.CustomSerializer ?? GetTypeSpec(value.GetType()).CustomSerializer;
                    if (custom != null)
                    {
                        custom.Invoke("SerializeToAttribute", value, attribute, new Context(member.Type, member.Member));
                    }
                    else
                    {
                        attribute.Value = ToText(value, member);
                    }

                    element.Add(attribute);
                    continue;
                }

                if (member.Comment != null)
                {
                    element.Add(new XComment(member.Comment));
                }

                if (value != null && member.Collection?.SerializationType == YAXCollectionSerializationTypes.RecursiveWithNoContainingElement)
                {
                    WriteCollection(element, (IEnumerable)value, member.Collection);
                }
                else if (value != null && member.Collection?.SerializationType == YAXCollectionSerializationTypes.Serially)
                {
                    element.Add(new XElement(member.XmlName, ToText(value, member)));
                }
                else
                {
                    element.Add(WriteElement(member.XmlName, value, member.Type, member));
                }
            }

            _objectsBeingWritten.Remove(obj);
            return true;
        }

        private void WriteCollection(XElement element, IEnumerable items, YAXCollectionAttribute collection)
        {
            var itemType = GetItemType(items.GetType());
            var itemName = collection?.EachElementName ?? GetTypeSpec(itemType).ElementName.LocalName;
            foreach (var item in items)
            {
                element.Add(WriteElement(itemName, item, itemType, null));
            }
        }

        private void WriteDictionary(XElement element, IEnumerable pairs, YAXDictionaryAttribute dictionary)
        {
            var (keyType, valueType) = GetPairTypes(pairs.GetType());
            var pairName = dictionary?.EachPairName ?? "KeyValuePairOf" + FriendlyName(keyType) + FriendlyName(valueType);
            foreach (var pair in pairs)
            {
                var pairType = pair.GetType();
                var key = pairType.GetProperty("Key")!.GetValue(pair);
                var value = pairType.GetProperty("Value")!.GetValue(pair);
                var pairElement = new XElement(pairName);
                WritePairPart(pairElement, dictionary?.KeyName ?? "Key", key, keyType, dictionary?.SerializeKeyAs ?? YAXNodeTypes.Element);
                WritePairPart(pairElement, dictionary?.ValueName ?? "Value", value, valueType, dictionary?.SerializeValueAs ?? YAXNodeTypes.Element);
                element.Add(pairElement);
            }
        }

        private void WritePairPart(XElement pairElement, string name, object value, Type declaredType, YAXNodeTypes nodeType)
        {
            if (nodeType == YAXNodeTypes.Element || value == null)
            {
                pairElement.Add(WriteElement(name, value, declaredType, null));
            }
            else if (nodeType == YAXNodeTypes.Attribute)
            {
                pairElement.SetAttributeValue(name, ToText(value));
            }
            else
            {
                pairElement.Add(CanBeText(declaredType, null) ? ToText(value) : WriteElement(name, value, declaredType, null).Nodes());
            }
        }

        #endregion

        #region Reading

        private object ReadElement(XElement element, Type declaredType, MemberSpec member)
        {
            if ((bool?)element.Attribute(NilName) == true)
            {
                return null;
            }

            var type = ResolveType(element, declaredType);
            var custom = member?.CustomSerializer ?? GetTypeSpec(type).CustomSerializer;
            if (custom != null)
            {
                return custom.Invoke("DeserializeFromElement", element, new Context(type, member?.Member));
            }

            if (IsSimple(type))
            {
                return FromText(element.Value, type, element.Name.LocalName);
            }

            if (IsDictionary(type, member))
            {
                return ReadDictionary(element, type, member?.Dictionary);
            }

            if (IsCollection(type, member))
            {
                return ReadCollection(element.Elements(), type);
            }

            return ReadMembers(element, type);
        }

        private object ReadMembers(XElement element, Type type)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                throw new YAXException($"The element '{element.Name}' names no concrete type for '{type}'.");
            }

            var spec = GetTypeSpec(type);
            var obj = CreateInstance(type);
            foreach (var member in spec.Members.Where(m => m.CanSet))
            {
                object value;
                if (member.AsAttribute || (spec.Options.HasFlag(YAXSerializationOptions.SerializeAsAttributes) && CanBeText(member.Type, member)))
                {
                    var attribute = element.Attribute(member.XmlName);
                    if (attribute == null)
                    {
                        HandleMissing(obj, member, true);
                        continue;
                    }

                    var custom = member.CustomSerializer ?? GetTypeSpec(member.Type).CustomSerializer;
                    value = custom != null
                        ? custom.Invoke("DeserializeFromAttribute", attribute, new Context(member.Type, member.Member))
                        : FromText(attribute.Value, member.Type, member.XmlName, member);
                }
                else if (member.Collection?.SerializationType == YAXCollectionSerializationTypes.RecursiveWithNoContainingElement)
                {
                    var itemName = member.Collection.EachElementName ?? GetTypeSpec(GetItemType(member.Type)).ElementName.LocalName;
                    value = ReadCollection(element.Elements(itemName), member.Type);
                }
                else
                {
                    var child = element.Element(member.XmlName);
                    if (child == null)
                    {
                        HandleMissing(obj, member, false);
                        continue;
                    }

                    value = member.Collection?.SerializationType == YAXCollectionSerializationTypes.Serially && (bool?)child.Attribute(NilName) != true
                        ? FromText(child.Value, member.Type, member.XmlName, member)
                        : ReadElement(child, member.Type, member);
                }

                member.SetValue(obj, value);
            }

            return obj;
        }

        private static void HandleMissing(object obj, MemberSpec member, bool isAttribute)
        {
            var errorIfMissed = member.ErrorIfMissed;
            if (errorIfMissed?.TreatAs == YAXExceptionTypes.Error)
            {
                throw isAttribute ? new YAXAttributeMissingException(member.XmlName) : new YAXElementMissingException(member.XmlName);
            }

            if (errorIfMissed?.TreatAs == YAXExceptionTypes.Ignore && errorIfMissed.HasDefaultValue)
            {
                var defaultValue = errorIfMissed.DefaultValue;
                member.SetValue(obj, defaultValue == null || member.Type.IsInstanceOfType(defaultValue)
                    ? defaultValue
                    : Convert.ChangeType(defaultValue, Nullable.GetUnderlyingType(member.Type) ?? member.Type, CultureInfo.InvariantCulture));
            }
        }

        private object ReadCollection(IEnumerable<XElement> itemElements, Type collectionType)
        {
            var itemType = GetItemType(collectionType);
            var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
            foreach (var itemElement in itemElements)
            {
                items.Add(ReadElement(itemElement, itemType, null));
            }

            return ToCollectionType(items, collectionType, itemType);
        }

        private object ReadDictionary(XElement element, Type dictionaryType, YAXDictionaryAttribute dictionary)
        {
            var (keyType, valueType) = GetPairTypes(dictionaryType);
            var concreteType = dictionaryType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : dictionaryType;
            var result = (IDictionary)CreateInstance(concreteType);
            foreach (var pairElement in element.Elements())
            {
                var key = ReadPairPart(pairElement, dictionary?.KeyName ?? "Key", keyType, dictionary?.SerializeKeyAs ?? YAXNodeTypes.Element);
                var value = ReadPairPart(pairElement, dictionary?.ValueName ?? "Value", valueType, dictionary?.SerializeValueAs ?? YAXNodeTypes.Element);
                result.Add(key!, value);
            }

            return result;
        }

        private object ReadPairPart(XElement pairElement, string name, Type type, YAXNodeTypes nodeType)
        {
            var child = pairElement.Element(name);
            if (nodeType == YAXNodeTypes.Element || child != null)
            {
                return child == null ? throw new YAXElementMissingException(name) : ReadElement(child, type, null);
            }

            if (nodeType == YAXNodeTypes.Attribute)
            {
                var attribute = pairElement.Attribute(name) ?? throw new YAXAttributeMissingException(name);
                return FromText(attribute.Value, type, name);
            }

            return CanBeText(type, null) ? FromText(pairElement.Value, type, name) : ReadElement(pairElement, type, null);
        }

        private static Type ResolveType(XElement element, Type declaredType)
        {
            var typeName = (string)element.Attribute(TypeName);
            if (typeName == null)
            {
                return Nullable.GetUnderlyingType(declaredType) ?? declaredType;
            }

            return Type.GetType(typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                ?? throw new YAXException($"The type '{typeName}' of element '{element.Name}' is not known.");
        }

        private static object CreateInstance(Type type)
        {
            var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private static object ToCollectionType(IList items, Type collectionType, Type itemType)
        {
            if (collectionType.IsArray)
            {
                var array = Array.CreateInstance(itemType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }

            if (collectionType.IsInstanceOfType(items))
            {
                return items;
            }

            var collection = CreateInstance(collectionType);
            var add = collectionType.GetMethod("Add", new[] { itemType }) ?? throw new YAXException($"Items cannot be added to '{collectionType}'.");
            foreach (var item in items)
            {
                add.Invoke(collection, new[] { item });
            }

            return collection;
        }

        #endregion

        #region Values and types

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version)
                || type == typeof(byte[]);
        }

        private static bool CanBeText(Type type, MemberSpec member)
        {
            return IsSimple(type) || member?.CustomSerializer != null || GetTypeSpec(type).CustomSerializer != null
                || member?.Collection?.SerializationType == YAXCollectionSerializationTypes.Serially
                || (IsCollection(type, member) && !IsDictionary(type, member) && IsSimple(GetItemType(type)));
        }

        private static bool IsCollection(Type type, MemberSpec member)
        {
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && member?.NotCollection != true
                && !type.IsDefined(typeof(YAXNotCollectionAttribute), true);
        }

        private static bool IsDictionary(Type type, MemberSpec member)
        {
            return IsCollection(type, member) && FindGenericInterface(type, typeof(IDictionary<,>)) != null;
        }

        private static Type FindGenericInterface(Type type, Type genericInterface)
        {
            return type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface);
        }

        private static Type GetItemType(Type collectionType)
        {
            return collectionType.IsArray ? collectionType.GetElementType()! : FindGenericInterface(collectionType, typeof(IEnumerable<>))?.GetGenericArguments()[0] ?? typeof(object);
        }

        private static (Type Key, Type Value) GetPairTypes(Type dictionaryType)
        {
            var arguments = FindGenericInterface(dictionaryType, typeof(IDictionary<,>))!.GetGenericArguments();
            return (arguments[0], arguments[1]);
        }

        private static string ToText(object value, MemberSpec member = null)
        {
            var custom = member?.CustomSerializer ?? GetTypeSpec(value.GetType()).CustomSerializer;
            if (custom != null)
            {
                return (string)custom.Invoke("SerializeToValue", value, new Context(value.GetType(), member?.Member));
            }

            switch (value)
            {
                case string text: return text;
                case byte[] bytes: return Convert.ToBase64String(bytes);
                case DateTime dateTime: return dateTime.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dateTimeOffset: return dateTimeOffset.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan timeSpan: return timeSpan.ToString("c", CultureInfo.InvariantCulture);
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items:
                    var separator = member?.Collection?.SeparateBy ?? " ";
                    return string.Join(separator, items.Cast<object>().Select(item => ToText(item)));
                default: return value.ToString();
            }
        }

        private static object FromText(string text, Type type, string name, MemberSpec member = null)
        {
            var custom = member?.CustomSerializer ?? GetTypeSpec(type).CustomSerializer;
            if (custom != null)
            {
                return custom.Invoke("DeserializeFromValue", text, new Context(type, member?.Member));
            }

            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (underlying == typeof(string)) return text;
                if (underlying == typeof(byte[])) return Convert.FromBase64String(text);
                if (underlying.IsEnum) return Enum.Parse(underlying, text, true);
                if (underlying == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (underlying == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
                if (underlying == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                if (underlying == typeof(Guid)) return Guid.Parse(text);
                if (underlying == typeof(Version)) return Version.Parse(text);
                if (IsCollection(underlying, member))
                {
                    var itemType = GetItemType(underlying);
                    var separator = member?.Collection?.SeparateBy ?? " ";
                    var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType))!;
                    foreach (var part in text.Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        items.Add(FromText(part, itemType, name));
                    }

                    return ToCollectionType(items, underlying, itemType);
                }

                return Convert.ChangeType(text.Trim(), underlying, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException || ex is InvalidCastException)
            {
                throw new YAXBadlyFormedInput(name, text, ex);
            }
        }

        private static string FriendlyName(Type type)
        {
            if (type.IsArray)
            {
                return "ArrayOf" + FriendlyName(type.GetElementType()!);
            }

            if (!type.IsGenericType)
            {
                return type.Name;
            }

            var name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "Of" + string.Concat(type.GetGenericArguments().Select(FriendlyName));
        }

        private static TypeSpec GetTypeSpec(Type type) => TypeSpecs.GetOrAdd(type, t => new TypeSpec(t));

        #endregion

        #region Reflection model

        /// <summary>What the attributes of a type say about its serialization.</summary>
        private sealed class TypeSpec
        {
            public TypeSpec(Type type)
            {
                var typeAttribute = type.GetCustomAttribute<YAXSerializableTypeAttribute>(true);
                var fields = typeAttribute?.FieldsToSerialize ?? YAXSerializationFields.PublicPropertiesOnly;
                Options = typeAttribute?.Options ?? YAXSerializationOptions.SerializeNullObjects;
                ElementName = type.GetCustomAttribute<YAXSerializeAsAttribute>(true)?.SerializeAs ?? FriendlyName(type);
                var customType = type.GetCustomAttribute<YAXCustomSerializerAttribute>(true)?.CustomSerializerType;
                CustomSerializer = customType == null ? null : new CustomSerializer(customType);
                Members = IsSimple(type) || CustomSerializer != null ? new List<MemberSpec>() : CollectMembers(type, fields);
            }

            public XName ElementName { get; }

            public YAXSerializationOptions Options { get; }

            public CustomSerializer CustomSerializer { get; }

            public IReadOnlyList<MemberSpec> Members { get; }

            private static List<MemberSpec> CollectMembers(Type type, YAXSerializationFields fields)
            {
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }

                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var members = new List<MemberSpec>();
                var seenProperties = new HashSet<string>();
                foreach (var t in Enumerable.Reverse(chain))
                {
                    var declared = new List<MemberSpec>();
                    foreach (var field in t.GetFields(flags).Where(f => !f.IsDefined(typeof(CompilerGeneratedAttribute)) && !f.Name.Contains('<')))
                    {
                        if (IsChosen(field, fields == YAXSerializationFields.AllFields))
                        {
                            declared.Add(new MemberSpec(field, field.FieldType));
                        }
                    }

                    foreach (var property in t.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod != null))
                    {
                        if (!seenProperties.Add(property.Name))
                        {
                            continue;
                        }

                        var spec = new MemberSpec(property, property.PropertyType);
                        var byType = spec.CanSet && fields switch
                        {
                            YAXSerializationFields.AllFields or YAXSerializationFields.PropertiesOnly => true,
                            YAXSerializationFields.PublicPropertiesOnly or YAXSerializationFields.PublicProperties => property.GetMethod.IsPublic,
                            _ => false
                        };
                        if (IsChosen(property, byType))
                        {
                            declared.Add(spec);
                        }
                    }

                    members.InsertRange(0, declared);
                }

                return members;
            }

            private static bool IsChosen(MemberInfo member, bool chosenByType)
            {
                if (member.IsDefined(typeof(YAXDontSerializeAttribute), true))
                {
                    return false;
                }

                var memberType = member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
                return !typeof(Delegate).IsAssignableFrom(memberType)
                    && (chosenByType || member.GetCustomAttributes(typeof(YAXBaseAttribute), true).Length > 0);
            }
        }

        /// <summary>One serialized field or property and what its attributes say.</summary>
        private sealed class MemberSpec
        {
            private readonly FieldInfo _field;
            private readonly PropertyInfo _property;
            private readonly FieldInfo _backingField;

            public MemberSpec(MemberInfo member, Type type)
            {
                Member = member;
                Type = type;
                _field = member as FieldInfo;
                _property = member as PropertyInfo;
                if (_property != null && _property.SetMethod == null)
                {
                    _backingField = _property.DeclaringType!.GetField($"<{_property.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                }

                XmlName = member.GetCustomAttribute<YAXSerializeAsAttribute>(true)?.SerializeAs ?? member.Name;
                AsAttribute = member.IsDefined(typeof(YAXAttributeForClassAttribute), true);
                DontSerializeIfNull = member.IsDefined(typeof(YAXDontSerializeIfNullAttribute), true);
                NotCollection = member.IsDefined(typeof(YAXNotCollectionAttribute), true);
                ErrorIfMissed = member.GetCustomAttribute<YAXErrorIfMissedAttribute>(true);
                Collection = member.GetCustomAttribute<YAXCollectionAttribute>(true);
                Dictionary = member.GetCustomAttribute<YAXDictionaryAttribute>(true);
                Comment = member.GetCustomAttribute<YAXCommentAttribute>(true)?.Comment;
                var customType = member.GetCustomAttribute<YAXCustomSerializerAttribute>(true)?.CustomSerializerType;
                CustomSerializer = customType == null ? null : new CustomSerializer(customType);
            }

            public MemberInfo Member { get; }

            public Type Type { get; }

            public string XmlName { get; }

            public bool AsAttribute { get; }

            public bool DontSerializeIfNull { get; }

            public bool NotCollection { get; }

            public YAXErrorIfMissedAttribute ErrorIfMissed { get; }

            public YAXCollectionAttribute Collection { get; }

            public YAXDictionaryAttribute Dictionary { get; }

            public string Comment { get; }

            public CustomSerializer CustomSerializer { get; }

            public bool CanSet => _field != null || _property.SetMethod != null || _backingField != null;

            public object GetValue(object obj) => _field != null ? _field.GetValue(obj) : _property.GetValue(obj);

            public void SetValue(object obj, object value)
            {
                if (_field != null)
                {
                    _field.SetValue(obj, value);
                }
                else if (_property.SetMethod != null)
                {
                    _property.SetValue(obj, value);
                }
                else
                {
                    _backingField.SetValue(obj, value);
                }
            }
        }

        /// <summary>Calls an <see cref="ICustomSerializer{T}"/> whose T is known only at run time.</summary>
        private sealed class CustomSerializer
        {
            private readonly object _instance;
            private readonly Type _interface;

            public CustomSerializer(Type serializerType)
            {
                _interface = serializerType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICustomSerializer<>))
                    ?? throw new YAXException($"'{serializerType}' is not an ICustomSerializer<T>.");
                _instance = Activator.CreateInstance(serializerType, true);
            }

            public object Invoke(string method, params object[] arguments)
            {
                try
                {
                    return _interface.GetMethod(method)!.Invoke(_instance, arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
        }

        private sealed class Context : ISerializationContext
        {
            public Context(Type typeContext, MemberInfo memberInfo)
            {
                TypeContext = typeContext;
                MemberInfo = memberInfo;
            }

            public Type TypeContext { get; }

            public MemberInfo MemberInfo { get; }
        }

        #endregion
    }
}
