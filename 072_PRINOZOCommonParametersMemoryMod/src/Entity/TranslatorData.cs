/*
 * Holds a translator's name, its type and a property bag, and adds serialization, deep copying and
 * value equality. JSON writes the dictionary directly and YAX writes it as TranslatorProperty
 * pairs. Protobuf sees only a private string property that flattens the dictionary into
 * pipe-separated text and rebuilds it on read. DeepClone, Equals and GetHashCode all treat the
 * dictionary by its contents, so two instances with the same entries in any order compare and hash
 * alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Utils;

using ProtoBuf;

using YAXLib.Attributes;

namespace PRINOZO.Common.Parameters.MemoryModel.Entity
{
    /// <summary>
    /// DTO for conversion of a parameter's NVS value to DSP value
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    [ProtoContract]
    public record TranslatorData : IDeepCloneable<TranslatorData>
    {
        /// <summary>
        /// Gets or sets the name of the translator.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [ProtoMember(1)]
        [Newtonsoft.Json.JsonProperty]
        public string TranslatorName { get; set; }

        /// <summary>
        /// Gets or sets the type of the translator.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [ProtoMember(2)]
        [Newtonsoft.Json.JsonProperty]
        public string TranslatorType { get; set; }

        /// <summary>
        /// Gets or sets the translator properties.
        /// </summary>
        /// <value>
        /// The translator properties.
        /// </value>
        [Newtonsoft.Json.JsonProperty]
        [YAXDictionary(EachPairName = "TranslatorProperty")]
        public Dictionary<string, object> TranslatorProperties { get; set; }

        /// <summary>
        /// 'hack' to remove the values from the Dictionary from the proto file signature
        /// </summary>
        /// <value>
        /// The translator properties
        /// </value>
        [ProtoMember(3)]
        [YAXDontSerialize]
        private string TranslatorProperties_Serialized
        {
            // The layout is the entry count, then, for each entry, its key, a one-letter type tag
            // and the value text, all joined by '|'. For example, a dictionary holding gain = 2.5
            // and shift = 3 gives "2|gain|d|2.5|shift|i|3", in the dictionary's enumeration order.
            get
            {
                List<string> items = new List<string>();
                if (TranslatorProperties == null)
                {
                    // A null dictionary is written the same way as an empty one, so it reads back
                    // as an empty dictionary rather than null.
                    items.Add("0");
                }
                else
                {
                    items.Add(TranslatorProperties.Count.ToString(CultureInfo.InvariantCulture));
                    foreach (KeyValuePair<string, object> kvp in TranslatorProperties)
                    {
                        items.Add(kvp.Key);
                        // Only double, int, uint, bool, byte and string values get a tag, and
                        // these letters must match the ones the setter checks.
                        if (kvp.Value is double)
                        {
                            double dCast = (double)kvp.Value;
                            items.Add("d");
                            items.Add(dCast.ToString(CultureInfo.InvariantCulture));
                        }
                        else if (kvp.Value is int)
                        {
                            items.Add("i");
                            items.Add(kvp.Value.ToString());
                        }
                        else if (kvp.Value is uint)
                        {
                            items.Add("u");
                            items.Add(kvp.Value.ToString());
                        }
                        else if (kvp.Value is bool)
                        {
                            items.Add("b");
                            items.Add(kvp.Value.ToString());
                        }
                        else if (kvp.Value is byte)
                        {
                            items.Add("y");
                            items.Add(kvp.Value.ToString());
                        }
                        else if (kvp.Value is string)
                        {
                            items.Add("s");
                            items.Add(kvp.Value.ToString());
                        }
                        else
                        {
                            // Any other value type, and a null value, stops serialization with an
                            // exception instead of writing an entry the setter could not read
                            // back.
                            throw new InvalidOperationException("Code does not know how to handle Translator Property with value: " + kvp.Value?.ToString());
                        }
                    }
                }

                return string.Join("|", items);
            }
            set
            {
                // The dictionary is replaced before any checks. A null input therefore leaves an
                // empty dictionary, and a failed parse leaves a new, possibly partly filled one,
                // never the previous entries.
                TranslatorProperties = new Dictionary<string, object>();
                if (value == null)
                {
                    return;
                }

                string[] items = value.Split('|');
                if (items.Length == 0)
                {
                    return;
                }

                // The first item must be the entry count. Anything that is not an integer is
                // rejected, and the message names the translator.
                if (!int.TryParse(items[0], NumberStyles.Any, CultureInfo.InvariantCulture, out int count))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "There is a Serialization problem with the TranslatorProperties for the Translator with the name '{0}'.  The first item of the serialized string should be an integer, but it is not.  The value is '{1}'.", TranslatorName, items[0]));
                }

                // Each entry takes exactly three items, so the count must match the remaining
                // length: "2|gain|d|2.5|shift|i|3" splits into 7 items, and 2 * 3 equals 7 - 1.
                if (count * 3 != items.Length - 1)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "There is a Serialization problem with the TranslatorProperties for the Translator with the name '{0}'.  The string which was serialized says it should have {1} elements, but the array of items only has {2} elements.", TranslatorName, (count * 3).ToString(CultureInfo.InvariantCulture), (items.Length - 1).ToString(CultureInfo.InvariantCulture)));
                }

                // i steps over key, tag and value, and the length check above keeps i + 2 inside
                // the array. A repeated key makes Dictionary.Add throw.
                for (int i = 1; i < items.Length; i += 3)
                {
                    if (items[i + 1] == "d")
                    {
                        // Uses the invariant culture, matching how the getter wrote doubles.
                        TranslatorProperties.Add(items[i], Convert.ToDouble(items[i + 2], CultureInfo.InvariantCulture));
                    }
                    else if (items[i + 1] == "i")
                    {
                        TranslatorProperties.Add(items[i], Convert.ToInt32(items[i + 2], CultureInfo.InvariantCulture));
                    }
                    else if (items[i + 1] == "u")
                    {
                        TranslatorProperties.Add(items[i], Convert.ToUInt32(items[i + 2], CultureInfo.InvariantCulture));
                    }
                    else if (items[i + 1] == "b")
                    {
                        // Accepts the True and False text that bool's ToString writes.
                        TranslatorProperties.Add(items[i], Convert.ToBoolean(items[i + 2], CultureInfo.InvariantCulture));
                    }
                    else if (items[i + 1] == "y")
                    {
                        TranslatorProperties.Add(items[i], Convert.ToByte(items[i + 2], CultureInfo.InvariantCulture));
                    }
                    else if (items[i + 1] == "s")
                    {
                        TranslatorProperties.Add(items[i], items[i + 2]);
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "There is a Serialization problem with the TranslatorProperties for the Translator with the name '{0}'.  One of the elements claims it is of type '{1}' but the code does not know how to handle this type.  Either fix the data or update the code.", TranslatorName, items[i + 1]));
                    }
                }
            }
        }

        /// <summary>
        /// Deep clone all the pieces of the translator data
        /// </summary>
        public TranslatorData DeepClone()
        {
            // The copy gets its own dictionary, so adding or removing entries on one does not
            // affect the other; the value objects themselves are the same references.
            return this with
            {
                TranslatorProperties = TranslatorProperties == null ? null : new Dictionary<string, object>(TranslatorProperties),
            };
        }

        /// <summary>
        /// Compares name, type and the contents of the translator properties
        /// </summary>
        /// <param name="other">The translator data to compare with</param>
        public virtual bool Equals(TranslatorData? other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other is null || TranslatorName != other.TranslatorName || TranslatorType != other.TranslatorType)
            {
                return false;
            }

            // A null dictionary equals only another null one, so an empty dictionary and a null
            // one are not equal.
            if (TranslatorProperties == null || other.TranslatorProperties == null)
            {
                return TranslatorProperties == null && other.TranslatorProperties == null;
            }

            // Entries are matched by key lookup, not by order. object.Equals on boxed values also
            // compares their types, so an int 3 and a uint 3 differ.
            return TranslatorProperties.Count == other.TranslatorProperties.Count
                && TranslatorProperties.All(kvp => other.TranslatorProperties.TryGetValue(kvp.Key, out object? otherValue) && object.Equals(kvp.Value, otherValue));
        }

        /// <summary>
        /// Hash code based on name, type and the translator properties
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = default;
            hash.Add(TranslatorName);
            hash.Add(TranslatorType);
            if (TranslatorProperties != null)
            {
                // XOR combines the entry hashes regardless of enumeration order, in line with
                // Equals ignoring order.
                int propertiesHash = 0;
                foreach (KeyValuePair<string, object> kvp in TranslatorProperties)
                {
                    propertiesHash ^= kvp.GetHashCode();
                }

                // This is added only when the dictionary exists, so null and empty dictionaries
                // feed different input to the hash, just as Equals tells them apart.
                hash.Add(propertiesHash);
            }

            return hash.ToHashCode();
        }
    }
}
