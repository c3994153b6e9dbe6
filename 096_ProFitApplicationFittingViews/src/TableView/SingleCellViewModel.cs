/*
 * Abstract base for one table cell: subclasses supply Frequency and Value, while selection state
 * comes from the CellSelectionInfo passed in. The constructor subscribes to SelectedChanged and
 * turns each change into notifications for Selected and HoverSelectedOnly, and Dispose removes
 * that subscription through PerformDispose.
 */
using System;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.TableView
{
    public abstract class SingleCellViewModel : PropertyChangedViewModel, IFrequencyAndValue, IDisposable
    {
        /// <summary>
        /// cellSelectionInfo must not be null, because the subscription dereferences it straight
        /// away.
        /// </summary>
        public SingleCellViewModel(CellSelectionInfo cellSelectionInfo,
                                   string automationId)
        {
            this.CellSelectionInfo = cellSelectionInfo;
            this.CellSelectionInfo.SelectedChanged += OnSelectedChanged;
            AutomationId = automationId;
        }

        public string AutomationId { get; }

        public CellSelectionInfo CellSelectionInfo { get; }

        /// <summary>
        /// The event's argument is ignored; both properties are reread from CellSelectionInfo when
        /// bindings refresh.
        /// </summary>
        private void OnSelectedChanged(bool obj)
        {
            OnPropertyChanged(nameof(Selected));
            OnPropertyChanged(nameof(HoverSelectedOnly));
        }

        public bool Selected => this.CellSelectionInfo.Selected;

        public bool HoverSelectedOnly
            => this.CellSelectionInfo.IsHoverSelectedOnly();


        public abstract double Value { get; set; }
        public abstract int Frequency { get; }

        /// <summary>
        /// Overrides should call the base, or the handler stays attached and the selection info
        /// keeps referencing this cell.
        /// </summary>
        protected virtual void PerformDispose()
        {
            this.CellSelectionInfo.SelectedChanged -= OnSelectedChanged;
        }

        public void Dispose()
        {
            PerformDispose();
        }
    }
}
