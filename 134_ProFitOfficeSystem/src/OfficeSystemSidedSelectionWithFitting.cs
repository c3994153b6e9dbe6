/*
 * Adds an optional fitting and a serial number to a sided selection and keeps the fitting links in
 * step with the selection links. Setting a fitting points it back at this selection and gives it
 * this side when its own is Unknown. It also cross-links the fitting with the sibling's fitting,
 * and replacing a fitting unlinks the old one. SetSibling links two selections both ways, links
 * their fittings too and releases the previous sibling. IsNew, IsDirty, SetToNew, PreSave, Save,
 * CustomDescription and ActionGroup also reach the fitting, and the XML embeds the fitting's token
 * and the serial number.
 */
using System;
using System.Xml;
using System.ComponentModel;

using ProFit.OfficeSystem;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Xml;

namespace ProFit.OfficeSystem
{
    public abstract class OfficeSystemSidedSelectionWithFitting : OfficeSystemSidedSelection, IOfficeSystemSelectionWithFitting
    {
        #region Private Members
        private const string FITTING = "Fitting";
        private const string SERIAL_NUMBER = "SerialNumber";
        private const string VALUE = "Value";

        private IOfficeSystemFitting _fitting;
        private string _serialNumber;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether an item is new or not.  This should be true if an item
        /// is read from a database that doesn't have the information yet.
        /// </summary>
        public override bool IsNew
        {
            get
            {
                // The selection counts as new if it or its fitting is new; having no fitting does
                // not make it new.
                if (base.IsNew)
                {
                    return true;
                }

                return Fitting != null && Fitting.IsNew;
            }
        }

