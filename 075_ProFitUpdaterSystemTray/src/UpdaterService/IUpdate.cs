/*
 * Describes an update manifest: its identity, version, type, files and whether it is mandatory or
 * needs the user.
 */
using System;


namespace ProFitUpdater.SystemTray.UpdaterService
{
	/// <summary>
	/// An interface for Update Manifests.
	/// </summary>
  internal interface IUpdate
  {
    string Description { get; set; }
    UpdateFile[] Files { get; set; }
    Guid Id { get; set; }
    bool Mandatory { get; set; }
    bool RequiresUser { get; set; }
    string Title { get; set; }
    UpdateType UpdateType { get; set; }
    Version Version { get; set; }

  }
}
