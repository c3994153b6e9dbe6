using System.IO;
using ProFit.Application.FittingLogicCore.Managers.DataInjection;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.TechnicalToolbox;

/// <summary>
/// The record that contains the state of the data injection view model
/// </summary>
public record DataInjectionViewModelState
{
    /// <summary>
    /// A boolean value to determine if the view model is monitoring for the data injection tool
    /// </summary>
    public bool IsMonitoring { get; init; }

    /// <summary>
    /// The path that is being monitored
    /// </summary>
    public string DirectoryPath { get; init; }

    /// <summary>
    /// The <see cref="MonitoredFile"/> that is currently loaded into the system
    /// </summary>
    public MonitoredFile CurrentlyLoadedFile { get; init; }

    /// <summary>
    /// Any <see cref="ILoadedData"/> that has finished loading into the system for either side.
    /// </summary>
    public PairViewModel<ILoadedData> LoadedData { get; init; }

    /// <summary>
    /// A readable status message that matches the view model state
    /// </summary>
    public string StatusText =>
        IsMonitoring ?
            $"Monitoring... {DirectoryPath}" :
            Directory.Exists(DirectoryPath) ?
                $"Monitoring ended - please set directory. Last attempted directory: {DirectoryPath}" :
                $"Directory did not exist: {DirectoryPath}";
}
