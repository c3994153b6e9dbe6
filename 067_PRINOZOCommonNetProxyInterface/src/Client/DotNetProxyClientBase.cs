using PRINOZO.Common.NetProxyInterface.Commands;
using PRINOZO.Common.NetProxyInterface.Speedport.Client;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.Common.NetProxyInterface.DSLIO.Client;
using PRINOZO.Common.NetProxyInterface.HiPro.Client;
using PRINOZO.Common.NetProxyInterface.NoahLinkWired.Client;
using Nito.AsyncEx;

namespace PRINOZO.Common.NetProxyInterface.Client
{
	//Session/client server pattern
	//See:
	//https://github.com/dotnet/corefx/blob/master/src/System.IO.Pipes/tests/NamedPipeTest.cs
	//https://github.com/dotnet/corefx/issues/905
	//https://github.com/dotnet/corefx/issues/31467

	public delegate (Stream EventStream, Func<Task> CloseServerStreamCallback) CreateClientPipeStreamCallback(string processId, string pipeName, bool forEvents);

	//A single instance of anonymous pipe established by the account vs. multiple instances of a named pipe doesn't seem to matter
	//See: https://stackoverflow.com/questions/13473039/c-sharp-named-pipe-access-denied,
	//https://msdn.microsoft.com/en-us/library/windows/desktop/ms721661(v=vs.85).aspx
	public abstract class DotNetProxyClientBase
	{
		/// <summary>
		/// One instance per instance of Speedport
		/// </summary>
		private Stream _speedportProxyStream;
		/// <summary>
		/// Shared by every client in the process and incremented under a lock, so parallel create
		/// calls receive distinct ids.
		/// </summary>
		private static uint _nextInstanceId;
		private static readonly object _instanceIdLock = new object();

		private static uint TakeNextInstanceId()
		{
			lock (_instanceIdLock)
			{
				return _nextInstanceId++;
			}
		}

		protected abstract Stream GetMainClientStream();

		protected abstract string GetServerProcessId();

		private readonly AsyncLock _speedportLock = new AsyncLock();

		#region NoahLink
		/// <summary>
		/// One instance per NoahLink
		/// </summary>
		private Stream _noahLinkControllerProxyStream;

		private readonly AsyncLock _noahLinkLock = new AsyncLock();
		#endregion NoahLink

		#region HiPro
		private Stream _hiProProxyStream;
		private readonly AsyncLock _hiProProxyLock = new AsyncLock();
		#endregion HiPro

		#region DSLIO
		private Stream _dslioWrapperStream;
		private readonly AsyncLock _dslioWrapperLock = new AsyncLock();
		#endregion

		// 'Pipe' may be an anonymous pipe AND/OR a named pipe
		// ===================================================
		// When the client initializes in one of the below methods it sends 'Initialize' to the server
		// which responds by creating an instance of the program and returns the pipe name.
		// The client then creates a streaming pipe using the server process ID and the pipe name and returns the result.
		// The results are normally cached to prevent closing and reopening pipe connections until shut down of either client or server.

		private readonly CreateClientPipeStreamCallback _createStream;

		/// <summary>
		/// The callback opens the client end of a pipe and returns a callback that tells the server
		/// to close its end.
		/// </summary>
		protected DotNetProxyClientBase(CreateClientPipeStreamCallback createStream)
		{
			_createStream = createStream;
		}

		/// <summary>
		/// Override if need additional cleanup
		/// </summary>
		protected virtual void OnServerExited()
		{
			// Each stream is released under its own lock so that no create call can reuse a stream
			// while it is being torn down; close errors are swallowed so that every stream still
			// ends up null.
			using (_dslioWrapperLock.Lock())
			{
				try
				{
					_dslioWrapperStream?.Close();
					_dslioWrapperStream?.Dispose();
				}
				catch (Exception)
				{
					//ignored
				}
				_dslioWrapperStream = null;
			}

			using (_noahLinkLock.Lock())
			{
				try
				{
					_noahLinkControllerProxyStream?.Close();
					_noahLinkControllerProxyStream?.Dispose();
				}
				catch (Exception)
				{
					//ignored
				}
				_noahLinkControllerProxyStream = null;
			}

			using (_hiProProxyLock.Lock())
			{
				try
				{
					_hiProProxyStream?.Close();
					_hiProProxyStream?.Dispose();
				}
				catch (Exception)
				{
					//ignored
				}
				_hiProProxyStream = null;
			}

			using (_speedportLock.Lock())
			{
				try
				{
					_speedportProxyStream?.Close();
					_speedportProxyStream?.Dispose();
				}
				catch (Exception)
				{
					//ignored
				}
				_speedportProxyStream = null;
			}
		}

