/*
 * A plain bindable button that holds a command plus a caption, tooltip, automation id and
 * availability. Each property is set through SetProperty, so PropertyChanged is raised only when
 * the value actually differs.
 */
using System.Windows.Input;

namespace Zenrovio.Shared.Framework.MVVM
{
    public class ButtonViewModel : PropertyChangedViewModel, IButtonViewModel
    {
        private string _automationId;

        private string _caption;

        /// <summary>
        /// A new button is available until told otherwise.
        /// </summary>
        private bool _isAvailable = true;

        private string _toolTip;

        public ButtonViewModel(CommandBase command)
        {
            Command = command;
        }

        /// <summary>
        /// Only this class and its subclasses can replace the command, and replacing it raises no
        /// change notification.
        /// </summary>
        public ICommand Command { get; protected set; }

        public virtual bool IsAvailable
        {
            get
            {
                return _isAvailable;
            }
            set
            {
                // CallerMemberName supplies the setter's property name, so this raises
                // IsAvailable.
                SetProperty(ref _isAvailable, value);
            }
        }

        public virtual string AutomationId
        {
            get
            {
                return _automationId;
            }
            set
            {
                SetProperty(ref _automationId, value);
            }
        }

        public virtual string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                SetProperty(ref _caption, value);
            }
        }

        public virtual string ToolTip
        {
            get
            {
                return _toolTip;
            }
            set
            {
                SetProperty(ref _toolTip, value);
            }
        }
    }

}
