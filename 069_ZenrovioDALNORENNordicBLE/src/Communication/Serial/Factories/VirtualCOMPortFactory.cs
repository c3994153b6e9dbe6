/*
 * Creates a new VirtualCOMPort from a serial configuration on each call. It also holds a service
 * provider that is chosen when the factory is constructed.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using System;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories
{
    public class VirtualCOMPortFactory
        : IVirtualCOMPortFactory
    {
        private readonly IServiceProvider _services;

        public VirtualCOMPortFactory(IServiceProvider services) 
        {
            _services = services; 

            // Passing null, which the parameterless constructor does, falls back to whatever
            // NordicBLEInstanceProvider.CurrentServiceProvider returns at construction time.
            if(services == null) 
            { 
                _services = NordicBLEInstanceProvider.CurrentServiceProvider;
            }
        }

        public VirtualCOMPortFactory() : this(null) 
        { }

        public IInterfaceToProgrammer GetVirtualCOMPort(ISerialPortConfig config) 
        {
            return new VirtualCOMPort(config);
        }    
    }
}
