/*
 * Builds the fallback service provider from logging settings held in static fields and a fixed set
 * of singleton registrations.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Factories;
using Zenrovio.DALNOREN.NordicBLE.Communication.Usb;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;
using System;

namespace Zenrovio.DALNOREN.NordicBLE.IoC
{
    public partial class NordicBLEInstanceProvider
    {
        /// <summary>
        /// The provider used until one is set: Serilog logging as configured through
        /// <see cref="ConfigureLogging"/>, dongles found on USB and reached through their WinUSB
        /// device interface, and the factories of the byte layer, dongles and peripherals.
        /// </summary>
        static IServiceProvider InternalConstructDefaultServiceProvider()
        {
            var logConfig = new LoggerConfiguration().MinimumLevel.Is(s_logLevel);
            // Serilog's daily rolling adds the date to the file name itself, so a {Date} token in
            // the path is removed. An empty or null path writes no file.
            if (!string.IsNullOrEmpty(s_logPath))
                logConfig.WriteTo.File(s_logPath.Replace("{Date}", string.Empty), rollingInterval: RollingInterval.Day);
            if (s_logToOutput)
                logConfig.WriteTo.Debug();
            if (s_logToConsole)
                logConfig.WriteTo.Console();
            if (s_callerSink != null)
                logConfig.WriteTo.Sink(s_callerSink);

            var services = new ServiceCollection();
            // With dispose set, disposing the factory also disposes the Serilog logger, which
            // flushes its sinks.
            services.AddSingleton<ILoggerFactory>(new SerilogLoggerFactory(logConfig.CreateLogger(), dispose: true));
            services.AddSingleton<IVirtualCOMPortFactory, UsbConnectionFactory>();
            services.AddSingleton<INordicByteLayerCommsFactory, NordicByteLayerCommsFactory>();
            services.AddSingleton<INordicBLEDongleFactory, NordicBLEDongleFactory>();
            services.AddSingleton<IBLEPeripheralFactory, BLEPeripheralFactory>();
            // The enumerator is registered through a factory so it receives the provider itself.
            // As a singleton it is made once, on first request.
            services.AddSingleton<INordicBLEDongleEnumerator>(provider => new UsbNordicBleDongleEnumerator(provider));
            return services.BuildServiceProvider();
        }
    }
}
