// Stand-in for the NOAHlink Wireless 2 SDK (Nibelung2, not served): the GATT views of a peer (services,
// characteristics, descriptors) as the programmer code reads them. Only the members its callers use.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace Nibelung2.CPD.GATT
{
    public interface IDescriptor
    {
        Nibelung2.Domain.Uuid Uuid { get; }
    }

    public interface ICharacteristic
    {
        Nibelung2.Domain.Uuid Uuid { get; }

        IService Service { get; }

        IReadOnlyList<IDescriptor> Descriptors { get; }

        ushort ValueHandle { get; }

        ushort DescriptorEndHandle { get; }

        /// <summary>The characteristic's properties, read as the project's GATT properties.</summary>
        CharacteristicProperties Properties { get; }

        bool CanNotify { get; }

        bool CanIndicate { get; }
    }

    public interface IService
    {
        Nibelung2.Domain.Uuid Uuid { get; }

        IReadOnlyList<ICharacteristic> Characteristics { get; }

        ushort ServiceEndHandle { get; }
    }

    /// <summary>A characteristic value as read.</summary>
    public class GattValue
    {
        public GattValue(IReadOnlyList<byte> data) { Data = data; }

        public IReadOnlyList<byte> Data { get; }
    }
}

namespace Nibelung2.GATT.Domain
{
    using Nibelung2.CPD.GATT;

    public class ServiceCollection : ReadOnlyCollection<IService>
    {
        public ServiceCollection(IList<IService> services) : base(services) { }
    }
}
