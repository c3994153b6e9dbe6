/*
 * Its caption is the translated media player text followed by an ellipsis, and Execute asks
 * MediaPlayerManager to show the media player, adding no availability or enablement rules of its
 * own.
 */
using ProFit.Framework.Components;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Resources;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class OpenMediaPlayerCommand : ButtonCommandBase
    {
        public OpenMediaPlayerCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
        }

        public override string Caption
        {
            get { return $"{Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProFit_MediaPlayer)}..."; }
        }

        public override void Execute(object parameter)
        {
            MediaPlayerManager.Instance.ShowMediaPlayer();
        }
    }
}
