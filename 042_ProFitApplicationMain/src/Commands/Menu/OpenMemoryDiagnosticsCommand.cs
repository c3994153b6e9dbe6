using ProFit.Application.Main.Dialogs.MemoryDiagnostics;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that opens the memory diagnostics window; shown only when the
    /// ShowTechnicalToolbox setting is true, as the HTTP toolkit is.
    /// </summary>
    internal class OpenMemoryDiagnosticsCommand : ButtonCommandBase
    {
        public OpenMemoryDiagnosticsCommand() : base(UIActionCategory.Window) { }

        public override string Caption => "Memory Diagnostics...";

        public override bool IsAvailable => AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault();

        public override void Execute(object param) => new MemoryDiagnosticsWindow().Show();
    }
}
