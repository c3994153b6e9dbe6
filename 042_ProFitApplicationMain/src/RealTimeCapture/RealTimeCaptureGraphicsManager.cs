/*
 * Keeps a Guid-keyed set of RealTimeCaptureGraphics objects in step with the capture composites
 * held by a RealTimeCaptureManager, limited to one fitting side and a list of capture types. The
 * constructor first replays every composite already in the manager, then subscribes to its added
 * and deleted events, so existing and later composites both pass through HandleCompositeAdded.
 * Graphics enter and leave through AddGraphics and RemoveGraphics, which raise events that carry
 * the affected graphics object. Dispose detaches from the capture manager's events.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.RealTimeCapture
{
    public class RealTimeCaptureGraphicsManager : IDisposable
    {
        /// <summary>
        /// Keyed by RealTimeCaptureData.ID; each entry is created in AddGraphics and disposed in
        /// RemoveGraphics.
        /// </summary>
        private Dictionary<Guid, RealTimeCaptureGraphics> _GraphicsCollection;
        private RealTimeCaptureManager _RealTimeCaptureManager;
        private SideHelper _SideHelper;
        private List<CaptureType> _CaptureTypesIncluded;

        public RealTimeCaptureGraphicsManager(RealTimeCaptureManager realTimeCaptureManager, FittingSide side) : this(realTimeCaptureManager, side, null) { }

        public RealTimeCaptureGraphicsManager(RealTimeCaptureManager realTimeCaptureManager, FittingSide side, List<CaptureType> captureTypesIncluded)
        {
            _GraphicsCollection = new Dictionary<Guid, RealTimeCaptureGraphics>();
            _SideHelper = new SideHelper(side);
            _RealTimeCaptureManager = realTimeCaptureManager;
            _CaptureTypesIncluded = captureTypesIncluded;
            // A null list means no type filtering: it is replaced by every value of the
            // CaptureType enum.
            if (_CaptureTypesIncluded == null)
            {
                _CaptureTypesIncluded = new List<CaptureType>();
                foreach (CaptureType captureType in Enum.GetValues(typeof(CaptureType)))
                    _CaptureTypesIncluded.Add(captureType);
            }
            foreach (var compositeData in _RealTimeCaptureManager.CompositeDataCollection)
                HandleCompositeAdded(compositeData);

            _RealTimeCaptureManager.CaptureCompositeAdded += RealTimeCaptureManager_CaptureCompositeAdded;
            _RealTimeCaptureManager.CaptureCompositeDeleted += RealTimeCaptureManager_CaptureCompositeDeleted;

        }

        private void RealTimeCaptureManager_CaptureCompositeAdded(object sender, CaptureCompositeTransactionEventArgs e)
        {
            HandleCompositeAdded(e.RealTimeCaptureCompositeData);
        }

        private void HandleCompositeAdded(RealTimeCaptureCompositeData compositeData)
        {
            // A composite is accepted only when SideHelper.GetIntersection of its capture side
            // equals this manager's side and its capture type is in the included list; capture
            // data with no Y data points for this side gets no graphics.
            if ((_SideHelper.GetIntersection(compositeData.CaptureSide)) == _SideHelper.Side && _CaptureTypesIncluded.Contains(compositeData.CaptureType))
            {
                RealTimeCaptureData captureData = compositeData.GetRealTimeCaptureData(SideConversions.ToSide(_SideHelper.Side));
                if (captureData.YDataPointCount > 0)
                    AddGraphics(captureData);
            }
        }

        private void RealTimeCaptureManager_CaptureCompositeDeleted(object sender, CaptureCompositeTransactionEventArgs e)
        {
            // Only the side is checked here, not the capture type; RemoveGraphics ignores IDs it
            // never stored, so deleting a composite that was filtered out on add does nothing.
            if ((_SideHelper.GetIntersection(e.RealTimeCaptureCompositeData.CaptureSide)) == _SideHelper.Side)
            {
                RealTimeCaptureData captureData = e.RealTimeCaptureCompositeData.GetRealTimeCaptureData(SideConversions.ToSide(_SideHelper.Side));
                RemoveGraphics(captureData);
            }
        }

        public delegate void CaptureGraphicsTransactionEventHandler(object sender, CaptureGraphicsTransactionEventArgs e);
        /// <summary>
        /// Handlers are kept in the WeakMulticastDelegate backing field named by the attribute, and
        /// the raising code checks that field for null before invoking it.
        /// </summary>
        [Zenrovio.Shared.Framework.MVVM.WeakEvent("_CaptureGraphicsAdded")]
        public event CaptureGraphicsTransactionEventHandler CaptureGraphicsAdded
        {
            add
            {
                Zenrovio.Shared.Framework.MVVM.WeakMulticastDelegate<CaptureGraphicsTransactionEventHandler>.Add(ref _CaptureGraphicsAdded, value);
            }
            remove
            {
                Zenrovio.Shared.Framework.MVVM.WeakMulticastDelegate<CaptureGraphicsTransactionEventHandler>.Remove(ref _CaptureGraphicsAdded, value);
            }
        }

        [Zenrovio.Shared.Framework.MVVM.WeakEvent("_CaptureGraphicsDeleted")]
        public event CaptureGraphicsTransactionEventHandler CaptureGraphicsDeleted
        {
            add
            {
                Zenrovio.Shared.Framework.MVVM.WeakMulticastDelegate<CaptureGraphicsTransactionEventHandler>.Add(ref _CaptureGraphicsDeleted, value);
            }
            remove
            {
                Zenrovio.Shared.Framework.MVVM.WeakMulticastDelegate<CaptureGraphicsTransactionEventHandler>.Remove(ref _CaptureGraphicsDeleted, value);
            }
        }

        private Zenrovio.Shared.Framework.MVVM.WeakMulticastDelegate<CaptureGraphicsTransactionEventHandler> _CaptureGraphicsAdded;
        private Zenrovio.Shared.Framework.MVVM.WeakMulticastDelegate<CaptureGraphicsTransactionEventHandler> _CaptureGraphicsDeleted;


        /// <summary>
        /// Dictionary.Add throws ArgumentException when an entry with the same data ID already
        /// exists, so capture data must be removed before it is added again. The graphics is stored
        /// before the event is raised, so handlers already find it in GraphicsCollection.
        /// </summary>
        public void AddGraphics(RealTimeCaptureData data)
        {
            RealTimeCaptureGraphics graphics = new RealTimeCaptureGraphics(data);
            _GraphicsCollection.Add(data.ID, graphics);
            if (_CaptureGraphicsAdded != null)
                _CaptureGraphicsAdded.Invoke(this, new CaptureGraphicsTransactionEventArgs(graphics));
        }

        /// <summary>
        /// Unknown IDs are ignored. The deleted event is raised before Dispose so handlers still
        /// get a usable graphics object, and the entry leaves the dictionary last.
        /// </summary>
        public void RemoveGraphics(RealTimeCaptureData data)
        {
            if (_GraphicsCollection.ContainsKey(data.ID))
            {
                RealTimeCaptureGraphics graphics = _GraphicsCollection[data.ID];
                if (_CaptureGraphicsDeleted != null)
                    _CaptureGraphicsDeleted.Invoke(this, new CaptureGraphicsTransactionEventArgs(graphics));
                graphics.Dispose();
                _GraphicsCollection.Remove(data.ID);
            }
        }

        /// <summary>
        /// Returns the live dictionary itself; changes made through it bypass the added and deleted
        /// events.
        /// </summary>
        public Dictionary<Guid, RealTimeCaptureGraphics> GraphicsCollection
        {
            get
            {
                return _GraphicsCollection;
            }
        }

        /// <summary>
        /// Only unsubscribes from the capture manager; graphics still in the collection are not
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            _RealTimeCaptureManager.CaptureCompositeAdded -= RealTimeCaptureManager_CaptureCompositeAdded;
            _RealTimeCaptureManager.CaptureCompositeDeleted -= RealTimeCaptureManager_CaptureCompositeDeleted;
        }
    }
}
