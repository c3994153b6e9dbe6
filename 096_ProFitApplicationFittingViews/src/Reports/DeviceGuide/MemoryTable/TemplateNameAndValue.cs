using System;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable
{
    /// <summary>
    /// Value equality over value, template override and row index, so the same text in different
    /// rows stays distinct.
    /// </summary>
    public class TemplateNameAndValue : IEquatable<TemplateNameAndValue>
    {
        #region Properties
        /// <summary>
        /// Gets or sets a template value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a name of the template.
        /// </summary>
        public string TemplateNameOverride { get; set; }

        /// <summary>
        /// Gets or sets an index of a row.
        /// </summary>
        public int RowIndex { get; set; }
        #endregion

        #region Overridden Object Methods
        /// <summary>
        /// Checker for equals.
        /// </summary>
        /// <param name="other">A template name and value object.</param>
        /// <returns>Returns true or false.</returns>
        public bool Equals(TemplateNameAndValue other)
        {
            // Strings are compared ordinally, and two nulls count as equal.
            return other != null
                && string.Equals(this.Value, other.Value)
                && string.Equals(this.TemplateNameOverride, other.TemplateNameOverride)
                && this.RowIndex == other.RowIndex;
        }

        /// <summary>
        /// Checker for equals.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>Returns true or false.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as TemplateNameAndValue);
        }

        /// <summary>
        /// Retrieves a hash code.
        /// </summary>
        /// <returns>Returns a hash code.</returns>
        public override int GetHashCode()
        {
            // Each field is mapped into a factor and the factors are multiplied; null strings
            // count as 1, so a null and a field whose hash is 1 give the same factor.
            return (17 * (23 + (this.Value == null ? 1 : this.Value.GetHashCode()))) * (23 + (this.TemplateNameOverride == null ? 1 : this.TemplateNameOverride.GetHashCode())) * (23 + this.RowIndex.GetHashCode());
        }
        #endregion
    }
}
