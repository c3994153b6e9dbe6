using ProFit.OfficeSystem.PatientBase.Common;
using System;
using System.Collections.Generic;

namespace ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser
{
    /// <summary>
    /// Lightweight patient used just for the link preview tree. Only names, birth date, children
    /// and the flags are ever set here; the other members stay at their defaults.
    /// </summary>
    public class PreviewLinkPatient : IPatientBasePatient
    {
        #region Properties
        /// <summary>
        /// Gets the last name.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets the birth date.
        /// </summary>
        public DateTime BirthDate { get; set; }

        /// <summary>
        /// Gets the first name.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets the gender.
        /// </summary>
        public short Gender { get; private set; }

        /// <summary>
        /// Gets the create date.
        /// </summary>
        public DateTime CreateDate { get; private set; }

        /// <summary>
        /// Gets the sessions.
        /// </summary>
        public IList<IPatientBaseSession> Sessions { get; private set; }

        /// <summary>
        /// Gets the session count.
        /// </summary>
        public int SessionCount { get; private set; }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// Gets the parent ID.
        /// </summary>
        public Guid ParentId { get; private set; }

        /// <summary>
        /// Returns true if this client has children
        /// </summary>
        public bool HasChildren
        {
            // A pending PreviewLinkChild counts as a child, so the preview parent reads as having
            // children before the link exists.
            get { return PreviewLinkChild != null || (Children != null && Children.Count > 0); }
        }

        /// <summary>
        /// Returns true if this client has a parent
        /// </summary>
        public bool HasParent { get; set; }

        /// <summary>
        /// Returns true if this client is selected
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets a list of the children.
        /// </summary>
        /// <value>
        /// The list of the children.
        /// </value>
        public IReadOnlyList<IPatientBasePatient> Children { get; set; }

        /// <summary>
        /// Gets a value indicating if the client info is local or not.
        /// </summary>
        public bool IsLocal { get; private set; }

        /// <summary>
        /// Gets a value indicating if the client info is from PH or not.
        /// </summary>
        public bool ImportedFromPh { get; private set; }

        /// <summary>
        /// A child patients to display in a two level preview hierarchy
        /// </summary>
        public IList<PreviewLinkPatient> PreviewChildren
        {
            // The preview child comes first, followed by the existing children. For example, a
            // pending child plus 2 existing ones gives 3 entries.
            get
            {
                var children = new List<PreviewLinkPatient>();
                if (PreviewLinkChild != null)
                    children.Add(PreviewLinkChild);
                if (Children != null && Children.Count > 0)
                {
                    foreach (var child in Children)
                    {
                        // Existing children are wrapped afresh on each get so they display the
                        // same way as the preview child.
                        var previewChild = new PreviewLinkPatient
                        {
                            FirstName = child.FirstName,
                            LastName = child.LastName,
                            BirthDate = child.BirthDate,
                            Children = child.Children,
                            HasParent = true
                        };
                        children.Add(previewChild);
                    }
                }
                return children;
            }
        }

        /// <summary>
        /// A child patients to display in a single level preview hierarchy
        /// </summary>
        public PreviewLinkPatient PreviewLinkChild { get; set; }
        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// Gets the patient details.
        /// </summary>
        public IPatientBasePatientDataContainer GetPatientDetails()
        {
            // No details exist for a preview entry; callers always get null.
            return null;
        }
        #endregion // Public methods
    }
}
