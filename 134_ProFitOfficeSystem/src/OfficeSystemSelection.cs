/*
 * Abstract selection exposing ProductName, Quantity and StockItem stored on Info, plus a
 * PartNumber held on this object, all read-only in the property grid. Each setter runs DirtyCheck
 * on the old and new values and marks the item dirty only on a real change. Description is the
 * product name. XML output adds an optional PartNumber element to the base item's output.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;

using ProFit.OfficeSystem;

namespace ProFit.OfficeSystem
{
    public abstract class OfficeSystemSelection : OfficeSystemItem, IOfficeSystemSelection
    {
        #region Private Members
        private const string PART_NUMBER = "PartNumber";
        private const string VALUE = "Value";
        private string _partNumber;
        #endregion

        #region Public Properties

        [ReadOnly(true)]
        [Category("Data")]
        [Description("The name of the product that this action represents.")]
        public string ProductName
        {
            get
            {
                return Info.ProductName;
            }

            set
            {
                // The check runs before the assignment because it must see the old value.
                // Assigning an equal value leaves the dirty flag untouched.
                bool isDirty = OfficeSystemItem.DirtyCheck(Info.ProductName, value);
                Info.ProductName = value;

                if (isDirty)
                {
                    SetDirty(true);
                }
            }
        }

        [ReadOnly(true)]
        [Category("Data")]
        [Description("The number of these items to order.")]
        public int Quantity
        {
            get
            {
                return Info.Quantity;      
            }

            set
            {
                bool isDirty = OfficeSystemItem.DirtyCheck(Info.Quantity, value);
                Info.Quantity = value;

                if (isDirty)
                {
                    SetDirty(true);
                }
            }
        }
        #endregion

        #region Override Properties

        public override string Description
        {
            get { return ProductName; }
        }
        #endregion

        [ReadOnly(true)]
        [Category("Data")]
        [Description("Indicates whether the selection is a stock item or not.")]
        public bool StockItem
        {
            get
            {
                return Info.StockItem;    
            }

            set
            {
                bool isDirty = OfficeSystemItem.DirtyCheck(Info.StockItem, value);
                Info.StockItem = value;

                if (isDirty)
                {
                    SetDirty(true);
                }
            }
        }

        [ReadOnly(true)]
        [Category("Data")]
        [Description("Indicates the part number if the item is stock.")]
        public string PartNumber
        {
            get
            {
                return _partNumber;
            }

            set
            {
                bool isDirty = OfficeSystemItem.DirtyCheck(_partNumber, value);
                _partNumber = value;

                if (isDirty)
                {
                    SetDirty(true);
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// Serializes this element and all its sub-elements
        /// to the specified XmlWriter.
        /// </summary>
        /// <param name="writer">writer to which the element should
        /// be serialized</param>
        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            // Only a non-empty part number is written. With no element, reading leaves PartNumber
            // at whatever it already holds.
            if (PartNumber != string.Empty)
            {
                writer.WriteStartElement(PART_NUMBER);
                writer.WriteAttributeString(VALUE, PartNumber);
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
            // Returning true tells the caller the element was consumed, and other element names go
            // to the base reader. Setting through the property marks the item dirty when the read
            // value differs.
            if (reader.Name == PART_NUMBER)
            {
                reader.MoveToAttribute(VALUE);
                PartNumber = reader.Value;
                return true;
            }

            return base.ReadXmlElement(reader);
        }
        #endregion

        #region Constructors
        public OfficeSystemSelection(OfficeSystemInfo info)
            : base(info)
        {
        }
        #endregion
        
        #region Protected Methods
        /// <summary>
        /// Base initialization runs first. New selections then default to a quantity of one and an
        /// empty part number. The Quantity setter can mark the item dirty if the stored quantity
        /// was not already 1.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Quantity = 1;
            _partNumber = string.Empty;
        }
        #endregion
    }
}