		#region Initialize Instances
		private async Task<Stream> InitializeStreamAsync(ProxyCommandId initializeCommandId, uint instanceId, bool reinit = false)
		{
			var initCmd = new ProxyCommand(initializeCommandId, instanceId);
			var mainClientStream = GetMainClientStream();
			await initCmd.SendAsync(mainClientStream).ConfigureAwait(false);

			var channelName = await mainClientStream.ReadStringAsync(initializeCommandId).ConfigureAwait(false);
			var (stream, closeServerStreamCallback) = _createStream(GetServerProcessId(), channelName, false);
			// The server's end is released once the client stream exists; the returned stream is
			// the only live handle.
			await closeServerStreamCallback().ConfigureAwait(false);
			return stream;
		}

		protected async Task<ISpeedportProxy> CreateSpeedportProxyAsync()
		{
			// The id is taken before the lock so that every proxy gets its own id even when the
			// pipe stream is shared.
			var instanceId = TakeNextInstanceId();
			using (await _speedportLock.LockAsync().ConfigureAwait(false))
			{
				// Only the first call sends the initialize command; later proxies of this type
				// share the same stream, told apart by instance id.
				_speedportProxyStream ??= await InitializeStreamAsync(ProxyCommandId.InitializeSpeedport, instanceId).ConfigureAwait(false);
			}

			// Read outside the lock, so a concurrent OnServerExited can null the field and hand a
			// null stream to the proxy.
			return new SpeedportProxy(_speedportProxyStream, instanceId);
		}

		protected async Task<NoahLinkControllerProxy> CreateNoahLinkWiredProxyAsync()
		{
			var instanceId = TakeNextInstanceId();
			using (await _noahLinkLock.LockAsync().ConfigureAwait(false))
			{
				_noahLinkControllerProxyStream ??= await InitializeStreamAsync(ProxyCommandId.InitializeNoahLinkWired, instanceId).ConfigureAwait(false);
			}

			return new NoahLinkControllerProxy(_noahLinkControllerProxyStream, instanceId);
		}

		/// <summary>
		/// In this case also need to create a subproxy for each instance connected
		/// </summary>
		protected async Task<HiProProxy> CreateHiProProxyAsync()
		{
			var instanceId = TakeNextInstanceId();
			using (await _hiProProxyLock.LockAsync().ConfigureAwait(false))
			{
				_hiProProxyStream ??= await InitializeStreamAsync(ProxyCommandId.InitializeHiPro, instanceId).ConfigureAwait(false);

				// HiPro also needs a per-instance command on the shared stream, which is sent
				// while the lock is held.
				var subproxyCommand = new ProxyCommand(ProxyCommandId.HiProInitializeInstance, instanceId);
				await subproxyCommand.SendAsync(_hiProProxyStream).ConfigureAwait(false);
			}

			return new HiProProxy(_hiProProxyStream, instanceId);
		}

		protected async Task<IDslioManagedWrapper> CreateDslioWrapperProxy()
		{
			var instanceId = TakeNextInstanceId();
			using (await _dslioWrapperLock.LockAsync().ConfigureAwait(false))
			{
				_dslioWrapperStream ??= await InitializeStreamAsync(ProxyCommandId.InitializeDslioWrapper, instanceId).ConfigureAwait(false);
			}

			return new DslioWrapperProxy(_dslioWrapperStream, instanceId);
		}

		#endregion Initialize Instances
	}
}
