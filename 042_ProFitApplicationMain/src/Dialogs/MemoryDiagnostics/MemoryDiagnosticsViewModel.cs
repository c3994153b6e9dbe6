/*
 * Shows live figures for the current process and lets the user force a full garbage collection.
 * The process object is fetched once in the constructor. While the view model is active, a
 * one-second timer refreshes the process's cached values and raises change notifications for every
 * figure. Each getter then formats its number on demand.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime;
using System.Windows.Threading;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Dialogs.MemoryDiagnostics
{
    internal class MemoryDiagnosticsViewModel : ViewModelBase
    {
        private Process _process;
        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that creates the view model.
        /// </summary>
        private readonly DispatcherTimer _updateDiagnosticsTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };

        public MemoryDiagnosticsViewModel()
            : base(null)
        {
            // If the platform rejects the call, the exception is swallowed and _process stays
            // null; the getters catch the resulting exception and show an empty string.
            try
            {
                _process = Process.GetCurrentProcess();
            }
            catch(PlatformNotSupportedException)
            {
            }
        }

        #region Commands

        /// <summary>
        /// Created lazily on first access and reused afterwards.
        /// </summary>
        DelegateCommand _collectCommand;
        public DelegateCommand CollectCommand
        {
            get
            {
                if (_collectCommand == null)
                {
                    _collectCommand = new DelegateCommand(Collect_Execute);
                }
                return _collectCommand;
            }
        }

        private void Collect_Execute(object param)
        {
            // CompactOnce makes the next blocking full collection also compact the large object
            // heap, after which the setting reverts to its default. The first Collect finds
            // unreachable finalizable objects, WaitForPendingFinalizers lets their finalizers run,
            // and the second Collect reclaims what those objects held.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        #region Properties

        public string ThreadCount
        {
            get
            {
                try
                {
                    // The pattern groups digits using the current culture and keeps a single 0
                    // placeholder, so 1234567 shows as "1,234,567" in an English culture and zero
                    // shows as "0".
                    return string.Format(CultureInfo.CurrentCulture, @"{0:###,###,###,##0}", _process.Threads.Count);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string HandleCount
        {
            get
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, @"{0:###,###,###,##0}", _process.HandleCount);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string VirtualMemory
        {
            get
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, @"{0:###,###,###,##0}", _process.VirtualMemorySize64);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string PhysicalMemory
        {
            get
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, @"{0:###,###,###,##0}", _process.WorkingSet64);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string PrivateMemory
        {
            get
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, @"{0:###,###,###,##0}", _process.PrivateMemorySize64);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string TotalMemory
        {
            get
            {
                try
                {
                    // Adds the virtual size and the working set together.
                    return  string.Format(CultureInfo.CurrentCulture, @"{0:###,###,###,##0}", (_process.VirtualMemorySize64 + _process.WorkingSet64));
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        public string GDIHandles
        {
            get
            {
                try
                {
                    // A counter is created and disposed on every read, so this value does not
                    // depend on the process Refresh.
                    using(var counter = new GDICounter(false))
                    {
                        return string.Format(CultureInfo.CurrentCulture, "{0:###,###,###,##0}", counter.HandleCount);
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Method Overrides

        protected override void SetActive()
        {
            base.SetActive();

            // SetInactive removes the handler with a new delegate, which compares equal because
            // its target and method match.
            _updateDiagnosticsTimer.Tick += new EventHandler(_updateDiagnosticsTimer_Tick);
            _updateDiagnosticsTimer.Start();
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            _updateDiagnosticsTimer.Stop();
            _updateDiagnosticsTimer.Tick -= new EventHandler(_updateDiagnosticsTimer_Tick);
        }

        #endregion

        #region Helpers

        private void _updateDiagnosticsTimer_Tick(object sender, EventArgs e)
        {
            UpdateDiagnostics();
        }

        private void UpdateDiagnostics()
        {
            // Refresh discards the process's cached values so the getters read fresh ones, and the
            // notifications make bindings call every getter again.
            _process.Refresh();

            OnPropertyChanged("ThreadCount");
            OnPropertyChanged("HandleCount");
            OnPropertyChanged("VirtualMemory");
            OnPropertyChanged("PhysicalMemory");
            OnPropertyChanged("PrivateMemory");
            OnPropertyChanged("TotalMemory");
            OnPropertyChanged("GDIHandles");
        }
        #endregion
    }
}
