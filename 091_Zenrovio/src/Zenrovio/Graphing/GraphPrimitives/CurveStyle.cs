using System.Drawing;


namespace Zenrovio.Graphing.GraphPrimitives
{
    /// <summary>
    /// Line style (width and color) used to draw a curve.
    /// </summary>
    public class CurveStyle
    {

        /// <summary>
        /// backing variable
        /// </summary>
        float _width;
        /// <summary>
        /// Gets or sets the width of the curve
        /// </summary>
        /// <value>width</value>
        public float Width
        {
            get { return _width; }
            set
            {
                // Exact float comparison: any different value, however small the difference,
                // raises Changed.
                if (_width != value)
                {
                    _width = value;
                    Changed?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Color of the plot
        /// </summary>
        private Color _color;
        /// <summary>
        /// Gets or sets the color of the curve
        /// </summary>
        /// <value>Color.</value>
        public Color Color
        {
            get { return _color; }
            set
            {
                // Color equality compares the colour value and its name, so a named colour and an
                // equal ARGB colour count as different and raise Changed.
                if (_color != value)
                {
                    _color = value;
                    Changed?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }



        /// <summary>
        /// Occurs when the width or color changes.
        /// </summary>
        public event System.EventHandler Changed;


    }
}
