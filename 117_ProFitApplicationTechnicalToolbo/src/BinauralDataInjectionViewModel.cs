/*
 * Lets the user pick a directory, lists the files there that match the manager's file pattern
 * (newest first), and loads a chosen file or clears the data through the
 * BinauralDataInjectionManager. While a directory is monitored, a FileSystemWatcher keeps the list
 * up to date as files are created or deleted. All displayed state (directory, monitoring flag,
 * loaded file and loaded data) lives in one DataInjectionViewModelState, which is replaced with a
 * `with` copy on each change so bindings see a single property update. Setting a directory always
 * stops the previous watcher and empties the list first, and Dispose stops monitoring.
 */
using ProFit.Application.FittingLogicCore.Managers.DataInjection;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;

namespace ProFit.Application.TechnicalToolbox
{
    public class BinauralDataInjectionViewModel<TData> : PropertyChangedViewModel, IDisposable
        where TData : ILoadedData
    {
        #region Fields

        private readonly BinauralDataInjectionManager<TData> _dataInjectionManager;

        /// <summary>
        /// Null whenever monitoring is off. StartMonitoring creates it, and StopMonitoring unhooks
        /// it, disposes it and sets it back to null.
        /// </summary>
        private FileSystemWatcher _watcher;

        private DataInjectionViewModelState _currentState;

        private string _currentDirectoryPath = string.Empty;

        #endregion Fields

        #region Constructor

        public BinauralDataInjectionViewModel(BinauralDataInjectionManager<TData> dataInjectionManager, string title)
        {
            _dataInjectionManager = dataInjectionManager;
            TabLabel = title;
            HeaderText = title;
            AvailableFiles = new ObservableCollection<MonitoredFile>();
            // Registers the collection for WPF cross-thread collection synchronization, because
            // the watcher handlers change it from the watcher's event threads rather than the UI
            // thread.
            BindingOperations.EnableCollectionSynchronization(AvailableFiles, new object());

            #region Commands

            LoadFileCommand = new DelegateCommand<MonitoredFile>(LoadFile_Execute, LoadFile_CanExecute);
            ClearDataCommand = new DelegateCommand(ClearData_Execute, ClearData_CanExecute);
            SetDirectoryPathCommand = new DelegateCommand<string>(SetDirectoryPath_Execute, SetDirectoryPath_CanExecute);

            #endregion Commands

            CurrentState = new()
            {
                IsMonitoring = false,
                DirectoryPath = string.Empty,
            };
        }

        #endregion Constructor

        #region Properties

        public string TabLabel { get; }

        public string HeaderText { get; init; }

        public ObservableCollection<MonitoredFile> AvailableFiles { get; }

        public DelegateCommand<MonitoredFile> LoadFileCommand { get; }

        public DelegateCommand ClearDataCommand { get; }

        public DelegateCommand<string> SetDirectoryPathCommand { get; }

        public DataInjectionViewModelState CurrentState
        {
            get => _currentState;

            set => this.SetProperty(ref _currentState, value);
        }

        public string FilePattern => _dataInjectionManager.FilePattern;

        public string DataShape => _dataInjectionManager.DataShape;

        #endregion Properties

        private void StartMonitoring(string path)
        {
            // Only the monitoring flag and directory change here; any loaded file and data already
            // in the state are kept.
            CurrentState = CurrentState with { IsMonitoring = true, DirectoryPath = path };
            // NotifyFilters.FileName limits events to file name changes such as creation and
            // deletion, so editing an existing file's contents raises nothing.
            _watcher = new FileSystemWatcher(path, _dataInjectionManager.FilePattern)
            {
                NotifyFilter = NotifyFilters.FileName,
                EnableRaisingEvents = true,
            };
            _watcher.Created += Watcher_Created;
            _watcher.Deleted += Watcher_Deleted;

            // The initial listing is ordered by last write time, newest first, which matches
            // Watcher_Created inserting new files at index 0.
            foreach (var file in Directory.GetFiles(path, _dataInjectionManager.FilePattern)
                   .Select(filePath => new FileInfo(filePath))
                   .OrderByDescending(fileInfo => fileInfo.LastWriteTime)
                   .Select(fileInfo => new MonitoredFile(fileInfo.FullName)))
            {
                AvailableFiles.Add(file);
            }
        }

        private void StopMonitoring()
        {
            if (_watcher != null)
            {
                // Raising is switched off before the handlers are detached and the watcher is
                // disposed, so no further events are raised during teardown.
                _watcher.EnableRaisingEvents = false;
                _watcher.Created -= Watcher_Created;
                _watcher.Deleted -= Watcher_Deleted;
                _watcher.Dispose();
                _watcher = null;
            }

            CurrentState = CurrentState with { IsMonitoring = false };
        }

        private void SetDirectoryPath_Execute(string path)
        {
            // Stopping and clearing first means even an invalid path leaves no watcher on the old
            // directory and an empty file list.
            StopMonitoring();
            AvailableFiles.Clear();
            if (SetDirectoryPath_CanExecute(path))
            {
                _currentDirectoryPath = path;
                StartMonitoring(path);
            }
            else
            {
                // A nonexistent path is still stored in the state with monitoring off, so the UI
                // keeps showing the path that was entered.
                CurrentState = CurrentState with { DirectoryPath = path, IsMonitoring = false };
            }
        }

        private bool SetDirectoryPath_CanExecute(string path)
        {
            return Directory.Exists(path);
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            // Inserting at the top keeps the newest-first order set up by StartMonitoring.
            AvailableFiles.Insert(0, new MonitoredFile(e.FullPath));
        }

        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Remove finds the entry through MonitoredFile's Equals, because a new instance built
            // from the deleted path is passed in.
            AvailableFiles.Remove(new MonitoredFile(e.FullPath));
        }

        private void LoadFile_Execute(MonitoredFile file)
        {
            try
            {
                // The finally block refreshes the state even when LoadFile throws, so the display
                // shows whatever the manager now holds. The exception still propagates to the
                // caller.
                _dataInjectionManager.LoadFile(file);
            }
            finally
            {
                CurrentState = GetCurrentlyLoadedDataState();
            }
        }

        private bool LoadFile_CanExecute(MonitoredFile file)
        {
            return file != null;
        }

        private void ClearData_Execute(object o)
        {
            _dataInjectionManager.ClearData();
            CurrentState = GetCurrentlyLoadedDataState();
        }

        private bool ClearData_CanExecute(object o)
        {
            return true;
        }

        private DataInjectionViewModelState GetCurrentlyLoadedDataState()
        {
            // Keeps the directory and monitoring flag and replaces only the loaded file and data,
            // both read from the manager after the operation.
            return CurrentState with
            {
                CurrentlyLoadedFile = _dataInjectionManager.CurrentlyLoadedFile,
                LoadedData = (_dataInjectionManager.CurrentlyLoadedData?
                    .Convert(data => (ILoadedData)data))
                    .ToViewModel(),
            };
        }

        #region IDisposable

        public void Dispose()
        {
            StopMonitoring();
        }

        #endregion IDisposable
    }
}
