/*
 * Exposes nine supervisor commands as properties, each built on first read and kept in its own
 * nullable backing field. Every command is created with the same command processor, supervisor
 * capability set and logger that the constructor stores, so all of them share these objects. Each
 * property passes its backing field by reference to ThreadSafe.LazyInit along with a private
 * factory method. The factory methods are reached only through those calls.
 */
using System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class SupervisorService : ISupervisorService
	{
		private readonly Version _protocolVersion;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly ICategorizedLogger _logger;
		/// <summary>
		/// Holds the set read once from SupervisorCapabilities in the constructor; this one set
		/// reference is handed to every command the class creates.
		/// </summary>
		private readonly ISet<int> _capabilities;

		public SupervisorService(Version protocolVersion, IPiccoloCommandProcessor commandProcessor,
			IPiccoloCommandCapabilities commandCapabilities, ICategorizedLogger logger)
		{
			_protocolVersion = protocolVersion;
			_commandProcessor = commandProcessor;
			_logger = logger;
			_capabilities = commandCapabilities.SupervisorCapabilities;
		}

		/// <summary>
		/// Each of these fields stays null until its matching property is first read; LazyInit
		/// receives the field by ref so it can store the created command there.
		/// </summary>
		private ISupGetCapabilitiesV1Command? _getCapabilitiesV1Command;
		private ISupGetInterfaceStatusV1Command? _getInterfaceStatusV1Command;
		private ISupGetRtsCapabilitiesV1Command? _getRtsCapabilitiesV1Command;
		private ISupGetServiceCapabilitiesV1Command? _getServiceCapabilitiesV1Command;
		private ISupGetServiceStatusV1Command? _getServiceStatusV1Command;
		private ISupGetServicesV1Command? _getServicesV1Command;
		private ISupGetSupRtsCapabilitiesV1Command? _getSupRtsCapabilitiesV1Command;
		private ISupNoOpV1Command? _noOpV1Command;
		private ISupResetServicesV1Command? _resetServicesV1Command;

		/// <summary>
		/// Factory handed to LazyInit below rather than called directly; it builds a new command
		/// with the shared processor, capability set and logger.
		/// </summary>
		private ISupGetCapabilitiesV1Command CreateGetCapabilitiesV1()
		{
			return new SupGetCapabilitiesV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		/// <summary>
		/// The first read runs CreateGetCapabilitiesV1 through LazyInit. Later reads go through the
		/// same call with the now-filled field.
		/// </summary>
		public ISupGetCapabilitiesV1Command GetCapabilitiesV1 =>
			ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, CreateGetCapabilitiesV1);

		private ISupGetInterfaceStatusV1Command CreateGetInterfaceStatusV1()
		{
			return new SupGetInterfaceStatusV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupGetInterfaceStatusV1Command GetInterfaceStatusV1 =>
			ThreadSafe.LazyInit(ref _getInterfaceStatusV1Command, CreateGetInterfaceStatusV1);

		private ISupGetRtsCapabilitiesV1Command CreateGetRtsCapabilitiesV1()
		{
			return new SupGetRtsCapabilitiesV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupGetRtsCapabilitiesV1Command GetRtsCapabilitiesV1 =>
			ThreadSafe.LazyInit(ref _getRtsCapabilitiesV1Command, CreateGetRtsCapabilitiesV1);

		private ISupGetServiceCapabilitiesV1Command CreateGetServiceCapabilitiesV1()
		{
			return new SupGetServiceCapabilitiesV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupGetServiceCapabilitiesV1Command GetServiceCapabilitiesV1 =>
			ThreadSafe.LazyInit(ref _getServiceCapabilitiesV1Command, CreateGetServiceCapabilitiesV1);

		private ISupGetServiceStatusV1Command CreateGetServiceStatusV1()
		{
			return new SupGetServiceStatusV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupGetServiceStatusV1Command GetServiceStatusV1 =>
			ThreadSafe.LazyInit(ref _getServiceStatusV1Command, CreateGetServiceStatusV1);

		private ISupGetServicesV1Command CreateGetServicesV1()
		{
			return new SupGetServicesV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupGetServicesV1Command GetServicesV1 =>
			ThreadSafe.LazyInit(ref _getServicesV1Command, CreateGetServicesV1);

		private ISupGetSupRtsCapabilitiesV1Command CreateGetSupRtsCapabilitiesV1()
		{
			return new SupGetSupRtsCapabilitiesV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupGetSupRtsCapabilitiesV1Command GetSupRtsCapabilitiesV1 =>
			ThreadSafe.LazyInit(ref _getSupRtsCapabilitiesV1Command, CreateGetSupRtsCapabilitiesV1);

		private ISupNoOpV1Command CreateNoOpV1()
		{
			return new SupNoOpV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		public ISupNoOpV1Command NoOpV1 =>
			ThreadSafe.LazyInit(ref _noOpV1Command, CreateNoOpV1);

		private ISupResetServicesV1Command CreateResetServicesV1()
		{
			return new SupResetServicesV1Command(_commandProcessor,
				_capabilities, _logger);
		}

		/// <summary>
		/// Follows the same lazy pattern as the other properties: LazyInit is given
		/// _resetServicesV1Command and CreateResetServicesV1, which builds a
		/// SupResetServicesV1Command.
		/// </summary>
		public ISupResetServicesV1Command ResetServicesV1 =>
			ThreadSafe.LazyInit(ref _resetServicesV1Command, CreateResetServicesV1);
	}
}
