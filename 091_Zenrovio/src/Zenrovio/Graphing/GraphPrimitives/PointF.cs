using System;
using System.Drawing;
using System.ComponentModel;


using System.Globalization;
using System.Security.Permissions;

namespace Zenrovio.Graphing.GraphPrimitives
{
	/// <summary>
	/// PointF is used to hold an ordered pair of float-precision numbers
	/// that represent floating-precision coordinates of a two-dimensional point.
	/// </summary>
	public class PointF : IComparable
	{

		/// <summary>
		/// Specifies whether the "Changed" event _(and by extension the <see cref="Curve.Changed">Curve.Changed</see> event)
		/// should be fired when a property of this <see cref="PointF" />
		/// object is modified.
		/// </summary>
		bool changedSuspended = false;

        /// <summary>
        /// Creates an instance of the <see cref="PointF" /> class.
        /// </summary>
        public PointF()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="PointF" /> class with the specified
        /// x and y coordinates.
        /// </summary>
        /// <param name="x">The x coordinate of the point.</param>
        /// <param name="y">The y coordinate of the point.</param>
        public PointF(float x, float y)
        {
            // Fields are set directly, so constructing a point never raises Changed.
            m_x = x;
            m_y = y;
        }

        /// <summary>
        /// Ordering compares X only; points with equal X compare as equal whatever their Y, so
        /// sorting does not keep any particular order between them.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is PointF)
            {
                
                PointF other = (PointF)obj;

                // A null argument fails the type test and throws ArgumentException rather than
                // returning a value.
                return this.X.CompareTo(other.X);
            }
            else
                throw new ArgumentException("Object is not a PointF!");
        }

        /// <summary>
        /// The X property specifies the x coordinate of this point object.
        /// When this property is changed, observers are notified through the "Changed" event.
        /// A <see cref="Curve.Changed">Curve.Changed</see> event is fired if this object has curve parent
        /// </summary>
        float m_x = 1;
        /// <summary>
        /// Defaults to 1 when created with the parameterless constructor, as does Y.
        /// </summary>
        public float X
        {
            get { return m_x; }
            set
            {
                if (m_x != value)
                {
                    m_x = value;
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// The Y property specifies the y coordinate of this point object.
        /// When this property is changed, observers are notified through the "Changed" event.
        /// A <see cref="Curve.Changed">Curve.Changed</see> event is fired if this object has curve parent
        /// </summary>
        float m_y = 1;
        public float Y
        {
            get { return m_y; }
            set
            {
                if (m_y != value)
                {
                    m_y = value;
                    OnChanged(System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> value, in the form of "X, Y", representing the xy
        /// coordinates of this point object.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> object containing the string representation of the X and
        /// Y coordinates of this point object.
        /// </returns>
        public override string ToString()
        {
            // Uses the invariant culture so the text is always "X, Y" with a dot decimal, e.g.
            // "1.5, 2", regardless of the current locale.
            return this.X.ToString(CultureInfo.InvariantCulture) + ", " + this.Y.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Raised whenever a change is made to a property of this object.
        /// </summary>
        public event System.EventHandler Changed;

        /// <summary>
        /// Raises the <see cref="Changed">Changed</see> event.
        /// </summary>
        /// <param name="e">A <see cref="System.EventArgs">EventArgs</see>
        /// that contains the event data.</param>
        protected virtual void OnChanged(System.EventArgs e)
        {
            // While suspended, changes are discarded, not deferred.
            if (ChangedSuspended)
                return;
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        [System.ComponentModel.Browsable(false)]

        /// <summary>
        /// Gets or sets the changed suspended.
        /// </summary>
        /// <value>The changed suspended.</value>
        public virtual bool ChangedSuspended
		{
			get { return this.changedSuspended; }
			set
			{
				// Only stores the flag; a point has no children to propagate suspension to.
				if (this.changedSuspended != value)
					this.changedSuspended = value;
			}
		}

	}
}
