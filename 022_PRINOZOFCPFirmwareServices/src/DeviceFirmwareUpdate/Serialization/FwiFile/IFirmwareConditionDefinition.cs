/*
 * Describes load conditions by Id and Description. Each condition carries a read-only list of
 * values that can be compared and sorted through IComparable.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

public interface IFirmwareConditionValue : IComparable<IFirmwareConditionValue>, IComparable
{
    string Id { get; }
    string Description { get; }
}

public interface IFirmwareConditionDefiniton
{
    public string Id { get; }

    public string Description { get; }

    public IReadOnlyList<IFirmwareConditionValue> Values { get; }
}
