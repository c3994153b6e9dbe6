/*
 * Tracks one programmer: its identity flags, its current programmer connection, a left and right
 * pair of device models, and a list of the device connections created through it. The three
 * Create...Async methods pass each call to the injected connection factory and record every
 * non-null result in a locked list. Subclasses decide in SetProgrammerConnection what happens to
 * that list when the programmer connection changes. InitializeDeviceModels must run before
 * DeviceModels or IsEitherSideInALiveFitting are used. The static factory chooses the subclass
 * from the wireless flag and the programmer type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.TeldeLia.DataAccess;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Utils;
using Nito.AsyncEx;

namespace ProFit.Framework.Communications.ProgrammerModels
{
	/// <summary>
	/// The model is a connection factory that wraps the injected one, so any connection created
	/// through it is also added to _deviceConnections.
	/// </summary>
	public abstract class ProgrammerModel : IProgrammerModel, IProFitConnectionFactory, IProgrammerModelConfiguration
	{
		private readonly IDeviceModelFactory _deviceModelFactory;
		protected readonly Logger _log = Logger.Common();

		/// <summary>
		/// Async callers take the lock with LockAsync and the synchronous helpers use Lock.
		/// AsyncLock is not reentrant, so code that runs while the lock is held must not take it
		/// again.
		/// </summary>
		private readonly List<IProFitDeviceConnection> _deviceConnections = new List<IProFitDeviceConnection>();
		private readonly AsyncLock _deviceConnectionsLock = new AsyncLock();

		protected ProgrammerModel(IActiveProgrammer activeProgrammer, IDeviceModelFactory deviceModelFactory,
								  IProFitConnectionFactory proFitConnectionFactory)
		{
			// Only activeProgrammer is checked for null here; the two factories are stored exactly
			// as they are passed in.
			_ = activeProgrammer.ThrowIfNull(nameof(activeProgrammer));

			// The flags are read once from activeProgrammer here and keep those values for the
			// model's lifetime.
			ProgrammerInformation = activeProgrammer.ProgrammerInformation;
			IsNullProgrammer = activeProgrammer.IsNullProgrammer;
			IsZenrovioRemoteFittingProgrammer = activeProgrammer.IsZenrovioRemoteFittingProgrammer;
			IsAnyRemoteFittingProgrammer = activeProgrammer.IsAnyRemoteFittingProgrammer;
			_deviceModelFactory = deviceModelFactory;
			DeviceConnectionFactory = proFitConnectionFactory;
		}

		private DeviceModel _leftDeviceModel, _rightDeviceModel;

		/// <summary>
		/// Until this runs, DeviceModels is null and the device model fields used by Dispose stay
		/// unset.
		/// </summary>
		public void InitializeDeviceModels(ICommunicationsManager communicationsManager)
		{
			_leftDeviceModel = _deviceModelFactory.GetDeviceModel(Side.Left, communicationsManager);
			_rightDeviceModel = _deviceModelFactory.GetDeviceModel(Side.Right, communicationsManager);

			DeviceModels = new Pair<IDeviceModel>(_leftDeviceModel, _rightDeviceModel);
		}

		public IReadOnlyPair<IDeviceModel> DeviceModels { get; private set; }

		/// <summary>
		/// A null connection from the factory is returned without being recorded, so the list only
		/// holds real connections.
		/// </summary>
		public async Task<IProFitDeviceConnection> CreateProFitWiredConnectionAsync(IWiredDeviceConnection deviceConnection)
		{
			var connection = await DeviceConnectionFactory.CreateProFitWiredConnectionAsync(deviceConnection).ConfigureAwait(false);
			if (connection != null)
			{
				await AddDeviceConnectionAsync(connection).ConfigureAwait(false);
			}

			return connection;
		}

		public async Task<IProFitDeviceConnection> CreateMinimalProFitWirelessConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection)
		{
			var connection = await DeviceConnectionFactory.CreateMinimalProFitWirelessConnectionAsync(programmerConnection, bleDeviceConnection).ConfigureAwait(false);
			if (connection != null)
			{
				await AddDeviceConnectionAsync(connection).ConfigureAwait(false);
			}

			return connection;
		}

		public async Task<IProFitDeviceConnection> CreateFittingProFitWirelessConnectionAsync(IProgrammerConnection programmerConnection, IBleDeviceConnection bleDeviceConnection, bool isPartOfBluetoothE2EPair = false)
		{
			var connection = await DeviceConnectionFactory.CreateFittingProFitWirelessConnectionAsync(programmerConnection, bleDeviceConnection, isPartOfBluetoothE2EPair).ConfigureAwait(false);
			if (connection != null)
			{
				await AddDeviceConnectionAsync(connection).ConfigureAwait(false);
			}

			return connection;
		}

		protected IProFitConnectionFactory DeviceConnectionFactory { get; }

		/// <summary>
		/// Adding to the list under the lock keeps it consistent with ForeachDeviceConnection and
		/// ClearDeviceConnections, which may run on other threads.
		/// </summary>
		private async Task AddDeviceConnectionAsync(IProFitDeviceConnection deviceConnection)
		{
			using (await _deviceConnectionsLock.LockAsync().ConfigureAwait(false))
			{
				_deviceConnections.Add(deviceConnection);
			}
		}

		public IProgrammerInformation ProgrammerInformation { get; }
		public IProgrammerConnection ProgrammerConnection { get; protected set; }
		public event EventHandler ProgrammerConnectionChanged;
		protected void FireProgrammerConnectionChangedEvent()
		{
			ProgrammerConnectionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// When there is no ProgrammerInformation, the programmer counts as wired.
		/// </summary>
		public bool IsProgrammerWireless => ProgrammerInformation?.IsWireless ?? false;

		public abstract void SetProgrammerConnection(IProgrammerConnection programmerConnection);

		public bool HasProgrammerConnection => ProgrammerConnection != null;

		/// <summary>
		/// The event is static and shared by every model, so subscribers have to tell models apart
		/// by the sender argument.
		/// </summary>
		public static event ProgrammerMessageEventHandler ProgrammerMessageEvent;

		protected void FireProgrammerMessageEvent(string message)
		{
			ProgrammerMessageEvent?.Invoke(this, new ProgrammerMessageEventArgs(ProgrammerConnection.ProgrammerType, message));
		}

		/// <summary>
		/// The action runs while the lock is held, so it must not create or clear device
		/// connections.
		/// </summary>
		protected void ForeachDeviceConnection(Action<IProFitDeviceConnection> action)
		{
			using (_deviceConnectionsLock.Lock())
			{
				foreach (var proFitDeviceConnection in _deviceConnections)
				{
					action.Invoke(proFitDeviceConnection);
				}
			}
		}

		protected void ClearDeviceConnections()
		{
			using (_deviceConnectionsLock.Lock())
			{
				_deviceConnections.Clear();
			}
		}

		public bool IsNullProgrammer { get; }
		public bool IsZenrovioRemoteFittingProgrammer { get; }
		public bool IsAnyRemoteFittingProgrammer { get; }

		/// <summary>
		/// A null programmer always answers false, whatever state its device models report.
		/// </summary>
		public bool IsEitherSideInALiveFitting()
		{
			return !IsNullProgrammer && DeviceModels.Any(dm => dm.IsInLiveFitting);
		}

		/// <summary>
		/// Clearing the programmer connection first lets the subclass tear down device connections
		/// and dispose the old connection before the device models are disposed. Setting the fields
		/// to null makes a second Dispose skip them.
		/// </summary>
		public void Dispose()
		{
			if (ProgrammerConnection != null)
			{
				SetProgrammerConnection(null);
			}

			if (_leftDeviceModel != null)
			{
				_leftDeviceModel.Dispose();
				_leftDeviceModel = null;
			}

			if (_rightDeviceModel != null)
			{
				_rightDeviceModel.Dispose();
				_rightDeviceModel = null;
			}
		}
	}

	public static class ProgrammerModelFactory
	{
		/// <summary>
		/// proFitConnectionFactory is not checked here and is passed on as it is.
		/// </summary>
		public static IProgrammerModel CreateProgrammerModel(IActiveProgrammer activeProgrammer,
															 IDeviceModelFactory deviceModelFactory, IPatientDataProvider patientDataProvider,
															 IProFitConnectionFactory proFitConnectionFactory)
		{
			_ = activeProgrammer.ThrowIfNull(nameof(activeProgrammer));
			_ = deviceModelFactory.ThrowIfNull(nameof(deviceModelFactory));
			_ = patientDataProvider.ThrowIfNull(nameof(patientDataProvider));

			// The wireless flag is checked before the programmer type, so any wireless programmer
			// gets the wireless model, whatever its type.
			if (activeProgrammer.ProgrammerInformation.IsWireless)
			{
				var factory = new WirelessAidDiscoveryDataFactory();
				// The instrument configuration provider is only fetched from the repository
				// container on the wireless path.
				var instrumentConfigurationProvider = NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>();
				return new WirelessProgrammerModel(activeProgrammer, deviceModelFactory, patientDataProvider, instrumentConfigurationProvider,
												   factory, proFitConnectionFactory);
			}
			else if (activeProgrammer.ProgrammerInformation.ProgrammerType == ProgrammerType.NoahlinkWired)
			{
				return new NoahLinkProgrammerModel(activeProgrammer, deviceModelFactory, proFitConnectionFactory);
			}

			// Every wired programmer without its own model falls back to this generic wired model.
			return new WiredProgrammerModel(activeProgrammer, deviceModelFactory, proFitConnectionFactory);
		}
	}

	public class WiredProgrammerModel : ProgrammerModel
	{
		/// <summary>
		/// Connections are compared by reference, so setting the same connection again does
		/// nothing. On a change, pending actions are cancelled on the wired device connections, and
		/// then the whole list is cleared. Entries that are not wired are skipped by the cast but
		/// still removed. After that the old connection is disposed and listeners are notified.
		/// </summary>
		public override void SetProgrammerConnection(IProgrammerConnection programmerConnection)
		{
			var oldConnection = ProgrammerConnection;
			ProgrammerConnection = programmerConnection;
			if (programmerConnection != oldConnection)
			{
				ForeachDeviceConnection(con =>
				{
					var wiredDeviceConnection = con as IProFitWiredDeviceConnection;
					wiredDeviceConnection?.CancelPendingActions();
				});

				ClearDeviceConnections();
				oldConnection?.Dispose();
				FireProgrammerConnectionChangedEvent();
			}
		}

		public WiredProgrammerModel(IActiveProgrammer activeProgrammer, IDeviceModelFactory deviceModelFactory,
									IProFitConnectionFactory proFitConnectionFactory)
			: base(activeProgrammer, deviceModelFactory, proFitConnectionFactory)
		{ }
	}
}