        /// <summary>
        /// Determines whether this or any child item is dirty.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                if (base.IsDirty)
                {
                    return true;
                }
                return Fitting != null && Fitting.IsDirty;
            }
        }

        [ReadOnly(true)]
        [Category("Relationships")]
        [Description("A Fitting object representing a fitting solution for this product.")]
        public IOfficeSystemFitting Fitting
        {
            get
            {
                return _fitting;
            }

            set
            {
                IOfficeSystemFitting oldFitting = _fitting;
                // The old fitting is captured first so it can be unlinked once the new one is in
                // place. Assigning the same fitting does nothing and leaves the dirty flag alone.
                if (!OfficeSystemItem.DirtyCheck(_fitting, value))
                {
                    return;
                }

                if (value == null)
                {
                    _fitting = null;
                }
                else
                {
                    _fitting = value;
                    _fitting.ReferencedSelection = this;

                    // A fitting that already has a side keeps it, even if it differs from this
                    // selection's side.
                    if (_fitting.Side == OfficeSystemSide.Unknown)
                    {
                        _fitting.Side = Side;
                    }

                    // The fittings are cross-linked only when the sibling already has one.
                    // Otherwise the link is made when the sibling's own Fitting setter runs, since
                    // it finds this selection's fitting.
                    OfficeSystemSidedSelectionWithFitting sibling = Sibling as OfficeSystemSidedSelectionWithFitting;
                    if (sibling != null && sibling.Fitting != null)
                    {
                        _fitting.Sibling = sibling.Fitting;
                        sibling.Fitting.Sibling = _fitting;
                    }
                }

                // The replaced fitting loses its sibling and selection links. This also runs when
                // the fitting is cleared to null.
                if (oldFitting != null)
                {
                    oldFitting.Sibling = null;
                    oldFitting.ReferencedSelection = null;
                }

                SetDirty(true);
            }
        }

        [Browsable(false)]
        internal IOfficeSystemFitting InnerFitting
        {
            get
            {
                return _fitting;
            }
        }
        #endregion

        #region Override Properties

        /// <summary>
        /// Gets or sets the custom description for this product
        /// selection.
        /// </summary>
        public override string CustomDescription
        {
            get
            {
                return base.CustomDescription;
            }

            set
            {
                // The description is copied to the fitting so both carry the same text, while the
                // getter reads only the selection's value.
                base.CustomDescription = value;
                
                if (InnerFitting != null)
                {
                    InnerFitting.CustomDescription = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the action group for this object.
        /// </summary>
        public override DateTime ActionGroup
        {
            get
            {
                return base.ActionGroup;
            }

            set
            {
                // As with CustomDescription, the group is pushed to the fitting so both stay in
                // the same action group.
                base.ActionGroup = value;
                
                if (InnerFitting != null)
                {
                    InnerFitting.ActionGroup = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the serial number of the selection
        /// </summary>
        [ReadOnly(true)]
        [Category("Data")]
        [Description("The serial number of the hearing aid")]
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }

            set
            {
                bool isDirty = OfficeSystemItem.DirtyCheck(_serialNumber, value);
                _serialNumber = value;

                if (isDirty)
                {
                    SetDirty(true);
                }
            }
        }

        #region Constructors

        protected OfficeSystemSidedSelectionWithFitting(OfficeSystemInfo info)
            : base(info)
        {
        }
        #endregion

        #region Protected Methods
        protected override void Initialize()
        {
            base.Initialize();
            _fitting = null;
            _serialNumber = string.Empty;
        }
        #endregion

        #region Override Methods

        #region Properties

        /// <summary>
        /// Called by the Sibling setter after its checks. The old sibling is read before
        /// Info.Sibling changes so it can be released at the end.
        /// </summary>
        protected override void SetSibling(IOfficeSystemSidedSelection newSibling)
        {
            if (Info == null)
            {
                // A missing Info is logged and the call ends with no changes and no dirty flag.
                BasicLogManager.GetLogger(string.Empty).Error("159202: Info was null", null);
                return;
            }

            var oldSibling = (OfficeSystemSidedSelectionWithFitting)Info.Sibling;
            // Assigning the current sibling again is a no-op.
            if (!OfficeSystemItem.DirtyCheck(Info.Sibling, newSibling))
            {
                return;
            }

            if (newSibling == null)
            {
                Info.Sibling = null;
                if (Fitting != null)
                {
                    Fitting.Sibling = null;
                }
            }
            else
            {
                // The cast throws if the new sibling is a different selection class.
                Info.Sibling = (OfficeSystemSidedSelectionWithFitting)newSibling;

                // Info.Sibling is assigned before this call, so the nested SetSibling on the other
                // selection finds this side already linked and does not call back. The mutual
                // recursion therefore stops after one level.
                if (Info.Sibling != null && ((OfficeSystemSidedSelectionWithFitting)(Info.Sibling)).Sibling != this)
                {
                    ((OfficeSystemSidedSelectionWithFitting)(Info.Sibling)).Sibling = this;
                }
                else if (Info.Sibling == null)
                {
                    BasicLogManager.GetLogger(string.Empty).Error("159202: Info.Sibling was null", null);
                }

                // Fittings are cross-linked only when both selections have one.
                if (Fitting != null &&
                    Info.Sibling != null &&
                    ((OfficeSystemSidedSelectionWithFitting)(Info.Sibling)).Fitting != null)
                {
                    Fitting.Sibling = ((OfficeSystemSidedSelectionWithFitting)(Info.Sibling)).Fitting;
                    if (((OfficeSystemSidedSelectionWithFitting)(Info.Sibling)).Fitting != null)
                    {
                        ((OfficeSystemSidedSelectionWithFitting)(Info.Sibling)).Fitting.Sibling = Fitting;
                    }
                    else
                    {
                        BasicLogManager.GetLogger(string.Empty).Error("159202: Info.Sibling.Fitting was null", null);
                    }
                }
            }

            // The old sibling is released only if it still points here. Example: A is linked to B,
            // then A.Sibling = C, so A and C point at each other and B is cleared. Its nested
            // SetSibling sees A no longer pointing at B, so it does not call back.
            if (oldSibling != null && oldSibling.Sibling == this)
            {
                oldSibling.Sibling = null;
                if (oldSibling.Fitting != null)
                {
                    oldSibling.Fitting.Sibling = null;
                }
            }

            SetDirty(true);
        }
        #endregion

        public override void SetToNew()
        {
            // When NeedsFetch is set, the item is fetched before being reset, and the fitting is
            // reset before the base item.
            if (NeedsFetch)
            {
                Fetch();
            }

            if (InnerFitting != null)
            {
                InnerFitting.SetToNew();
            }

            base.SetToNew();
        }

        public override void PreSave()
        {
            // Only a concrete OfficeSystemFitting is prepared and given this selection as Parent
            // before the base preparation runs.
            if (InnerFitting != null && InnerFitting is OfficeSystemFitting)
            {
                ((OfficeSystemFitting)InnerFitting).PreSave();
                InnerFitting.Parent = this;
            }
            base.PreSave();
        }

        /// <summary>
        /// Forces the root object of the document to save itself, all of its children, and
        /// any of their relationships.
        /// </summary>
        public override void Save()
        {
            // The selection saves before its fitting.
            base.Save();

            if (InnerFitting != null)
            {
                Fitting.Save();
            }
        }

        /// <summary>
        /// Serializes this element and all its sub-elements
        /// to the specified XmlWriter.
        /// </summary>
        /// <param name="writer">writer to which the element should
        /// be serialized</param>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // A deleted fitting is left out. Only the fitting's token is written, and reading
            // recreates the fitting from it through OfficeSystemRoot.
            if (Fitting != null && !Fitting.IsDeleted)
            {
                OfficeSystemToken token = (OfficeSystemToken)Fitting.Token;
                writer.WriteStartElement(FITTING);
                XmlTextSerializer.Serialize(token, writer);
                writer.WriteEndElement();
            }

            // Unlike PartNumber, an empty serial number is still written; only null is skipped.
            if (_serialNumber != null)
            {
                writer.WriteStartElement(SERIAL_NUMBER);
                writer.WriteAttributeString(VALUE, _serialNumber);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the specified xml element.
        /// </summary>
        /// <param name="reader">reader from which the element should
        /// be deserialized</param>
        public override bool ReadXmlElement(XmlReader reader)
        {
            if (reader.Name == FITTING)
            {
                // Steps past the Fitting start tag to the serialized token inside it.
                reader.Read();
                OfficeSystemToken itemToken = (OfficeSystemToken)XmlTextSerializer.Deserialize(reader);
                // The field is assigned directly, so reading skips the Fitting setter: no back
                // link, side copy or dirty flag. The cast throws if CreateItem returns another
                // type.
                _fitting = (OfficeSystemFitting)OfficeSystemRoot.Instance.CreateItem(itemToken);
                return true;
            }

            if (reader.Name == SERIAL_NUMBER)
            {
                reader.MoveToAttribute(VALUE);
                // Also set on the field, so reading the serial number never marks the item dirty.
                _serialNumber = reader.Value;
                return true;
            }

            return base.ReadXmlElement(reader);
        }
        #endregion
    }
}
