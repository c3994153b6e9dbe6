using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Globalization;
using System.Text;

namespace ProFit.Framework.Components
{
    /// <summary>
    ///     Represents the upper and lower curves in a fitting range.
    /// </summary>
    public class FittingRange
    {
        #region Public Constructors

        /// <summary>Initializes a new instance of the <see cref="FittingRange" /> class.</summary>
        /// <param name="upperCurve">The upper curve.</param>
        /// <param name="lowerCurve">The lower curve.</param>
        public FittingRange(Spectrum upperCurve, Spectrum lowerCurve)
        {
            // Both curves are required because ToString and callers enumerate them without null
            // checks.
            if (upperCurve == null || lowerCurve == null)
            {
                throw new Exception("Both Upper and Lower Curves can't be null");
            }

            this.UpperCurve = upperCurve;
            this.LowerCurve = lowerCurve;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets the Fitting Range lower curve.</summary>
        /// <value>The lower curve.</value>
        public Spectrum LowerCurve { get; }

        /// <summary>Gets the Fitting Range upper curve.</summary>
        /// <value>The upper curve.</value>
        public Spectrum UpperCurve { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>Returns a <see cref="System.String" /> that represents this instance.</summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Each entry ends in a bare \n rather than Environment.NewLine, so the output layout
            // is the same on every platform.
            sb.AppendFormat(CultureInfo.CurrentCulture, "Upper Curve \n");
            foreach (var kv in this.UpperCurve)
            {
                // The current culture formats keys and values, so decimal separators in the text
                // depend on the user's locale.
                sb.AppendFormat(CultureInfo.CurrentCulture, "Key={0} Value={1} \n", kv.Key, kv.Value);
            }
            sb.AppendFormat(CultureInfo.CurrentCulture, "Lower Curve \n");
            foreach (var kv in this.LowerCurve)
            {
                sb.AppendFormat(CultureInfo.CurrentCulture, "Key={0} Value={1} \n", kv.Key, kv.Value);
            }

            return sb.ToString();
        }

        #endregion
    }
}
