using System;

namespace PRINOZO.Common.Parameters.LogicalModel.Attributes
{
    /// <summary>
    /// Marks a command, event or subsystem as available on the devices of a preset: from the
    /// firmware feature given, or from the given version of a firmware component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AvailableOnAttribute : Attribute
    {
        public AvailableOnAttribute(string presetId, object feature)
        {
            PresetId = presetId;
            Feature = feature;
        }

        public AvailableOnAttribute(string presetId, int majorVersion, int minorVersion, object feature)
            : this(presetId, feature)
        {
            MinimumVersion = new Version(majorVersion, minorVersion);
        }

        public string PresetId { get; }

        public object Feature { get; }

        public Version MinimumVersion { get; }
    }
}
