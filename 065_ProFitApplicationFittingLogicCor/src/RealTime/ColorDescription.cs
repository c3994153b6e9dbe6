using System;
using System.Drawing;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    /// <summary>
    /// Description of an Color which includes it's name
    /// </summary>
    public class ColorDescription
    {
        /// <summary>
        /// Leaves the default Color and a null name. Public callers must use the other constructor.
        /// </summary>
        private ColorDescription()
        {

        }

        /// <summary>
        /// Constructor to assign color and color string
        /// </summary>
        /// <param name="color">Color</param>
        /// <param name="colorName">Color's name</param>
        public ColorDescription(Color color, string colorName)
        {
            // Both values are fixed here. There are no setters, so an instance never changes after
            // construction.
            m_color = color;
            m_colorName = colorName;
        }

        /// <summary>
        /// The specified color
        /// </summary>
        public Color Color {
            get { return m_color; }
        }

        /// <summary>
        /// The color's name
        /// </summary>
        public String ColorName {
            get { return m_colorName; }
        }

        #region Private Member Variables

        /// <summary>
        /// The color
        /// </summary>
        private Color m_color;

        /// <summary>
        /// The color's name
        /// </summary>
        private String m_colorName;

        #endregion
    }
}
