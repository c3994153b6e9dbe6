/*
 * Describes one allowed value of a condition, with an id and a description. Its natural ordering
 * is taken from the shared ConditionValueComparer, so sorting, comparing and hashing all agree on
 * the Id alone.
 */
using System;
using YAXLib;
using YAXLib.Attributes;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad.Implementation.Serialization.FwiFile
{
    [YAXSerializeAs("condition-value")]
    public class ConditionValue : IFirmwareConditionValue, IComparable<IFirmwareConditionValue>, IComparable
    {
        [YAXSerializeAs("description"), YAXAttributeForClass]
        public string Description { get; set; }

        [YAXSerializeAs("id"), YAXAttributeForClass]
        public string Id { get; set; }

        public int CompareTo(IFirmwareConditionValue other)
        {
            return ConditionValueComparer.Common.Compare(this, other);
        }

        /// <summary>
        /// An argument of any other type becomes null, and a non-null instance sorts after null, so
        /// the result is 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as IFirmwareConditionValue);
        }
    }
}
