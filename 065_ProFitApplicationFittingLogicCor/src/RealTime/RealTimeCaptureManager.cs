/*
 * Keeps the list of real-time capture curves for a fitting, starts and ends the drivers that
 * record new captures, and tells listeners about every change. A driver is made with the current
 * side, memory index and data mode. When it reports completion, the capture is added inside an
 * undo transaction, and older speech-mapping captures on the same side are replaced. Deletions,
 * relabelling, visibility changes and bulk replacement of the list raise added, deleted, bulk and
 * updated events. New captures are refused once the list would pass twenty or while no side is
 * chosen. The capture side must therefore be set before any capture can start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using Shared.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// Holds the list of finished captures and at most one running driver. Every change to the list
    /// goes through this class, so the event subscriptions on each capture stay paired with its
    /// membership in the list.
    /// </summary>
    public class RealTimeCaptureManager : IDisposable, INotifyPropertyChanged, IRealTimeCaptureManager
    {
        private RealTimeCaptureCollection _realTimeCaptureCollection;
        /// <summary>
        /// The one running capture, either over-time or speech mapping. It is null when idle, and
        /// cleared when its capture completes, is stopped or is cancelled.
        /// </summary>
        private RealTimeCaptureDriver _captureOverTimeDriver;
        private IRealTimeManager _realTimeManager;
        private FittingDataManager _fittingDataManager;
        /// <summary>
        /// Created lazily by InitializeUndo and never created when read-only, so every use goes
        /// through the null-conditional operator.
        /// </summary>
        RealTimeUndoItem _realTimeUndoItem;
        /// <summary>
        /// A limit on Y data points per side, not on captures. Both
        /// GetLastSixCompositeDataCollection and AreThereMoreThanSevenVisibleCaptures compare
        /// summed YDataPointCount values against it.
        /// </summary>
        private const int MaxAllowedCurves = 7;
        public event PropertyChangedEventHandler PropertyChanged;

        #region Event Handling
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so an object with no listeners
        /// does no extra work.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        private WeakMulticastDelegate<EventHandler> _CaptureOverTimeActiveChanged;
        [WeakEvent("_CaptureOverTimeActiveChanged")]
        public event EventHandler CaptureOverTimeActiveChanged
        {
            add    { WeakMulticastDelegate<EventHandler>.Add(ref _CaptureOverTimeActiveChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _CaptureOverTimeActiveChanged, value); }
        }

        public delegate void CaptureCompositeTransactionEventHandler(object sender, CaptureCompositeTransactionEventArgs e);

        private WeakMulticastDelegate<CaptureCompositeTransactionEventHandler> _CaptureCompositeAdded;
        [WeakEvent("_CaptureCompositeAdded")]
        public event CaptureCompositeTransactionEventHandler CaptureCompositeAdded
        {
            add    { WeakMulticastDelegate<CaptureCompositeTransactionEventHandler>.Add(ref _CaptureCompositeAdded, value); }
            remove { WeakMulticastDelegate<CaptureCompositeTransactionEventHandler>.Remove(ref _CaptureCompositeAdded, value); }
        }


        private WeakMulticastDelegate<CaptureCompositeTransactionEventHandler> _CaptureCompositeDeleted;
        [WeakEvent("_CaptureCompositeDeleted")]
        public event CaptureCompositeTransactionEventHandler CaptureCompositeDeleted
        {
            add    { WeakMulticastDelegate<CaptureCompositeTransactionEventHandler>.Add(ref _CaptureCompositeDeleted, value); }
            remove { WeakMulticastDelegate<CaptureCompositeTransactionEventHandler>.Remove(ref _CaptureCompositeDeleted, value); }
        }


        private WeakMulticastDelegate<EventHandler> _CaptureCompositeBulkReplacementUpcoming;
        [WeakEvent("_CaptureCompositeBulkReplacementUpcoming")]
        public event EventHandler CaptureCompositeBulkReplacementUpcoming
        {
            add    { WeakMulticastDelegate<EventHandler>.Add(ref _CaptureCompositeBulkReplacementUpcoming, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _CaptureCompositeBulkReplacementUpcoming, value); }
        }

        private WeakMulticastDelegate<EventHandler> _CaptureCompositeBulkReplacementCompleted;
        [WeakEvent("_CaptureCompositeBulkReplacementCompleted")]
        public event EventHandler CaptureCompositeBulkReplacementCompleted
        {
            add    { WeakMulticastDelegate<EventHandler>.Add(ref _CaptureCompositeBulkReplacementCompleted, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _CaptureCompositeBulkReplacementCompleted, value); }
        }


        public delegate void CaptureSideChangedEventHandler();

        private WeakMulticastDelegate<CaptureSideChangedEventHandler> _CaptureSideChanged;
        [WeakEvent("_CaptureSideChanged")]
        public event CaptureSideChangedEventHandler CaptureSideChanged
        {
            add    { WeakMulticastDelegate<CaptureSideChangedEventHandler>.Add(ref _CaptureSideChanged, value); }
            remove { WeakMulticastDelegate<CaptureSideChangedEventHandler>.Remove(ref _CaptureSideChanged, value); }
        }

        private WeakMulticastDelegate<EventHandler> _DataCaptureModeChanged;
        [WeakEvent("_DataCaptureModeChanged")]
        public event EventHandler DataCaptureModeChanged
        {
            add    { WeakMulticastDelegate<EventHandler>.Add(ref _DataCaptureModeChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _DataCaptureModeChanged, value); }
        }


        private WeakMulticastDelegate<EventHandler> _compositeDataUpdated;
        [WeakEvent("_compositeDataUpdated")]
        public event EventHandler CompositeDataUpdated
        {
            add
            {
                WeakMulticastDelegate<EventHandler>.Add(
                    ref _compositeDataUpdated, value);
            }
            remove
            {
                WeakMulticastDelegate<EventHandler>.Remove(
                    ref _compositeDataUpdated, value);
            }
        }

        #endregion

        public bool IsReadOnly
        { get; private set; }

        public RealTimeCaptureManager()
        {
            _realTimeCaptureCollection = new RealTimeCaptureCollection();
        }

        #region Initialize
        public void Initialize(IRealTimeManager realTimeManager, FittingDataManager fittingDataManager, bool isReadOnly)
        {
            _fittingDataManager = fittingDataManager;
            _realTimeManager = realTimeManager;
            // Combined with OR, so once any Initialize call has made the manager read-only, a
            // later call with false does not turn it back.
            this.IsReadOnly |= isReadOnly;
        }
        #endregion

        #region CaptureSide

        private RealTimeDataType _DataCaptureMode = RealTimeDataType.InputAndGain;
        /// <summary>
        /// Starts as None, which makes CanCaptureAdditional refuse every capture until the
        /// CaptureSide setter picks a side.
        /// </summary>
        FittingSide m_captureSide = FittingSide.None;

        private void FireCaptureSideChangedEvent()
        {
            if (_CaptureSideChanged != null)
            {
                _CaptureSideChanged.Invoke();
            }
        }

        #endregion
        #region CaptureOverTime methods and properties
        #region Capture Over Time

        private bool _isCaptureOverTimeActive;

        /// <summary>
        /// Toggles over-time capture only when the requested state differs from the current one. A
        /// repeated call with the same value does nothing and raises no event.
        /// </summary>
        public void SetCaptureOverTimeActive(bool active, RealTimeCaptureConditions captureConditions)
        {
            if (this.IsCaptureOverTimeActive != active)
            {
                if (active)
                {
                    // The capture slot is checked before a driver is created. If the check fails,
                    // nothing starts: the flag stays false and no change event fires.
                    if (this.CanCaptureAdditional(1))
                    {
                        _captureOverTimeDriver = GetNewCaptureDriver(captureConditions);
                        _captureOverTimeDriver.StartCaptureOverTime();
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // The driver can already be null here when its capture completed first.
                    // HandlePlumbingForAddedCapture clears it and then calls this method only to
                    // drop the flag.
                    if (_captureOverTimeDriver != null)
                    {
                        _captureOverTimeDriver.EndCaptureOverTime();
                        _captureOverTimeDriver = null;
                    }
                }
                // Set after the driver work, so listeners to the property and to
                // CaptureOverTimeActiveChanged see the new state only once the driver has started
                // or ended.
                this.IsCaptureOverTimeActive = active;
                if (_CaptureOverTimeActiveChanged != null)
                {
                    _CaptureOverTimeActiveChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// The null conditions are fine because the stop branch never reads them.
        /// </summary>
        public void StopCaptureOverTime()
        {
            SetCaptureOverTimeActive(false, null);
        }

        public bool IsCaptureOverTimeActive
        {
            get
            {
                return this._isCaptureOverTimeActive;
            }
            private set
            {
                this._isCaptureOverTimeActive = value;
                OnPropertyChanged("IsCaptureOverTimeActive");
            }
        }
        #endregion
        #endregion

        #region Speech Mapping Capture

        private bool _IsSpeechMappingCaptureActive;
        /// <summary>
        /// Any over-time capture is stopped first, so the two capture kinds never run together.
        /// </summary>
        public void SpeechMappingCapture()
        {
            if (IsCaptureOverTimeActive)
            {
                StopCaptureOverTime();
            }
            // After the stop above, a remaining driver can only be a speech-mapping capture
            // already in progress, so a second request is ignored.
            if (_captureOverTimeDriver != null)
            {
                //capture is active
                return;
            }
            if (this.CanCaptureAdditional(1))
            {
                _IsSpeechMappingCaptureActive = true;
                // The speech-mapping flag is set before the driver starts. When the capture
                // completes, the completion handler clears the flag.
                _captureOverTimeDriver = GetNewCaptureDriver(new RealTimeCaptureConditions(false, false, true));
                _captureOverTimeDriver.StartSpeechMappingCapture();
            }
        }
        /// <summary>
        /// Works only while a speech-mapping capture is marked active. It tells the driver to
        /// cancel and drops it, so no completion is expected from it.
        /// </summary>
        public void CancelSpeechMappingCapture()
        {
            if (_IsSpeechMappingCaptureActive)
            {
                if (_captureOverTimeDriver != null)
                {
                    _captureOverTimeDriver.CancelSpeechMappingCapture();
                    _captureOverTimeDriver = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Wires a capture that has just joined the list. It announces the capture, ends over-time
        /// capture if this driver produced it, and, unless read-only, subscribes to the capture's
        /// label, visibility and colour changes. SafeDeleteCaptureCurve removes those handlers
        /// again.
        /// </summary>
        private void HandlePlumbingForAddedCapture(RealTimeCaptureCompositeData realTimeCaptureCompositeData)
        {
            //Raise event to notify list of captures add operation completed.
            if (_CaptureCompositeAdded != null)
            {
                _CaptureCompositeAdded.Invoke(this, new CaptureCompositeTransactionEventArgs(realTimeCaptureCompositeData));
            }
            if (_captureOverTimeDriver != null)
            {
                if (_captureOverTimeDriver.CaptureID == realTimeCaptureCompositeData.ID)
                {
                    // The driver is cleared before StopCaptureOverTime, so the stop call does not
                    // call EndCaptureOverTime on a driver whose capture is already done. It only
                    // resets the flag and raises the change event.
                    _captureOverTimeDriver = null;
                    StopCaptureOverTime();
                }
            }

            if (!IsReadOnly)
            {
                realTimeCaptureCompositeData.CaptureLabelChanged += RealTimeCaptureCompositeData_CaptureLabelChanged;
                realTimeCaptureCompositeData.CaptureVisibilityChanged += RealTimeCaptureCompositeData_CaptureVisibilityChanged;
                realTimeCaptureCompositeData.CurveColorChanged += RealTimeCaptureCompositeData_CurveColorChanged;
            }
        }

        /// <summary>
        /// Runs when a driver finishes. Inside one undo transaction it removes replaced
        /// speech-mapping captures, detaches from the driver, appends the new capture, wires it up
        /// and raises CompositeDataUpdated.
        /// </summary>
        private void RealTimeCaptureDriver_CaptureCompleted(object sender, CaptureCompositeTransactionEventArgs e)
        {
            // Making the undo item here means the first finished capture of a writable manager
            // gets undo support even if CompositeDataCollection was never assigned.
            InitializeUndo();

            string captureTitle = string.Empty;
            switch (e.RealTimeCaptureCompositeData.CaptureType)
            {
                case CaptureType.CaptureOverTime:
                    captureTitle = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureCaptureCurveCaption);
                    break;

                case CaptureType.SpeechMappingCapture:
                    captureTitle = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureSpeechMappingCaptureCurveCaption);
                    break;

                default:
                    // None of other possible types are applicable for undo/redo.
                    break;
            }

            // For capture types other than the two above, the title stays empty but the
            // transaction is still opened.
            _realTimeUndoItem?.FireUndoTransationBegin(captureTitle, e.RealTimeCaptureCompositeData.CaptureSide);
            try
            {
                if (e.RealTimeCaptureCompositeData.CaptureType == CaptureType.SpeechMappingCapture)
                {
                    _IsSpeechMappingCaptureActive = false;
                    SideHelper sideInformation = new SideHelper(e.RealTimeCaptureCompositeData.CaptureSide);
                    // Walks from the end so that removing an entry does not shift the indexes
                    // still to be visited. Example: the list holds [A speech Binaural, B over-time
                    // Left, C speech Left] and a new Left speech capture arrives. C is deleted, B
                    // is skipped, and A keeps only its right side, as long as SideHelper reports
                    // that Left intersects Binaural.
                    for (int curveIndex = _realTimeCaptureCollection.Count - 1; curveIndex >= 0; curveIndex--)
                    {
                        //Only delete speech mapping captures that intersect with speech mapping capture just completed
                        if ((_realTimeCaptureCollection[curveIndex].CaptureType == CaptureType.SpeechMappingCapture) &&
                                (sideInformation.DoesSideIntersect(_realTimeCaptureCollection[curveIndex].CaptureSide)))
                        {
                            //If speech mapping capture data contains both sides and new capture is for one side (not both sides), only remove single side of existing speech mapping captures
                            if ((_realTimeCaptureCollection[curveIndex].CaptureSide == FittingSide.Binaural) &&
                                    (sideInformation.IsSingleSide))
                            {
                                // The binaural capture stays in the list at the same index with
                                // one side removed, so its subscriptions stay as they are.
                                SafeRemoveSingleSideCaptureCurve(curveIndex, sideInformation.Side);
                            }
                            else
                            {
                                SafeDeleteCaptureCurve(curveIndex);
                            }
                        }
                    }
                }
                //remove the usual even handler
                ((RealTimeCaptureDriver)sender).CaptureCompleted -= new RealTimeCaptureDriver.CaptureCompletedEventHandler(this.RealTimeCaptureDriver_CaptureCompleted);

                //add the new capture to the collection
                this._realTimeCaptureCollection.Add(e.RealTimeCaptureCompositeData);

                this.HandlePlumbingForAddedCapture(e.RealTimeCaptureCompositeData);

                _compositeDataUpdated?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                // The transaction is always ended, even when something inside throws, so begin and
                // end calls stay paired.
                _realTimeUndoItem?.FireUndoTransactionEnd();
            }
        }

        #region Data Capture Mode
        public RealTimeDataType DataCaptureMode
        {
            get { return _DataCaptureMode; }
            // The mode is read each time GetNewCaptureDriver builds a driver. The change event
            // fires only when the value really differs.
            set
            {
                if (_DataCaptureMode != value)
                {
                    _DataCaptureMode = value;

                    if (_DataCaptureModeChanged != null)
                    {
                        _DataCaptureModeChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        #endregion

        public const int MaxCaptures = 20;

        /// <summary>
        /// A running over-time capture holds a slot not yet in the list. With 18 stored captures,
        /// an active over-time capture and a request for 1, the total is 18+1+1=20, which is
        /// allowed. With 19 stored, the total is 21, which is refused. A side of None is refused
        /// whatever the count.
        /// </summary>
        public bool CanCaptureAdditional(int numberOfAdditionalCaptures)
        {
            if (this.IsCaptureOverTimeActive)
            {
                numberOfAdditionalCaptures++;
            }
            if ((_realTimeCaptureCollection.Count + numberOfAdditionalCaptures)  > MaxCaptures)
            {
                return false;
            }
            else if(m_captureSide == FittingSide.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when no slot is free. The driver gets the current side, memory index, data
        /// mode and conditions, and the completion handler is attached before the driver is handed
        /// out.
        /// </summary>
        public RealTimeCaptureDriver GetNewCaptureDriver(RealTimeCaptureConditions captureConditions)
        {
            if (!CanCaptureAdditional(1))
            {
                return null;
            }

            RealTimeCaptureDriver retVal = new RealTimeCaptureDriver(_realTimeManager,
                _fittingDataManager, this.m_captureSide, m_currentMemoryIndex, this.DataCaptureMode, captureConditions);
            retVal.CaptureCompleted += new RealTimeCaptureDriver.CaptureCompletedEventHandler(RealTimeCaptureDriver_CaptureCompleted);
            return retVal;
        }

        /// <summary>
        /// The bulk upcoming and completed events fire even when the list is empty. The undo
        /// transaction is opened only when there is something to delete.
        /// </summary>
        public void DeleteAllCaptureCurves()
        {
            if (_CaptureCompositeBulkReplacementUpcoming != null)
            {
                _CaptureCompositeBulkReplacementUpcoming.Invoke(this, EventArgs.Empty);
            }
            if (_realTimeCaptureCollection.Count > 0)
            {
                _realTimeUndoItem?.FireUndoTransationBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCapturesDeleteAllUndoTitle), m_captureSide);
                try
                {
                    HandleDeleteAllCaptureCurves();
                }
                finally
                {
                    _realTimeUndoItem?.FireUndoTransactionEnd();
                }
            }

            //Raise event to notify list of captures delete operation completed.
            if (_CaptureCompositeBulkReplacementCompleted != null)
            {
                _CaptureCompositeBulkReplacementCompleted.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes only captures of the given type, walking backwards for the same index reason as
        /// the completion handler. All of it is one undo step, so a single undo restores every
        /// removed capture.
        /// </summary>
        public void DeleteCaptureCurves(CaptureType captureType)
        {
            if (_CaptureCompositeBulkReplacementUpcoming != null)
            {
                _CaptureCompositeBulkReplacementUpcoming.Invoke(this, EventArgs.Empty);
            }           
            // The transaction opens whenever the list is not empty, even when no capture of this
            // type exists.
            if (_realTimeCaptureCollection.Count > 0)
            {
                _realTimeUndoItem?.FireUndoTransationBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCapturesDeleteCapturesUndoTitle), m_captureSide);
                try
                {
                    for (int curveIndex = _realTimeCaptureCollection.Count - 1; curveIndex >= 0; curveIndex--)
                    {
                        if (_realTimeCaptureCollection[curveIndex].CaptureType == captureType)
                        {
                            SafeDeleteCaptureCurve(curveIndex);
                        }
                    }
                }
                finally
                {
                    _realTimeUndoItem?.FireUndoTransactionEnd();
                }
            }

            //Raise event to notify list of captures delete operation completed.
            if (_CaptureCompositeBulkReplacementCompleted != null)
            {
                _CaptureCompositeBulkReplacementCompleted.Invoke(this, EventArgs.Empty);
            }
        }

        // Unrolled from the above since we need to call it for an undo without the completion events and undo transaction
        private void HandleDeleteAllCaptureCurves()
        {
            // Each removal still fires a deleted event and a CompositeDataUpdated event, but there
            // is no undo transaction or bulk event here. The callers supply those.
            for (int curveIndex = _realTimeCaptureCollection.Count - 1; curveIndex >= 0; curveIndex--)
            {
                SafeDeleteCaptureCurve(curveIndex);
            }
        }

        public void DeleteCaptureCurve(RealTimeCaptureCompositeData dataToDelete)
        {

            // A capture that is not in the list gives -1 and is ignored.
            int deleteIndex = _realTimeCaptureCollection.IndexOf(dataToDelete);
            if (deleteIndex >= 0)
            {
                UndoableDeleteCaptureCurve(deleteIndex);
            }
        }

        public void DeleteCaptureCurve(Guid captureID)
        {
            // Only the first capture with a matching ID is deleted.
            for (int index = 0; index < _realTimeCaptureCollection.Count; index++)
            {
                if (_realTimeCaptureCollection[index].ID == captureID)
                {
                    UndoableDeleteCaptureCurve(index);
                    break;
                }
            }
        }

        private void UndoableDeleteCaptureCurve(int deleteIndex)
        {
            // The side is read before the delete, because the entry is gone after
            // SafeDeleteCaptureCurve.
            _realTimeUndoItem?.FireUndoTransationBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureDeleteCaptureCurveUndoTitle), _realTimeCaptureCollection[deleteIndex].CaptureSide);
            try
            {
                SafeDeleteCaptureCurve(deleteIndex);
            }
            finally
            {
                _realTimeUndoItem?.FireUndoTransactionEnd();
            }
        }

        /// <summary>
        /// The change handlers are detached before removal so a capture that has left the list
        /// cannot start undo transactions. The deleted event then receives the removed object.
        /// </summary>
        private void SafeDeleteCaptureCurve(int deleteIndex)
        {
            RealTimeCaptureCompositeData toRemove = _realTimeCaptureCollection[deleteIndex];
            toRemove.CaptureLabelChanged -= RealTimeCaptureCompositeData_CaptureLabelChanged;
            toRemove.CaptureVisibilityChanged -= RealTimeCaptureCompositeData_CaptureVisibilityChanged;
            toRemove.CurveColorChanged -= RealTimeCaptureCompositeData_CurveColorChanged;
            _realTimeCaptureCollection.RemoveAt(deleteIndex);

            //Raise event to notify list of captures delete operation completed.
            if (_CaptureCompositeDeleted != null)
            {
                _CaptureCompositeDeleted.Invoke(this, new CaptureCompositeTransactionEventArgs(toRemove));
            }
            _compositeDataUpdated?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// The view is told the curve is deleted and then added again around RemoveSide, so it
        /// redraws the reduced curve. The list itself is not changed.
        /// </summary>
        private void SafeRemoveSingleSideCaptureCurve(int curveIndex, FittingSide sideToDelete)
        {
            RealTimeCaptureCompositeData target = _realTimeCaptureCollection[curveIndex];
            //Indicate the existing capture curve is going away.
            if (_CaptureCompositeDeleted != null)
            {
                _CaptureCompositeDeleted.Invoke(this, new CaptureCompositeTransactionEventArgs(target));
            }

            target.RemoveSide(sideToDelete);

            //Plump the existing curve back into the view.
            if (_CaptureCompositeAdded != null)
            {
                _CaptureCompositeAdded.Invoke(this, new CaptureCompositeTransactionEventArgs(target));
            }
        }
        #region View All Capture Curves Event Handler

        /// <summary>
        /// The visibility handler is detached for each entry, so forcing a curve visible opens no
        /// undo transaction of its own. The whole change becomes the single transaction opened
        /// above.
        /// </summary>
        public void ViewAllCaptureCurves()
        {
            string title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureViewAllCurvesUndoTitle);
            _realTimeUndoItem?.FireUndoTransationBegin(title, m_captureSide);
            try
            {
                foreach ( RealTimeCaptureCompositeData entry in _realTimeCaptureCollection)
                {
                    //Do not fire curve visibility changed events.
                    entry.CaptureVisibilityChanged -= RealTimeCaptureCompositeData_CaptureVisibilityChanged;
                    entry.CurveVisible = true;
                    entry.CaptureVisibilityChanged += RealTimeCaptureCompositeData_CaptureVisibilityChanged;
                }
            }
            finally
            {
                _realTimeUndoItem?.FireUndoTransactionEnd();
            }
        }
        #endregion

        #region FT Undo and CompositeDataCollection
        /// <summary>
        /// Opens and closes an undo transaction at once, titled by the label change and tagged with
        /// the capture's side. It then raises CompositeDataUpdated.
        /// </summary>
        private void RealTimeCaptureCompositeData_CaptureLabelChanged(object sender, CaptureLabelChangedEventArgs e)
        {
            _realTimeUndoItem?.FireUndoTransationBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureLabelChangeUndoTitle), ((RealTimeCaptureCompositeData)sender).CaptureSide);
            _realTimeUndoItem?.FireUndoTransactionEnd();
            _compositeDataUpdated?.Invoke(this, EventArgs.Empty);
        }
        private void RealTimeCaptureCompositeData_CaptureVisibilityChanged(object sender, CaptureVisibilityChangedEventArgs e)
        {
            string title;
            // The title says whether the curve was shown or hidden.
            if (e.Visible)
            {
                title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureVisibilityTitleUndoTitle);

            }
            else
            {
                title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealTimeCaptureHideCurveUndoTitle);

            }
            _realTimeUndoItem?.FireUndoTransationBegin(title, ((RealTimeCaptureCompositeData)sender).CaptureSide);
            _realTimeUndoItem?.FireUndoTransactionEnd();
            _compositeDataUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Colour changes refresh listeners but record no undo transaction.
        /// </summary>
        private void RealTimeCaptureCompositeData_CurveColorChanged(object sender, CurveColorChangedEventArgs e)
        {
            _compositeDataUpdated?.Invoke(this, EventArgs.Empty);
        }
        private bool IncludesRightSide(FittingSide side)
        {
            return (side == FittingSide.Right || side == FittingSide.Binaural);
        }
        private bool IncludesLeftSide(FittingSide side)
        {
            return (side == FittingSide.Left || side == FittingSide.Binaural);
        }
        /// <summary>
        /// Created once and only when not read-only. Later calls keep the existing item.
        /// </summary>
        private void InitializeUndo()
        {
            if (!IsReadOnly && _realTimeUndoItem == null)
            {
                _realTimeUndoItem = new RealTimeUndoItem(this);
            }
        }
        /// <summary>
        /// Assigning replaces every capture. The old ones are deleted one by one, each with its
        /// events and detached handlers, then the new list is wired, and listeners are told through
        /// bulk, property and updated events.
        /// </summary>
        public RealTimeCaptureCollection CompositeDataCollection
        {
            get { return _realTimeCaptureCollection; }
            set
            {
                if (_CaptureCompositeBulkReplacementUpcoming != null)
                {
                    _CaptureCompositeBulkReplacementUpcoming.Invoke(this, EventArgs.Empty);
                }
                // The old captures are removed before the field is swapped, so their handlers are
                // detached from the objects that actually hold them.
                HandleDeleteAllCaptureCurves();

                _realTimeCaptureCollection = value;

                // The new value must not be null, since its Count is read. Each entry is announced
                // and subscribed just as a fresh capture would be.
                for (int index = 0; index < _realTimeCaptureCollection.Count; index++)
                {
                    HandlePlumbingForAddedCapture(_realTimeCaptureCollection[index]);
                }
                InitializeUndo();
                if (_CaptureCompositeBulkReplacementCompleted != null)
                {
                    _CaptureCompositeBulkReplacementCompleted.Invoke(this, EventArgs.Empty);
                }
                OnPropertyChanged("CompositeDataCollection");
                OnPropertyChanged("LastSixCompositeDataCollection");

                _compositeDataUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Walks from the newest capture to the oldest and skips hidden curves. For Right it takes
        /// the right data; for any other side it takes the left data. Points are added up until the
        /// total passes MaxAllowedCurves, and the result is in newest-first order.
        /// </summary>
        public RealTimeCaptureCollection GetLastSixCompositeDataCollection(FittingSide side)
        {
            RealTimeCaptureCollection lastSixCaptures = new RealTimeCaptureCollection();

            //max number of points is displayed which is equal to 7.
            int count = 0;
            foreach (RealTimeCaptureCompositeData data in _realTimeCaptureCollection.Reverse<RealTimeCaptureCompositeData>())
            {
                if (!data.CurveVisible)
                {
                    continue;
                }

                RealTimeCaptureData rtData;
                if (side == FittingSide.Right)
                {
                    rtData = data.RightData;
                }
                else
                {
                    rtData = data.LeftData;
                }

                // Captures without data for the chosen side add nothing and are left out.
                if (rtData != null)
                {
                    count += rtData.YDataPointCount;
                    // The capture that pushes the total over the limit is not included. With point
                    // counts 3, 3 and 2 (newest first), the totals are 3 and then 6, both added,
                    // then 8, which stops the walk and returns two captures.
                    if (count > MaxAllowedCurves)
                    {
                        break;
                    }

                    lastSixCaptures.Add(data);
                }
            }
            return lastSixCaptures;
        }
        #endregion


        #region CaptureSide
        public FittingSide CaptureSide
        {
            get
            {
                return this.m_captureSide;
            }
            // Undefined is refused with an exception. None is accepted but blocks new captures
            // through CanCaptureAdditional. An event fires only when the side really changes.
            set
            {
                if (value == FittingSide.Undefined)
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (this.m_captureSide != value)
                {
                    this.m_captureSide = value;
                    this.FireCaptureSideChangedEvent();
                }
            }
        }

        #endregion

        private int m_currentMemoryIndex;
        /// <summary>
        /// Read only when a driver is created, so a change affects the next capture, not one
        /// already recording.
        /// </summary>
        public int CurrentMemoryIndex
        {
            get
            {
                return this.m_currentMemoryIndex;
            }
            set
            {
                this.m_currentMemoryIndex = value;
            }
        }

        /// <summary>
        /// Determines if any captures exist.
        /// </summary>
        /// <param name="side">Return value is individual to this side.</param>
        /// <returns>True if a captured exist for the specified side.</returns>
        public bool DoRealTimeCapturesExist(FittingSide side)
        {
            // Visibility is not considered here. Hidden curves count as existing.
            bool captureExist = false;

            if ((this.CompositeDataCollection != null) && (this.CompositeDataCollection.Count > 0))
            {
                SideHelper sideInformation = new SideHelper(side);
                // Checks each single side given by SideHelper for the requested side and stops at
                // the first capture that has data for any of them.
                foreach (Side singleSide in sideInformation.SingleDormerex2SideIterator)
                {
                    foreach (RealTimeCaptureCompositeData entry in this.CompositeDataCollection)
                    {
                        if (entry.GetRealTimeCaptureData(singleSide) != null)
                        {
                            captureExist = true;
                            break;
                        }
                    }

                    if(captureExist)
                    {
                        break;
                    }
                }
            }

            return captureExist;
        }

        /// <summary>
        /// Determines if more than 7 captures are visible.
        /// </summary>
        public bool AreThereMoreThanSevenVisibleCaptures
        {
            // Left and right points are added up separately over the visible captures. With two
            // visible captures of 4 left points each, the left total is 8, which is over 7, so the
            // result is true even if the right side holds nothing.
            get
            {
                bool retVal = false;
                int leftPointsCount = 0;
                int rightPointsCount = 0;
                if (this.CompositeDataCollection == null)
                {
                    return false;
                }
                RealTimeCaptureCollection visibleCaptures = this.CompositeDataCollection.FindAll(data => data.CurveVisible);
                foreach (RealTimeCaptureCompositeData item in visibleCaptures)
                {
                    leftPointsCount += item.LeftData != null ? item.LeftData.YDataPointCount : 0;
                    rightPointsCount += item.RightData != null ? item.RightData.YDataPointCount : 0;
                }
                retVal = (leftPointsCount > MaxAllowedCurves) || (rightPointsCount > MaxAllowedCurves);
                return retVal;
            }
        }

        /// <summary>
        /// Determines if there are captures which are visible.
        /// </summary>
        /// <param name="side">The side for which to perform the query check.</param>
        /// <returns>True is any captures are visible.</returns>
        public bool AreAnyCapturedCurvesVisible(FittingSide side)
        {
            bool capturedCurvesVisible = false;

            if ((this.CompositeDataCollection != null) && (this.CompositeDataCollection.Count > 0))
            {
                SideHelper sideInformation = new SideHelper(side);
                foreach (Side singleSide in sideInformation.SingleDormerex2SideIterator)
                {
                    // The loop variable is copied into a local that the lambda captures. FindAll
                    // runs the lambda at once within this iteration.
                    Side singleSideCopy = singleSide;
                    // The results are combined with OR across the single sides, so a visible curve
                    // on any of them makes the result true.
                    capturedCurvesVisible |= (this.CompositeDataCollection.FindAll(data => ((data.GetRealTimeCaptureData(singleSideCopy) != null) && (data.CurveVisible) )).Count > 0);
                }
            }
            return capturedCurvesVisible;
        }

        public void Dispose()
        {
            //Application dispose logical flow always cleans up the existing 
            //real time capture collection data first.  However, the real time
            //capture collection may not ever have been populated if none of its 
            //content was needed.  Therefore, the delete and command methods need
            //to be separated such as in the RemoteProgrammer.
            this.DeleteAllCaptureCurves();
            _realTimeUndoItem?.Dispose();
            _realTimeUndoItem = null;
        }
    }

    #region RealTimeCaptureYDataPoints
    /// <summary>
    /// Holds the average, minimum and maximum Y values of a capture as separate arrays. The arrays
    /// given are stored, not copied, and the getter-only properties are set only by the
    /// constructors.
    /// </summary>
    public class RealTimeCaptureYDataPoints
    {
        public RealTimeCaptureYDataPoints()
        {
        }
        /// <summary>
        /// Leaves the minimum and maximum arrays null.
        /// </summary>
        public RealTimeCaptureYDataPoints(double[] yAveragePoints)
        {
            YAveragePoints = yAveragePoints;
        }
        public RealTimeCaptureYDataPoints(double[] yAveragePoints, double[] yMinimumPoints, double[] yMaximumPoints)
        {
            // All three arrays must have the same length. For example, 10 averages with 9 minimums
            // throws. A null array throws when its Length is read.
            if (yAveragePoints.Length != yMinimumPoints.Length ||
                yAveragePoints.Length != yMaximumPoints.Length)
            {
                throw new ArgumentException("Count of data points not equal to existing Y data points count", "YDataPoints");
            }
            YAveragePoints = yAveragePoints;
            YMinimumPoints = yMinimumPoints;
            YMaximumPoints = yMaximumPoints;
        }
        public double[] YAveragePoints
        { get; }
        public double[] YMinimumPoints
        { get; }
        public double[] YMaximumPoints
        { get; }
    }
    #endregion

}
