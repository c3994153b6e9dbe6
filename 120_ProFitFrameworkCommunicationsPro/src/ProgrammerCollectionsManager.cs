/*
 * Keeps a registry of known programmers keyed by each description's serialized form. Each row
 * pairs a description with an optional active programmer and a selection flag. A description can
 * be added on its own, and AddActiveProgrammer makes sure its row exists before attaching the
 * active programmer. The read-only properties filter the rows lazily, by attached programmer,
 * connection, selection or type. ProgrammerCollectionChanged is raised when a row is added or
 * removed and when an active programmer is attached. It is not raised for selection changes,
 * RemoveActiveProgrammer or Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement
{
    public class ProgrammerCollectionsManager
    {
        /// <summary>
        /// Two descriptions with the same SerializedProgrammer share one row.
        /// </summary>
        private readonly Dictionary<string, ProgrammerCollectionRow> _programmerCollectionRows;

        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ProgrammerCollectionsManager));

        public ProgrammerCollectionsManager()
        {
            _programmerCollectionRows = new Dictionary<string, ProgrammerCollectionRow>();
        }

        public event EventHandler ProgrammerCollectionChanged;

        public void AddActiveProgrammer(IActiveProgrammer activeProgrammer)
        {
            activeProgrammer.ThrowIfNull(nameof(activeProgrammer));

            var programmerToAdd = activeProgrammer.ProgrammerInformation;

            // Ensures the row exists so the indexer below cannot throw; if the row already exists,
            // its original description is kept.
            AddProgrammer(programmerToAdd);

            var programmerKey = programmerToAdd.SerializedProgrammer;
            // The row attaches the programmer only if its description Equals the stored one;
            // otherwise the row is left unchanged, but the event and log below still happen.
            _programmerCollectionRows[programmerKey].UpdateActiveProgrammer(activeProgrammer);

            // For a new programmer this is the second event, after the one raised inside
            // AddProgrammer.
            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);

            using (var block = _log.CreateBlock(LogLevel.Info, nameof(AddActiveProgrammer)))
            {
                block.AppendLine($"- DisplayName:  {programmerToAdd.DisplayName}");
                block.AppendLine($"- Wireless:  {programmerToAdd.IsWireless}");
                block.AppendLine($"- Programmer Type:  {programmerToAdd.ProgrammerType}");
                // Port and serial are logged only when present.
                if (programmerToAdd.Port != null)
                {
                    block.AppendLine($"- Port:  {programmerToAdd.Port}");
                }
                if (programmerToAdd.Programmer?.Serial != null)
                {
                    block.AppendLine($"- Serial:  {programmerToAdd.Programmer?.Serial}");
                }
            }
        }

        public void AddProgrammer(IProgrammerInformation programmerInformation)
        {
            programmerInformation.ThrowIfNull(nameof(ProgrammerInformation));
            // A duplicate key is ignored: the existing row is not replaced and no event is raised.
            if (!_programmerCollectionRows.ContainsKey(programmerInformation.SerializedProgrammer))
            {
                _programmerCollectionRows.Add(programmerInformation.SerializedProgrammer, new ProgrammerCollectionRow(programmerInformation));

                ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Detaches the active programmer but keeps the row and its selection; unknown descriptions
        /// are ignored and no event is raised.
        /// </summary>
        public void RemoveActiveProgrammer(IProgrammerInformation programmerInformation)
        {
            programmerInformation.ThrowIfNull(nameof(ProgrammerInformation));

            GetProgrammerRow(programmerInformation)?.UpdateActiveProgrammer(null);
        }

        /// <summary>
        /// Removes the whole row, including any attached active programmer, without shutting that
        /// programmer down; the event is raised only if a row was actually removed.
        /// </summary>
        public void RemoveProgrammer(IProgrammerInformation programmerInformation)
        {
            programmerInformation.ThrowIfNull(nameof(ProgrammerInformation));

            if (_programmerCollectionRows.ContainsKey(programmerInformation.SerializedProgrammer))
            {
                _programmerCollectionRows.Remove(programmerInformation.SerializedProgrammer);

                ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unknown descriptions are ignored, and changing the selection raises no event.
        /// </summary>
        public void UpdateSelection(IProgrammerInformation programmerInformation, bool isSelected)
        {
            programmerInformation.ThrowIfNull(nameof(ProgrammerInformation));
            var row = GetProgrammerRow(programmerInformation);
            if (row != null)
            {
                row.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// These queries are deferred, so they read the dictionary when enumerated; changing the
        /// collection during an enumeration makes the dictionary throw.
        /// </summary>
        public IEnumerable<IActiveProgrammer> ActiveProgrammers => _programmerCollectionRows.Values
            .Where(x => x.ActiveProgrammer != null)
            .Select(x => x.ActiveProgrammer);

        public IEnumerable<IProgrammerInformation> Programmers => _programmerCollectionRows.Values
            .Select(x => x.ProgrammerInformation);

        /// <summary>
        /// Leaves out the null-programmer and Remote types; each enumeration builds new
        /// SavedProgrammer objects that carry the row's current selection flag.
        /// </summary>
        public IEnumerable<ISavedProgrammer> SavedProgrammers => _programmerCollectionRows.Values
            .Where(x =>
                x.ProgrammerInformation.ProgrammerType != ProgrammerInformation.NullProgrammerInformation.NullProgrammerType &&
                x.ProgrammerInformation.ProgrammerType != ProgrammerType.Remote)
            .Select(x => x.SavedProgrammer);

        public IEnumerable<IProgrammerInformation> ConnectedProgrammers => _programmerCollectionRows.Values
            .Where(x => x.IsConnected)
            .Select(x => x.ProgrammerInformation);

        public IEnumerable<IProgrammerInformation> SelectedProgrammers => _programmerCollectionRows.Values
            .Where(x => x.IsSelected)
            .Select(x => x.ProgrammerInformation);

        public IEnumerable<IActiveProgrammer> SelectedActiveProgrammers => _programmerCollectionRows.Values
            .Where(x => x.ActiveProgrammer != null && x.IsSelected)
            .Select(x => x.ActiveProgrammer);

        public IActiveProgrammer GetActiveProgrammer(IProgrammerInformation programmerInfo)
        {
            return GetProgrammerRow(programmerInfo)?.ActiveProgrammer;
        }

        /// <summary>
        /// Matches only on SerializedProgrammer, not on full description equality.
        /// </summary>
        public bool Contains(IProgrammerInformation programmerInfo)
        {
            return _programmerCollectionRows.ContainsKey(programmerInfo.SerializedProgrammer);
        }

        public int Count => _programmerCollectionRows.Count;

        /// <summary>
        /// Drops every row without raising the event or shutting down attached programmers.
        /// </summary>
        public void Clear()
        {
            _programmerCollectionRows.Clear();
        }

        /// <summary>
        /// Returns null for an unknown key, so callers use null-conditional access.
        /// </summary>
        private ProgrammerCollectionRow GetProgrammerRow(IProgrammerInformation programmerInformation)
        {
            var programmerKey = programmerInformation.SerializedProgrammer;
            return _programmerCollectionRows.TryGetValue(programmerKey, out var row) ? row : null;
        }
    }

    /// <summary>
    /// One entry of the registry: a fixed description, an optional active programmer that must
    /// match it, and a mutable selection flag.
    /// </summary>
    internal class ProgrammerCollectionRow
    {
        internal ProgrammerCollectionRow(IProgrammerInformation programmerInformation)
        {
            ProgrammerInformation = programmerInformation.ThrowIfNull(nameof(programmerInformation));
        }

        /// <summary>
        /// Passing null detaches the programmer; a programmer whose description is not Equal to
        /// this row's description is silently ignored.
        /// </summary>
        internal void UpdateActiveProgrammer(IActiveProgrammer activeProgrammer)
        {
            if (activeProgrammer == null)
            {
                ActiveProgrammer = null;
                return;
            }

            if (activeProgrammer.ProgrammerInformation.Equals(ProgrammerInformation))
            {
                ActiveProgrammer = activeProgrammer;
            }
        }

        internal IActiveProgrammer ActiveProgrammer { get; private set; }
        internal IProgrammerInformation ProgrammerInformation { get; }
        /// <summary>
        /// Built anew on each access from the serialized key, the type and the current selection.
        /// </summary>
        internal ISavedProgrammer SavedProgrammer => new SavedProgrammer(ProgrammerInformation.SerializedProgrammer, ProgrammerInformation.ProgrammerType, IsSelected);
        /// <summary>
        /// False when no active programmer is attached.
        /// </summary>
        internal bool IsConnected => ActiveProgrammer?.IsConnected == true;
        internal bool IsSelected { get; set; }
    }
}
