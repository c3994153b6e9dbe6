using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ProFit.Framework.Components;
using Zenrovio.Graphing.GraphControl;
using Region = Zenrovio.Graphing.GraphControl.Region;

namespace ProFit.Application.Main
{
	/// <summary>
	/// Base class for the various Graph Decorators Used
	/// </summary>
	public class GraphDecoratorBase
	{
		private IGraphingData _graphingData;
		private FittingSide _Side = FittingSide.Left;

		/// <summary>
		/// Child decorators in insertion order. Decorate, UnDecorate and Enable visit them in this
		/// order, after this instance.
		/// </summary>
		private ArrayList _GraphDecorators = new ArrayList(3);
		private GraphControl _GraphControl;
		private GraphDecoratorBase _Parent;
		/// <summary>
		/// True only while a key press is being dispatched, so overrides can tell key-driven
		/// changes apart from other changes.
		/// </summary>
		protected bool processingKeyboardInput = false;

		/// <summary>
		/// Guards against subscribing the key and property handlers twice.
		/// </summary>
		private bool _Decorated = false;

		private GraphDecoratorBase _OtherSideDecorator;

		/// <summary>
		/// Keyed by curve. Registering a curve again replaces its context and recaptures the
		/// curve's colour at that moment as the original.
		/// </summary>
		private Dictionary<Curve, CurveStyleContext> _CurveStyleContexts = new Dictionary<Curve, CurveStyleContext>(1);
		/// <summary>
		/// Holds each region's colour from its first registration. Later registrations of the same
		/// region are ignored, so the first colour is the one restored.
		/// </summary>
		private Dictionary<Region, Color> _EnableRegions = new Dictionary<Region, Color>(1);
		/// <summary>
		/// The manual switch only. The effective state also requires this side to be current; see
		/// Enabled.
		/// </summary>
		private bool _ManuallyEnabled = true;

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="graphingData"></param>
        /// <param name="side"></param>
        /// <param name="graphControl"></param>
		public GraphDecoratorBase( IGraphingData graphingData, FittingSide side, GraphControl graphControl )
		{
			_graphingData = graphingData;
			_Side = side;
			_GraphControl = graphControl;
		}

		/// <summary>
		/// All graphs have model data coming from IGraphingData
		/// </summary>
		protected IGraphingData GraphingData
		{
			get
			{
				return _graphingData;
			}
		}

		/// <summary>
		/// Gets the side that this decorator graphs
		/// </summary>
		protected FittingSide Side
		{
			get
			{
				return _Side;
			}
		}

		/// <summary>
		/// Gets the GraphControl that this decorator is attached to.
		/// </summary>
		protected GraphControl GraphControl
		{
			get
			{
				return _GraphControl;
			}
		}

        /// <summary>
        /// Gets the base for the decorator that was registered via
        /// the AddDecorator call, or null if the AddDecorator method
        /// wasn't called for this instances parent.
        /// </summary>
        public GraphDecoratorBase Parent
		{
			get
			{
				return _Parent;
			}
		}

        /// <summary>
        /// Sets this instances Parent property.
        /// </summary>
        /// <param name="parent"></param>
        protected void SetParent( GraphDecoratorBase parent )
		{
			_Parent = parent;
		}

        /// <summary>
        /// Adds a child decorator, to which decorate and undecorate will be
        /// called recursively.  This allows us to create arbitrarily deep
        /// compositions of graph decoration functionality.
        /// </summary>
        /// <param name="graphDecoratorBase"></param>
        public virtual void AddDecorator( GraphDecoratorBase graphDecoratorBase )
		{
			// The list accepts the same child twice. The child's own _Decorated flag keeps a
			// second Decorate from subscribing twice.
			_GraphDecorators.Add( graphDecoratorBase );
			graphDecoratorBase.SetParent( this );
		}

        /// <summary>
        /// Removes a child decorator, to which Decorate and Undecorate calls
        /// are passed on recursively.
        /// </summary>
        /// <param name="graphDecoratorBaseToRemove"></param>
        public virtual void RemoveDecorator( GraphDecoratorBase graphDecoratorBaseToRemove )
		{
			// Removes only the first occurrence and clears the parent even if the child was not
			// listed. The child is not undecorated here.
			_GraphDecorators.Remove( graphDecoratorBaseToRemove );
			graphDecoratorBaseToRemove.SetParent( null );
		}

		#region Keyboard processing methods

