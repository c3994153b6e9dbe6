/*
 * Holds the data for one device guide subsection: the level section it belongs to, a header, body
 * text and a list named TextToBold. The setters are internal, so only this assembly fills it in.
 */
using System.Collections.Generic;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    public class DeviceGuideSubSectionViewModel : PropertyChangedViewModel
    {
        private LevelSectionType _section;
        private string _header;
        private string _text;
        private IList<string> _textToBold;

        public LevelSectionType Section
        {
            get => _section;
            internal set => SetProperty(ref _section, value, nameof(Section));
        }

        public string Header
        {
            get => _header;
            internal set => SetProperty(ref _header, value, nameof(Header));
        }

        public string Text
        {
            get => _text;
            internal set => SetProperty(ref _text, value, nameof(Text));
        }

        /// <summary>
        /// The list is held by reference, so replacing it goes through SetProperty but changing its
        /// items does not.
        /// </summary>
        public IList<string> TextToBold
        {
            get => _textToBold;
            internal set => SetProperty(ref _textToBold, value, nameof(TextToBold));
        }
    }
}
