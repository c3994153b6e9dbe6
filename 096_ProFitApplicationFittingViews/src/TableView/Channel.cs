/*
 * Column header view model for one channel on one fitting side. It mirrors the channel's combined
 * selection state and turns each SelectedChanged from the selection record into property-change
 * notices for Selected and HoverSelectedOnly. The subscription made in the constructor stays in
 * place until Dispose removes it.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Globalization;

namespace ProFit.Application.FittingViews.TableView
{
    public class Channel : PropertyChangedViewModel, IColumn
    {
        private readonly ChannelSelectionInfo _channelSelectionInfo;

        public Channel(FittingSide side, int frequency, ChannelSelectionInfo chanSI)
        {
            Frequency = frequency;
            _channelSelectionInfo = chanSI;
            _channelSelectionInfo.SelectedChanged += OnSelectedChanged;
            // The invariant culture keeps this identifier the same on every machine, and side plus
            // frequency make it distinct for each column.
            AutomationId = string.Format(CultureInfo.InvariantCulture, "ChannelHeader_{0}_{1}", side, frequency);
        }

        public ChannelSelectionInfo ChannelSelectionInfo => _channelSelectionInfo;

        public string AutomationId { get; private set; }

        public string HeaderLabel { get; set; }

        public string HeaderLabelSuffix { get; set; }

        public bool AlwaysShowK { get; set; }

        public int Frequency { get; private set; }

        public bool HoverSelectedOnly
        {
            get
            {
                // True when every cell of the channel counts as selected but at least one of them
                // is selected only through hover.
                return _channelSelectionInfo.Selected && !_channelSelectionInfo.IsHardSelected();
            }
        }

        public bool Selected => _channelSelectionInfo.Selected;

        public void OnSelectedChanged(bool newValue)
        {
            OnPropertyChanged("Selected");
            OnPropertyChanged("HoverSelectedOnly");
        }

        public void Dispose()
        {
            _channelSelectionInfo.SelectedChanged -= OnSelectedChanged;
        }
    }
}
