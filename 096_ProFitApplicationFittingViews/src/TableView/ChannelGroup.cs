/*
 * Column-group header view model for one group of channels on a fitting side. It forwards the
 * group selection record's SelectedChanged as Selected and HoverSelectedOnly notices. It also
 * holds the collapsed state, which starts out collapsed, and a tooltip built from the frequency
 * range the group covers. The subscription taken in the constructor is released in Dispose.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.TableView
{
    public class ChannelGroup : PropertyChangedViewModel, IColumnGroup
    {
        private readonly GroupSelectionInfo _channelGroupSelectionInfo;
        private bool _collapsed = true;

        public ChannelGroup(FittingSide side, int groupIdx, GroupSelectionInfo channelGroupSelectionInfo)
        {
            _channelGroupSelectionInfo = channelGroupSelectionInfo;
            _channelGroupSelectionInfo.SelectedChanged += OnSelectedChanged;
            AutomationId = string.Format(CultureInfo.InvariantCulture, "ChannelGroupHeader_{0}_GroupIndex={1}", side, groupIdx);
        }

        public GroupSelectionInfo ChannelGroupSelectionInfo => _channelGroupSelectionInfo;

        public Gog ParentGog { get; set; }

        public string AutomationId { get; private set; }

        public bool HoverSelectedOnly
        {
            get
            {
                // Applies the channel rule one level up: every channel is fully selected, yet not
                // every one of them is hard-selected.
                return _channelGroupSelectionInfo.Selected && !_channelGroupSelectionInfo.IsHardSelected();
            }
        }
        public bool Selected => _channelGroupSelectionInfo.Selected;

        public void OnSelectedChanged(bool newValue)
        {
            OnPropertyChanged("Selected");
            OnPropertyChanged("HoverSelectedOnly");
        }

        public int ColumnCount { get; set; }

        public bool Collapsed
        {
            get { return _collapsed; }
            set { SetProperty(ref _collapsed, value); }
        }

        public int Index { get; set; }

        public string HeaderLabelMin { get; set; }

        public string HeaderLabelSuffixMin { get; set; }

        public string HeaderLabelMax { get; set; }

        public string HeaderLabelSuffixMax { get; set; }

        public bool AlwaysShowKMin { get; set; }

        public bool AlwaysShowKMax { get; set; }

        /// <summary>
        /// The range runs from the smallest LowFrequency to the largest HighFrequency, each read
        /// from the first cell of every channel. For example, channels whose first cells span
        /// 250–500 and 500–1000 give 250 and 1000. A group with no channels, or a channel with no
        /// cells, makes Min, Max or the [0] index throw.
        /// </summary>
        public string ToolTip => string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GridBandsHeaderToolTopFormat), 
            ChannelGroupSelectionInfo.ChannelSelectionInfos.Min(csi => csi.CellSelectionInfos[0].LowFrequency),
            ChannelGroupSelectionInfo.ChannelSelectionInfos.Max(csi => csi.CellSelectionInfos[0].HighFrequency));

        public void Dispose()
        {
            _channelGroupSelectionInfo.SelectedChanged -= OnSelectedChanged;
        }
    }
}
