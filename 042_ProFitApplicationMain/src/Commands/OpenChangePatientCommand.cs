/*
 * Button that is always enabled and hands patient switching to the office system. It has no
 * caption and is offered only when the office system supports switching clients.
 */
using ProFit.OfficeSystem;
using ProFit.Framework.Components;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Commands
{
    internal class OpenChangePatientCommand : ButtonCommandBase
    {
        public OpenChangePatientCommand()
            : base(UIActionCategory.AllwaysEnabled)
        { }

        /// <summary>
        /// No caption text is supplied for this button.
        /// </summary>
        public override string Caption => null;

        public override bool IsAvailable => OfficeSystemRoot.Instance.SupportsSwitchingClients;

        public override void Execute(object parameter)
        {
            OfficeSystemRoot.Instance.InvokeClient();
        }
    }
}
