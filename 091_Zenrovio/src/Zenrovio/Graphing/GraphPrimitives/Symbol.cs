using System;
using System.ComponentModel;

using System.Globalization;

namespace Zenrovio.Graphing.GraphPrimitives
{
    /// <summary>
    /// Represents a single entry in the <see cref="Symbols" />
    /// collection class.
    /// </summary> 
    public class Symbol : PointF
	{

        /// <summary>
        /// Gets or sets the curve break.
        /// </summary>
        /// <value><c>true</c> if [curve break]; otherwise, <c>false</c>.</value>
        public bool CurveBreak
        {
            // A flag on this point alone; the collection and drawing code decide how a break is
            // rendered.
            get { return m_curveBreak; }
            set
            {
                if (m_curveBreak != value)
                {
                    m_curveBreak = value;
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Symbol"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get { return m_visible; }
            set
            {
                // The backing field defaults to true, so a newly constructed symbol reports
                // Visible as true until it is set.
                if (m_visible != value)
                {
                    m_visible = value;
                    OnVisibleChanged(System.EventArgs.Empty);
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the visibility of this symbol changes.
        /// </summary>
        public event System.EventHandler VisibleChanged;

        /// <summary>
        /// Raises the <see cref="Symbol.VisibleChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnVisibleChanged(System.EventArgs e)
        {
            VisibleChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Gets or sets the legend text.
        /// </summary>
        /// <value>The legend text.</value>
        public string LegendText
        {
            get { return m_legendText; }
            set
            {
                // The specific event fires before the general Changed, matching the order used by
                // Curve.
                if (m_legendText != value)
                {
                    m_legendText = value;
                    OnLegendTextChanged(System.EventArgs.Empty);
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the legend text of this symbol changes.
        /// </summary>
        public event System.EventHandler LegendTextChanged;

        /// <summary>
        /// Raises the <see cref="Symbol.LegendTextChanged" /> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnLegendTextChanged(System.EventArgs e)
        {
            LegendTextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A custom tag object to associate with the symbol object.
        /// </summary>
        /// <value>The tag.</value>
        object m_tag = null;
        /// <summary>
        /// Gets or sets the tag.
        /// </summary>
        /// <value>The tag.</value>
        [System.ComponentModel.Browsable(false)]
        public object Tag
        {
            // Never raises Changed and is hidden from the property browser.
            get { return m_tag; }
            set { m_tag = value; }
        }

        /// <summary>
        /// Specifies whether the "Changed" event
        /// should be fired when a property of this <see cref="Symbol" />
        /// object is modified.
        /// </summary>
        public override bool ChangedSuspended
        {
            get => base.ChangedSuspended;
            set
            {
                // Only passes the value through to PointF; a symbol has nothing of its own to
                // propagate.
                if (base.ChangedSuspended != value)
                {
                    base.ChangedSuspended = value;
                }
            }
        }


        /// <summary>
        /// Use this curve for drawing curveBreaks for dashes, etc.
        /// </summary>
        /// <value><c>true</c> if [curve break]; otherwise, <c>false</c>.</value>
        private bool m_curveBreak = false;



        /// <summary>
        /// Text shown for this symbol in the legend.
        /// </summary>
        private string m_legendText = "";

        /// <summary>
        /// Whether or not this symbol is visible in the graph.  Useful for toggling whether or not a certain symbol is visible.
        /// </summary>
        private bool m_visible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="Symbol"/> class.
        /// </summary>
        public Symbol() : base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Symbol"/> class.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public Symbol(float x, float y) : base(x, y)
        { }

        /// <summary>
        /// Returns a <see cref="System.String" /> value, in the form of "X, Y", representing the xy
        /// coordinates of this Symbol object.
        /// </summary>
        /// <returns>A Formatted string with both X and Y</returns>
        public override string ToString()
        {
            // Same invariant-culture "X, Y" form as PointF; the curve break, visibility and legend
            // text are not included.
            return this.X.ToString(CultureInfo.InvariantCulture) + ", " + this.Y.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Handle the <see cref="P:PointChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event. </param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected void OnPropertyChanged(object sender, System.EventArgs e)
        {
            // Forwards with the original event args, so suspension still applies through
            // OnChanged.
            OnChanged(e);
        }
	}
}