        /// <summary>
        /// Called when the Up or Page Up key is pressed while the
        /// GraphControl has focus.
        /// </summary>
		protected virtual void ProcessUpKeyOrPageUpKey()
		{
		}

        /// <summary>
        /// Called when the Down or Page Down key is pressed while the
        /// GraphControl has focus.
        /// </summary>
        protected virtual void ProcessDownKeyOrPageDownKey()
		{
		}

        /// <summary>
        /// Called when the Left key is pressed while the GraphControl has focus.
        /// </summary>
        protected virtual void ProcessLeftKey()
        {
        }

        /// <summary>
        /// Called when the Right key is pressed while the GraphControl has focus.
        /// </summary>
        protected virtual void ProcessRightKey()
        {
        }

        /// <summary>
        /// Event handler for when keys are pressed while the GraphControl has focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void GraphControl_KeyDown( object		sender,
										   KeyEventArgs e )
		{
			processingKeyboardInput = true;

			// KeyData includes modifiers, so Shift+Up or Ctrl+Left match no case and are ignored.
			switch ( e.KeyData )
			{
				case Keys.Up:
				case Keys.PageUp:
					ProcessUpKeyOrPageUpKey();
					break;

				case Keys.Down:
				case Keys.PageDown:
					ProcessDownKeyOrPageDownKey();
					break;

                case Keys.Left:
                    ProcessLeftKey();
                    break;

                case Keys.Right:
                    ProcessRightKey();
                    break;
			}

			processingKeyboardInput = false;
		}

		#endregion

		#region Decorate/Undecorate methods

        /// <summary>
        /// Cause this instance and all child decorators to decorate the
        /// armed GraphControl.
        /// </summary>
        /// <param name="recurse"></param>
        public virtual void Decorate( bool recurse )
		{
			// With recurse false, nothing happens, not even for this instance. Parents are
			// decorated before their children.
			if( recurse )
			{
				Decorate();
	
				foreach( GraphDecoratorBase graphDecoratorBase in _GraphDecorators )
				{
					graphDecoratorBase.Decorate( recurse );	
				}
			}
		}

        /// <summary>
        /// Causes this instance to decorate the armed GraphControl.
        /// </summary>
        protected virtual void Decorate()
		{
			if( _Decorated )
			{
				return;
			}

			_Decorated = true;

			// Subscribes first, then applies the current enabled state at once, so curves and
			// regions registered beforehand get the right colours.
			_GraphControl.KeyDown += GraphControl_KeyDown;
			GraphingData.PropertyChanged += GraphingData_PropertyChanged;
			UpdateAccordingToEnabled();
		}

