/*
 * Abstract selection tied to a side, with an optional sibling selection for the opposite side. The
 * Sibling setter checks that a non-null sibling has the same SpecificType and a different Side. It
 * then leaves the actual linking to the derived SetSibling. Description appends a side description
 * to the product name. PreSave points the sibling back at this item before the base preparation
 * runs.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace ProFit.OfficeSystem
{
    public abstract class OfficeSystemSidedSelection : OfficeSystemSelection, IOfficeSystemSidedSelection
    {
        #region Private Static Constants
        private const string VALUE = "Value";
        private const string SAME_SIDE_ERROR = "The sibling specified cannot have the same side defined as this sided selection.";
        private const string SIBLING_WRONG_TYPE = "The sibling specified must be of the same type as this sided selection.";
        #endregion

        #region Public Properties
        [ReadOnly(true)]
        [Category("Data")]
        [Description("The side that this selection is for.")]
        public virtual OfficeSystemSide Side
        {
            get
            {
                return Info.Side;
            }

            set
            {
                // Assigning the same side again returns early, so the item is not marked dirty.
                if (!OfficeSystemItem.DirtyCheck(Info.Side, value))
                {
                    return;
                }

                Info.Side = value;
                SetDirty(true);
            }
        }

        [ReadOnly(true)]
        [Category("Relationships")]
        [Description("The selection representing the opposite side of this one in a binaural product selection.")]
        public IOfficeSystemSidedSelection Sibling
        {
            get
            {
                // The cast throws if Info holds a sibling that is not an
                // OfficeSystemSidedSelection.
                return (OfficeSystemSidedSelection)Info.Sibling;
            }

            set
            {
                // Null skips validation so a link can always be cleared. For example, a Left
                // selection accepts a Right sibling of the same SpecificType but throws for
                // another Left one.
                if (value != null)
                {
                    if (SpecificType != value.SpecificType)
                    {
                        throw new ArgumentException(SIBLING_WRONG_TYPE, VALUE);
                    }

                    if (Side == value.Side )
                    {
                        throw new ArgumentException(SAME_SIDE_ERROR, VALUE);
                    }
                }
                SetSibling(value);
            }
        }

        /// <summary>
        /// Hidden from the property grid; gives internal code the concrete type without going
        /// through the interface.
        /// </summary>
        [Browsable(false)]
        internal OfficeSystemSidedSelection InnerSibling
        {
            get
            {
                return (OfficeSystemSidedSelection)Info.Sibling;
            }
        }
        #endregion

        #region Override Methods

        public override string Description
        {
            get 
            {
                StringBuilder desc = new StringBuilder(base.Description);
                desc.Append(" ");
                desc.Append(OfficeSystemSideDescription.GetSelectionSideDescription(this));
                return desc.ToString();
            }
        }
        #endregion

        #region Constructors
        public OfficeSystemSidedSelection(OfficeSystemInfo info)
            : base(info)
        {
        }

        /// <summary>
        /// Performs the Save operation just prior to the Office System saving all
        /// data in the current 'dirty' properties for this object and all contained
        /// within it.
        /// </summary>
        public override void PreSave()
        {
            // Makes the link two-way before saving, so the sibling references this item even if
            // only this side was set.
            if (Sibling != null)
            {
                Sibling.Sibling = this;
            }
            base.PreSave();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Derived classes store the sibling and keep reverse links consistent. The Sibling setter
        /// calls this only after its checks pass.
        /// </summary>
        protected abstract void SetSibling(IOfficeSystemSidedSelection value);
        #endregion
   }
}
