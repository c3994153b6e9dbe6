using System.ComponentModel;
using System.Drawing;

namespace Zenrovio.Graphing.GraphPrimitives
{
    /// <summary>
    /// A curve on a graph, made up of a collection of symbols and drawn with a curve style.
    /// Changes to the curve, its symbols or its style are reported through the Changed event.
    /// </summary>
    public class Curve
    {

        /// <summary>
        /// The backing symbols object
        /// </summary>
        Symbols m_symbols;


        /// <summary>
        /// Gets the symbols.
        /// </summary>
        /// <value>The symbols.</value>
        public virtual Symbols Symbols
        {
            // Created on first read so that subclasses overriding ConstructSymbols supply the
            // collection; the Changed subscription is made once, at the moment of creation, so
            // every later symbol change reaches this curve's Changed event.
            get
            {
                if (m_symbols == null)
                {
                    m_symbols = ConstructSymbols();
                    m_symbols.Changed += new System.EventHandler(OnPropertyChanged);
                }
                return m_symbols;
            }
        }

        /// <summary>
        /// Constructs the symbols for this curve.
        /// </summary>
        /// <remarks>
        /// Overriden by inheriting classes so that subclasses of Symbols or Curve can be used.
        /// </remarks>
        /// <returns>A new Symbols object.</returns>
        protected virtual Symbols ConstructSymbols()
        {
            return new Symbols();
        }

        /// <summary>
        /// Determines whether should serialize [symbols].
        /// </summary>
        /// <returns><c>true</c> if should serialize [symbols]; otherwise, <c>false</c>.</returns>
        public virtual bool ShouldSerializeSymbols()
        {
            // Serialized only when it differs from the reset state of ResetSymbols: an empty list
            // that is visible. Reading Symbols here forces the lazy creation.
            return this.Symbols.Count != 0 || !this.Symbols.Visible;
        }

        /// <summary>
        /// Resets the symbols.
        /// </summary>
        public virtual void ResetSymbols()
        {
            // Clear raises one Changed through the symbols collection, and the Visible assignment
            // raises another only if it was false.
            this.Symbols.Clear();
            this.Symbols.Visible = true;
        }

        /// <summary>
        /// Backing field for the legend text.
        /// </summary>
        private string m_legendText = "";
        /// <summary>
        /// Gets or sets the legend text.
        /// </summary>
        /// <value>The legend text.</value>
        public string LegendText
        {
            get { return m_legendText; }
            set
            {
                // Assigning an equal string raises nothing; both the specific and the general
                // event fire only on a real change, specific first.
                if (m_legendText != value)
                {
                    m_legendText = value;
                    OnLegendTextChanged(System.EventArgs.Empty);
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the legend text changes.
        /// </summary>
        public event System.EventHandler LegendTextChanged;

        /// <summary>
        /// Raise the <see cref="LegendTextChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnLegendTextChanged(System.EventArgs e)
        {
            LegendTextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Gets or sets a value indicating whether visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        private bool m_visible = true;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Curve"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get { return m_visible; }
            set
            {
                // Setting the same value is a no-op, so redundant assignments do not trigger
                // redraws.
                if (m_visible != value)
                {
                    m_visible = value;
                    OnVisibleChanged(System.EventArgs.Empty);
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the visibility changes.
        /// </summary>
        public event System.EventHandler VisibleChanged;

        /// <summary>
        /// Raise the <see cref="VisibleChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnVisibleChanged(System.EventArgs e)
        {
            VisibleChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Backing style object for the curve.
        /// </summary>
        private CurveStyle _curveStyle = null;
        /// <summary>
        /// Gets or sets the curve style.
        /// </summary>
        /// <value>The curve style.</value>
        public CurveStyle CurveStyle
        {
            get
            {
                return this._curveStyle;
            }

            set
            {
                // The old style is unsubscribed before the swap so that it no longer forwards its
                // changes to this curve. A null value is not guarded here: the subscription on the
                // new style dereferences it.
                if (this._curveStyle != value)
                {
                    this._curveStyle.Changed -= new System.EventHandler(this.OnPropertyChanged);
                    this._curveStyle = value;
                    this._curveStyle.Changed += new System.EventHandler(this.OnPropertyChanged);
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A custom tag object to associate with the Curve instance object.
        /// </summary>
        /// <value>The tag.</value>
        object m_tag = null;
        /// <summary>
        /// Gets or sets the tag object.
        /// </summary>
        /// <value>The tag.</value>
        [System.ComponentModel.Browsable(false)]
        public object Tag
        {
            // Tag is excluded from serialization and never raises Changed.
            get { return m_tag; }
            set { m_tag = value; }
        }
        /// <summary>
        /// Determines whether [should serialize tag].
        /// </summary>
        /// <returns><c>true</c> if [should serialize tag]; otherwise, <c>false</c>.</returns>
        protected bool ShouldSerializeTag()
        {
            return false;
        }

        /// <summary>
        /// Occurs when [changed].
        /// </summary>
        public event System.EventHandler Changed;

        /// <summary>
        /// Called when [changed].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnChanged(System.EventArgs e)
        {
            // While suspended, changes are dropped rather than queued; clearing the flag does not
            // replay them.
            if (ChangedSuspended)
            {
                return;
            }

            Changed?.Invoke(this, e);
        }

        /// <summary>
        /// backing variable for the changed suspended property    
        /// </summary>
        bool changedSuspended = false;
        /// <summary>
        /// Gets or sets a value indicating whether [changed suspended].
        /// </summary>
        /// <value><c>true</c> if [changed suspended]; otherwise, <c>false</c>.</value>
        [System.ComponentModel.Browsable(false)]
        public virtual bool ChangedSuspended
        {
            get { return changedSuspended; }
            set
            {
                // Suspension is pushed down to the symbols collection, which in turn pushes it to
                // each symbol it holds at that moment. Symbols added later keep their own flag.
                if (changedSuspended != value)
                {
                    changedSuspended = value;
                    // Reading Symbols here creates the collection if it does not exist yet.
                    Symbols.ChangedSuspended = changedSuspended;
                }
            }
        }

        /// <summary>
        /// Determines whether should serialize symbols.changed suspend.
        /// </summary>
        /// <returns><c>true</c> if should serialize symbols.changed suspend; otherwise, <c>false</c>.</returns>
        protected bool ShouldSerializeChangedSuspended()
        {
            return false;
        }

        /// <summary>
        /// Handle the <see cref="P:Changed" /> event.
        /// </summary>
        /// <param name="sender">The source of the event. </param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected void OnPropertyChanged(object sender, System.EventArgs e)
        {
            // Shared handler for the symbols collection and the curve style, so all their changes
            // surface as this curve's Changed with the original event args.
            OnChanged(e);
        }

        public Curve()
        {
            // The field is assigned directly because the CurveStyle setter unsubscribes from the
            // current style, which is still null at this point.
            _curveStyle = new CurveStyle();
            // Colour and width are set before subscribing, so construction raises no Changed
            // event.
            this.CurveStyle.Color = Color.Black;
            this.CurveStyle.Width = 1f;
            CurveStyle.Changed += new System.EventHandler(OnPropertyChanged);
        }
    }
}
