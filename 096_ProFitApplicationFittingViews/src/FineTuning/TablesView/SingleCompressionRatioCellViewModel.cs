/*
 * View model for one table cell that exposes a cell model's value and frequency for binding. It
 * relays the model's ValueChanged and the channel's SelectedChanged as PropertyChanged
 * notifications. Dispose removes both subscriptions.
 */
using System;
using System.Linq;
using PRINOZO.Common.EAModel;
using ProFit.Application.FittingViews.TableView;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FineTuning.TablesView
{
    public class SingleCompressionRatioCellViewModel : PropertyChangedViewModel, IFrequencyAndValue, IDisposable
    {
        private readonly SingleCellModel _model;
        private readonly ChannelSelectionInfo _channelSelectionInfo;

        public double Value
        {
            get { return _model.Value; }
            set { _model.Value = value; }
        }

        public bool Selected => _channelSelectionInfo.Selected;

        public void OnSelectedChanged(bool newValue)
        {
            OnPropertyChanged("Selected");
        }

        public int Frequency => _model.Frequency;

        public SingleCompressionRatioCellViewModel(SingleCellModel model, ChannelSelectionInfo chanSI)
        {
            _model = model;
            _model.ValueChanged += ModelOnValueChanged;
            // A null channel info is tolerated here, so only the model subscription is made.
            if (chanSI != null)
            {
                _channelSelectionInfo = chanSI;
                _channelSelectionInfo.SelectedChanged += OnSelectedChanged;
            }
        }

        /// <summary>
        /// Reads true if any cell in this cell's channel is hovered; setting it hovers or un-hovers
        /// every cell of the channel together.
        /// </summary>
        public bool HoverSelected
        {
            get { return _channelSelectionInfo.CellSelectionInfos.Any(i => i.HoverSelected); }
            set { _channelSelectionInfo.CellSelectionInfos.ForEach(i => i.HoverSelected = value); }
        }

        private void ModelOnValueChanged(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged("Value");
        }

        public void Dispose()
        {
            if (_model != null)
            {
                _model.ValueChanged -= ModelOnValueChanged;
            }

            if (_channelSelectionInfo != null)
            {
                _channelSelectionInfo.SelectedChanged -= OnSelectedChanged;
            }
        }
    }
}
