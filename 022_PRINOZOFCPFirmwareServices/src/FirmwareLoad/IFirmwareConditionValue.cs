/*
 * A selectable condition value with an id and a description, comparable to other values.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IFirmwareConditionValue : IComparable<IFirmwareConditionValue>, IComparable
    {
        string Description { get; }
        string Id { get; }
    }
}