        /// <summary>
        /// Event handler for the graphing data's PropertyChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void GraphingData_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Only CurrentSide is handled. Other property names are ignored.
			switch( e.PropertyName )
			{
				case "CurrentSide":
					OnSideChanged( sender, EventArgs.Empty );
					break;
			}
		}

        /// <summary>
        /// Causes this instance and all child decorators to undecorate the
        /// armed GraphControl.
        /// </summary>
        /// <param name="recurse"></param>
        public virtual void UnDecorate( bool recurse )
		{
			// With recurse false, nothing happens. Each UnDecorate is a no-op when not decorated.
			if( recurse )
			{
				UnDecorate();
	
				foreach( GraphDecoratorBase graphDecoratorBase in _GraphDecorators )
				{
					graphDecoratorBase.UnDecorate( recurse );	
				}
			}
		}

        /// <summary>
        /// Causes this instance not to decorate the armed GraphControl.
        /// Subclasses should override this to do destructive work such
        /// as removing curves from the graph control, and then call the
        /// base implementation last.
        /// </summary>
        protected virtual void UnDecorate()
		{
			if( !_Decorated )
			{
				return;
			}

			_Decorated = false;

			// After this, side changes no longer reach this instance, although Enable still
			// recolours registered objects.
			_GraphControl.KeyDown -= GraphControl_KeyDown;
			GraphingData.PropertyChanged -= GraphingData_PropertyChanged;
		}
		#endregion

		/// <summary>
		/// Gets and sets the Decorator for the other side's GraphDecorator.
		/// </summary>
		public GraphDecoratorBase OtherSideDecorator
		{
			get
			{
				return _OtherSideDecorator;
			}
			set
			{
				_OtherSideDecorator = value;
			}
		}

		#region AddCurve/RegionMethods
        /// <summary>
        /// Adds a curve to the armed Graph Control.
        /// </summary>
        /// <param name="curve"></param>
        protected void AddCurveToGraphControl(Curve curve)
		{
			// The curve is not registered, so its colour is never greyed or restored.
			GraphControl.Curves.Add(curve);
		}

        /// <summary>
        /// Adds a curve to the armed Graph Control, with it possibly
        /// being registered to respond to AutoEnableDisable events.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="isAutoEnableDisable"></param>
        /// <param name="normalImage"></param>
        /// <param name="disabledImage"></param>
		[Obsolete]
		protected void AddCurveToGraphControl(Curve curve, bool isAutoEnableDisable, Image normalImage, Image disabledImage)
		{
			// The image arguments are ignored.
			GraphControl.Curves.Add(curve);

			if(isAutoEnableDisable)
			{
				RegisterCurveForAutoEnableDisable(curve);
			}
		}

        /// <summary>
        /// Adds a curve to the armed Graph Control, with it possibly
        /// being registered to respond to AutoEnableDisable events.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="isAutoEnableDisable"></param>
		protected void AddCurveToGraphControl(Curve curve, bool isAutoEnableDisable)
		{
			AddCurveToGraphControl(curve);

			if(isAutoEnableDisable)
			{
				RegisterCurveForAutoEnableDisable(curve);
			}
		}

        /// <summary>
        /// Removes a curve from the armed Graph Control, if it exists there.
        /// This will unregister the curve from responding to AutoEnableDisable events.
        /// </summary>
        /// <param name="curve"></param>
		protected void RemoveCurveFromGraphControl(Curve curve)
		{
			RemoveCurveFromGraphControl(curve, true);
		}

        /// <summary>
        /// Removes a curve from the armed Graph Control, if it exists there.
        /// Optionally, the curve can be unregistered from responding to 
        /// AutoEnableDisable events.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="unregisterFromAutoEnableDisable"></param>
        protected void RemoveCurveFromGraphControl(Curve curve, bool unregisterFromAutoEnableDisable)
		{
			if(curve == null)
			{
				return;
			}

			// Only the first curve that Equals the argument is removed. If none matches, the list
			// is unchanged.
			for (int i = 0; i < GraphControl.Curves.Count; i++)
			{
				if (curve.Equals(GraphControl.Curves[i]))
				{
					GraphControl.Curves.RemoveAt(i);
					break;
				}
			}

			// Unregistration happens even when the curve was not found on the control.
			if(unregisterFromAutoEnableDisable)
			{
				UnRegisterCurveFromAutoEnableDisable(curve);
			}
		}

        /// <summary>
        /// Adds a region to the armed Graph Control.
        /// </summary>
        /// <param name="region"></param>
        protected void AddRegionToGraphControl(Region region)
		{
			GraphControl.Regions.Add(region);
		}

        /// <summary>
        /// Adds a region to the armed Graph Control, possibly registering
        /// it to respond to AutoEnableDisable events.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="isAutoEnableDisable"></param>
		protected void AddRegionToGraphControl(Region region, bool isAutoEnableDisable)
		{
			AddRegionToGraphControl(region);

			if(isAutoEnableDisable)
			{
				RegisterRegionForAutoEnableDisable(region);
			}
		}

        /// <summary>
        /// Removes a armed region from the Graph Control, if it exists there.
        /// This will unregister the region from responding to AutoEnableDisable events.
        /// </summary>
        /// <param name="region"></param>
		protected void RemoveRegionFromGraphControl(Region region)
		{
			if(region == null)
			{
				return;
			}

			for (int i = 0; i < GraphControl.Regions.Count; i++)
			{
				if (region.Equals(GraphControl.Regions[i]))
				{
					GraphControl.Regions.RemoveAt(i);
					break;
				}
			}

			// The region is always unregistered, whether or not it was found.
			UnRegisterRegionFromAutoEnableDisable(region);
		}

		#endregion

        /// <summary>
        /// Gets this instance's enabled state.
        /// </summary>
        protected bool Enabled
		{
			get
			{
				// Both the manual switch and the side must allow it. For example, a right-side
				// decorator is disabled while the current side is Left.
				return _ManuallyEnabled && IsCurrentSide;
			}
		}

        /// <summary>
        /// Enables or disables this instance and all children.  Calling Enable
        /// can cause registered curves and regions to become colored
        /// as disabled, or restored to their enabled colors.
        /// </summary>
        /// <param name="enabled"></param>
        /// <param name="recurse"></param>
        public virtual void Enable(bool enabled, bool recurse)
		{
			// With recurse false, nothing happens, matching Decorate and UnDecorate.
			if( recurse )
			{
				Enable( enabled );
	
				foreach( GraphDecoratorBase graphDecoratorBase in _GraphDecorators )
				{
					graphDecoratorBase.Enable( enabled, recurse );
				}
			}
		}

        /// <summary>
	    /// Tell any registered AntiHighlighted Contexts to AntiHighlight or UnAntiHighlight
        /// based on the "antiHighlighted" parameter.
        /// </summary>
		protected void SetAntiHighlighted(Curve graphCurve, bool antiHighlighted)
		{
			// Matches by ==, and takes visible effect only for contexts created with
			// anti-highlighting allowed.
			foreach(CurveStyleContext curveStyleContext in _CurveStyleContexts.Values)
			{
				if(curveStyleContext.AreGraphCurvesEqual(graphCurve))
				{
					curveStyleContext.AntiHighlighted = antiHighlighted;
				}
			}
		}

        /// <summary>
        /// Tell any registered AntiHighlighted Contexts to AntiHighlight or UnAntiHighlight
        /// based on the "antiHighlighted" parameter.
        /// </summary>
        /// <param name="antiHighlighted"></param>
        protected void SetAntiHighlighted( bool antiHighlighted )
		{
			foreach( CurveStyleContext curveStyleContext in _CurveStyleContexts.Values )
			{
				curveStyleContext.AntiHighlighted = antiHighlighted;
			}
		}

        /// <summary>
        /// Enables/Disables this instance.  Registered curves and regions
        /// will become gray when disabled.
        /// </summary>
        /// <param name="enabled"></param>
        protected virtual void Enable( bool enabled )
		{
			// Returns early when the manual state is unchanged. Side changes bypass this through
			// OnSideChanged.
			if( _ManuallyEnabled == enabled )
			{
				return;
			}

			_ManuallyEnabled = enabled;
			UpdateAccordingToEnabled();
		}

        /// <summary>
        /// Virtual for autocentering graphs
        /// </summary>
        public virtual void AutoCenterGraph() { }

        /// <summary>
        /// Registers a curve for automatic graph control aspects that need to
        /// be done when enabling/disabling this instance.
        /// </summary>
        /// <param name="curve"></param>
        protected void RegisterCurveForAutoEnableDisable(Curve curve)
		{
			RegisterCurveForAutoEnableDisable(curve, false);
		}

        /// <summary>
        /// Registers a curve for automatic graph control aspects that need to
        /// be done when enabling/disabling this instance.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="allowAntiHighlighting"></param>
        protected void RegisterCurveForAutoEnableDisable(Curve curve, bool allowAntiHighlighting)
		{
			CurveStyleContext curveStyleContext	= new CurveStyleContext(curve, allowAntiHighlighting);
			// The new context adopts the current state at once, so a curve registered while
			// disabled is greyed immediately.
			curveStyleContext.Enabled			= Enabled;
			_CurveStyleContexts[curve]			= curveStyleContext;
		}

        /// <summary>
        /// Unregisters a curve so that it is no longer responds to automatic
        /// graph control aspects that need to be done when enabling/disabling
        /// this instance.
        /// </summary>
        /// <param name="curve"></param>
        protected void UnRegisterCurveFromAutoEnableDisable(Curve curve)
		{
			_CurveStyleContexts.Remove(curve);
		}

        /// <summary>
        /// Registers a region for automatic graph control aspects that need to
        /// be done when enabling/disabling this instance.
        /// </summary>
        /// <param name="region"></param>
        protected void RegisterRegionForAutoEnableDisable(Region region)
		{
			if( !_EnableRegions.ContainsKey( region ) )
			{
				// The colour is captured only once, so calling this while the region is greyed
				// would keep grey as its colour.
				_EnableRegions.Add( region, region.RegionStyle.Color );
			}
		}

        /// <summary>
        /// Unregisters a region from responding to automatic graph control
        /// aspects that need to be done when enabling/disabling this instance.
        /// </summary>
        /// <param name="region"></param>
        protected void UnRegisterRegionFromAutoEnableDisable(Region region)
		{
			_EnableRegions.Remove(region);
		}

        /// <summary>
        /// Enable any registered graph objects.  This doesn't effect the
        /// state of this instance itself.
        /// </summary>
        private void EnableRegisteredGraphObjects()
		{
			foreach(var curveStylePair in _CurveStyleContexts)
			{
				curveStylePair.Value.Enabled = true;
			}

			foreach(var regionPair in _EnableRegions)
			{
				regionPair.Key.RegionStyle.Color = regionPair.Value;
			}
		}

        /// <summary>
        /// Disable any registered graph objects.  This doesn't effect the
        /// state of this instance itself.
        /// </summary>
        private void DisableRegisteredGraphObjects()
		{
			foreach(var curveStylePair in _CurveStyleContexts)
			{
				curveStylePair.Value.Enabled = false;
			}

			foreach(var regionPair in _EnableRegions)
			{
			    // Keeps the region's alpha and replaces only the RGB with gray. For example,
			    // ARGB(100,255,0,0) becomes ARGB(100,128,128,128).
			    regionPair.Key.RegionStyle.Color = Color.FromArgb( regionPair.Value.A, Color.Gray );
			}
		}

		/// <summary>
		/// Checks to see if we are the side set in the
		/// <see cref="GraphingData.CurrentSide"/>, or if the current
		/// side is <see cref="FittingSide.Binaural"/>.
		/// </summary>
		protected bool IsCurrentSide
		{
			get
			{
				// BothSides makes every decorator current.
				return GraphingData.CurrentSide == FittingSide.Binaural || GraphingData.CurrentSide == Side;
			}
		}

        /// <summary>
        /// Performs the automatic graph control stuff based on enabling/disabling
        /// this instance.  This mostly affects registered curves and regions.
        /// </summary>
        private void UpdateAccordingToEnabled()
		{
			// The effective state is re-evaluated on every call. The activation hooks run even if
			// the state did not change, and OnEnabledChanged always runs last.
			if( Enabled )
			{
				EnableRegisteredGraphObjects();
				GraphActivated();
			}
			else
			{
				DisableRegisteredGraphObjects();
				GraphDeactivated();				
			}
	
			OnEnabledChanged();
		}

        /// <summary>
        /// Handles a change of the current side.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSideChanged( object sender, EventArgs e )
		{
			// Side changes are ignored while undecorated.
			if( _Decorated )
			{
				UpdateAccordingToEnabled();	
			}
		}

		#region Overrideable workhorse methods


        /// <summary>
        /// On enabled changed event handler.  Subclasses override this
        /// to perfrom custom enabled state-specific updates.
        /// </summary>
        protected virtual void OnEnabledChanged()
		{
		}

        /// <summary>
        /// Called when a subclass graph is disabled.  Overriden by
        /// subclasses to optionally perform any necessary work.
        /// </summary>
        protected virtual void GraphDeactivated()
		{
		}

        /// <summary>
        /// Called when a subclass graph is enabled.  Overriden by
        /// subclasses to optionally perform any necessary work.
        /// </summary>
        protected virtual void GraphActivated()
		{
		}
		#endregion

		#region CurveStyleContext Class

		/// <summary>
		/// Remembers a curve's original colour and rebuilds its style from the enabled and
		/// anti-highlight flags.
		/// </summary>
		private class CurveStyleContext
		{
			private readonly Curve _Curve;
			private readonly bool  _AllowsAntiHighlight;
			private readonly Color _OriginalCurveColor;

			private bool _AntiHighlighted;
			private bool _Enabled = true;

			public CurveStyleContext(Curve curve, bool allowsAntiHighlight)
			{
				_Curve = curve;
				_AllowsAntiHighlight = allowsAntiHighlight;
				// The colour at registration becomes the one that is restored on enable.
				_OriginalCurveColor = curve.CurveStyle.Color;
			}

			public bool AreGraphCurvesEqual(Curve curve)
			{
				return ( curve == _Curve);
			}

			public bool Enabled
			{
				get
				{
					return _Enabled;
				}
				set
				{
					_Enabled = value;
					RefreshCurveStyle();
				}
			}

			public bool AntiHighlighted
			{
				get
				{
					// The requested flag counts only when the curve allows anti-highlighting.
					return _AntiHighlighted && _AllowsAntiHighlight;
				}
				set
				{
					_AntiHighlighted = value;
					RefreshCurveStyle();
				}
			}

			private void RefreshCurveStyle()
			{
			    // The alpha is always rewritten, so any alpha in the original colour is lost. For
			    // example, a disabled, anti-highlighted curve becomes ARGB(64,128,128,128).
			    int commonTransparency = ( AntiHighlighted ) ? ( 64 ) : ( 255 ) ;
                Color commonColor      = ( Enabled )         ? ( _OriginalCurveColor ) : ( Color.Gray );

				_Curve.CurveStyle.Color = Color.FromArgb( commonTransparency, commonColor );
			}
		}

		#endregion
	}
}
