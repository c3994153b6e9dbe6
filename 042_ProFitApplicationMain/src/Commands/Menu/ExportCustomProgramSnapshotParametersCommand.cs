/*
 * Writes each instrument's custom preset snapshots to a text file the user picks, and is offered
 * only when the ShowTechnicalToolbox app setting is true. The constructor subscribes to the data
 * service's preset-change event, so any change makes bound controls ask CanExecute again.
 * CanExecute requires a live fitting with at least one supported instrument that is ready to load
 * custom presets. Execute takes the left and right snapshot dictionaries as a pair and asks for a
 * path. It then passes the pair to OutputParameterValues, which formats each side and calls
 * WriteDIgitialInstrumentValues for each program, and writes the resulting text in one call.
 */
using PRINOZO.Common.ComponentFramework.Data;
using Shared.Framework.MVVM;
using Microsoft.Win32;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using static System.FormattableString;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class ExportCustomProgramSnapshotParametersCommand : ActiveViewDependentCommandBase
    {
        public ExportCustomProgramSnapshotParametersCommand(Framework.Components.UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
            // Preset changes can flip IsReadyToLoadCustomPresets, so the event is routed to
            // FireCanExecuteChanged to make the menu item re-query CanExecute.
            AppController.Instance.CloudServiceManager.DataService.PatientCustomPresetsChanged += OnPatientCustomPresetChanged;
        }

        private void OnPatientCustomPresetChanged(object sender, EventArgs e)
        {
            FireCanExecuteChanged();
        }

        public override string Caption => "Export custom program snapshot parameters...";

        /// <summary>
        /// A null result from GetAppSettingBool becomes false through GetValueOrDefault, which
        /// hides the item.
        /// </summary>
        public override bool IsAvailable => Framework.Configuration.AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault();

        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter) &&
                CurrentViewManager.Instance.IsInFitting)
            {
                // One ready instrument is enough: with the left ready and the right lacking
                // CloudInformation, the right yields null, ?? turns that into false, and the left
                // still makes Any return true.
                return CurrentViewManager.Instance.BoundFittingController.FittingModel.SupportedFittingInstruments
                    .Any(fi => fi.CloudInformation?.IsReadyToLoadCustomPresets ?? false);
            }

            return false;
        }

        public override void Execute(object parameter)
        {
            // Each side maps to its snapshot dictionary, and a side whose CloudInformation is null
            // maps to null, which OutputParameterValues skips. The data is read before the dialog
            // opens, so the file holds the snapshots as they were when the command was invoked.
            Framework.Components.IPair<IDictionary<string, FittingLogicCore.CustomPresetSnapshot>> data =
                CurrentViewManager.Instance.BoundFittingState.FittingDataManager.Instruments.Convert(
                    fi => fi.CloudInformation?.CustomPresetSnapshots);

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Text Files | *.txt";

            bool? result = dlg.ShowDialog();

            // ShowDialog's null and false results are both treated as a cancel, and nothing is
            // written.
            if (!result.GetValueOrDefault())
            {
                return;
            }

            // Formatting and writing share one try, so an exception from either is shown as an
            // error box instead of propagating, and the success box appears only after
            // WriteAllText returns.
            try
            {
                string output = OutputParameterValues(data);
                System.IO.File.WriteAllText(dlg.FileName, output);

                _ = SimpleCustomWpfMessageBox.Show(
                    Invariant($"Parameters saved to {dlg.FileName}"), "Export custom program snapshot parameters", MessageBoxButtons.OK, CustomMessageBoxIcon.None);
            }
            catch (Exception ex)
            {
                _ = SimpleCustomWpfMessageBox.Show(
                    Invariant($"An error occurred saving the parameter data: {ex.Message}"), "Error", MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the report. Each side whose dictionary is non-null and non-empty gets a banner,
        /// then each of its programs gets its key and Name, its sorted parameters and a closing
        /// rule. With both sides null or empty the result is an empty string, which Execute still
        /// writes as an empty file.
        /// </summary>
        private static string OutputParameterValues(Framework.Components.IPair<IDictionary<string, FittingLogicCore.CustomPresetSnapshot>> snapshotData)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Left is written before Right, so a file that has both sides lists all left programs
            // first.
            if (snapshotData.Left?.Any() ?? false)
            {
                stringBuilder.AppendLine("----------------------------------------------------");
                stringBuilder.AppendLine("                       Left snapshot data");
                stringBuilder.AppendLine("----------------------------------------------------");

                foreach (KeyValuePair<string, FittingLogicCore.CustomPresetSnapshot> item in snapshotData.Left)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine(Invariant($"Program Firebase Key: {item.Key}"));
                    stringBuilder.AppendLine(Invariant($"Program Name: {item.Value.Name}"));
                    stringBuilder.AppendLine();

                    WriteDIgitialInstrumentValues(stringBuilder, item.Value.InstrumentValues);

                    stringBuilder.AppendLine("----------------------------------------------------");
                }
            }

            if (snapshotData.Right?.Any() ?? false)
            {
                stringBuilder.AppendLine("----------------------------------------------------");
                stringBuilder.AppendLine("                       Right snapshot data");
                stringBuilder.AppendLine("----------------------------------------------------");

                foreach (KeyValuePair<string, FittingLogicCore.CustomPresetSnapshot> item in snapshotData.Right)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine(Invariant($"Program Firebase Key: {item.Key}"));
                    stringBuilder.AppendLine(Invariant($"Program Name: {item.Value.Name}"));
                    stringBuilder.AppendLine();

                    WriteDIgitialInstrumentValues(stringBuilder, item.Value.InstrumentValues);

                    stringBuilder.AppendLine("----------------------------------------------------");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes one line per parameter, sorted by the key's ToString text, so the output order
        /// does not depend on dictionary order. Byte arrays show only their length. Other
        /// non-string enumerables are expanded one indexed element per tab-indented line, and every
        /// other value, strings included, prints as Key: Value.
        /// </summary>
        private static void WriteDIgitialInstrumentValues(StringBuilder sb, DigitalInstrumentValues snapshotParameterData)
        {
            string s;

            // ToList copies the pairs before OrderBy. Because the sort key is the string form,
            // keys are ordered by their text and not by any numeric value of the identifier.
            foreach ((ParameterIdentifier Key, object Value) in snapshotParameterData.Select(x => (x.Key, x.Value)).ToList().OrderBy(x => x.Key.ToString()))
            {
                // The byte[] test must come before the IEnumerable test, because a byte array is
                // also enumerable and would otherwise be listed byte by byte. For example, a
                // 512-byte value prints as Key: byte[512].
                if (Value is byte[])
                {
                    byte[] b = Value as byte[];
                    s = Invariant($"{Key}: byte[{b.Length}]");
                    sb.AppendLine(s);
                }
                else if (Value is IEnumerable && !(Value is string))
                {
                    // Example: a list holding 3 and 7 prints Key: and then the lines \t[0]: 3 and
                    // \t[1]: 7. Strings are excluded by the test above, so they are not split into
                    // characters.
                    s = Invariant($"{Key}: ");
                    sb.AppendLine(s);
                    int i = 0;
                    foreach (var o in Value as IEnumerable)
                    {
                        s = Invariant($"\t[{i++}]: {o}");
                        sb.AppendLine(s);
                    }
                }
                else
                {
                    // Invariant formats with the invariant culture, so 1.5 is written as 1.5
                    // whatever the user's locale. A null Value leaves the text after the colon
                    // empty.
                    s = Invariant($"{Key}: {Value}");
                    sb.AppendLine(s);
                }
            }
        }
    }
}
