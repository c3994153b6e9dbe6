namespace ProFit.Framework.Communications
{
    using ProFit.Framework.Components;

    using System;

    /// <summary>
    /// Contains information pertinent to a specific action
    /// </summary>
    public interface IActionViewModel
    {
        /// <summary>
        /// Gets or sets the OfficeSystemObject of the ActionViewModel
        /// </summary>
        object OfficeSystemObject { get; set; }

        /// <summary>
        /// Gets or sets the CreateDate of the ActionViewModel
        /// </summary>
        DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets or sets the CreateTime of the ActionViewModel
        /// </summary>
        string CreateTime { get; set; }

        /// <summary>
        /// Gets or sets the Description of the ActionViewModel
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the Hearing Aids Side, left, or right, of the ActionViewModel
        /// </summary>
        FittingSide Side { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Action is selected for communication with the Hearing Aid
        /// </summary>
        bool IsSelected { get; set; }
    }
}
