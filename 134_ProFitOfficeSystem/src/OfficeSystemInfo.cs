/*
 * Holds the descriptive data of one office system item and moves it to and from XML: token, type,
 * descriptions, product, quantity, side, stock flag, and links to a parent and a sibling. Newness,
 * creation date and session date are not stored here but pass through the token. Parent and
 * sibling are each kept as a token plus a lazily built object. Deserializing sets only the tokens,
 * and the first get of Parent or Sibling creates the object through the library singleton. ReadXml
 * checks the element's type and hands each child to ReadXmlElement, while WriteXml emits only
 * non-default values.
 */
namespace ProFit.OfficeSystem
{
    using System;
    using System.ComponentModel;
    using System.Xml;
    using System.Runtime.Serialization;

    using ProFit.Framework.Components.Xml;

    /// <summary>
    /// ReadOnly(true) tells property grids to show these properties as read-only; it does not stop
    /// code from setting them.
    /// </summary>
    [ReadOnly( true )]
    public sealed class OfficeSystemInfo : IXmlTextSerializable, ISerializationCacheable
	{
        #region Properties
        /// <summary>
        /// Null is rejected with an ArgumentNullException whose parameter name is the VALUE
        /// constant. The token is stored without copying, and IsNew, CreateDate and SessionDate
        /// below read and write through it.
        /// </summary>
        public OfficeSystemToken Token
        {
            get { return _token; }
            set
            {
                if ( value == null )
                {
                    throw new ArgumentNullException( VALUE );
                }

                _token = value;
            }
        }

        /// <summary>
        /// Setting this changes the token object itself, so every holder of that same token
        /// instance sees the new flag.
        /// </summary>
        public bool IsNew
        {
            get { return Token.IsNew; }
            set { Token.SetIsNew( value ); }
        }

        public DateTime CreateDate
        {
            get { return Token.CreateDate; }
            set { Token.SetCreateDate( value ); }
        }

        public DateTime SessionDate
        {
            get { return Token.SessionDate; }
            set { Token.SetSessionDate( value ); }
        }

        public OfficeSystemType SpecificType
        {
            get { return _specificType; }
            set { _specificType = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string CustomDescription
        {
            get { return _customDescription; }
            set { _customDescription = value; }
        }

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public int Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public OfficeSystemSide Side
        {
            get { return _side; }
            set { _side = value; }
        }

        /// <summary>
        /// Resolved on the first get from the stored token through the library. If the library
        /// finds nothing, the current client's items are searched for one that points back here. If
        /// it finds an item whose own sibling token is not this token, the search runs only when
        /// this item is on the Left, and a right-side item keeps what the library returned.
        /// </summary>
        public OfficeSystemItem Sibling
        {
            get
            {
                // While no object is cached but a token is held, every get repeats the lookup.
                if ( _sibling == null && _siblingToken != null)
                {
                    _sibling = OfficeSystemLibrary.Instance.CreateItem( _siblingToken );

                    // If the sibling item doesn't exist in the Office System DB, look for it among the current client's items
                    if ( _sibling == null )
                    {
                        FindSibling();
                    }
                    // Else, if the sibling item DOES exist in the Office System DB, but doesn't connect back TO THIS ITEM, then we have the wrong item in the database.  Find the proper sibling item when this item is on the left side
                    else if( !( Token.Equals(_sibling.Info._siblingToken) ) && Side == OfficeSystemSide.Left )
                    {
                        FindSibling();
                    }
                }

                return _sibling;
            }
            // Keeps _siblingToken in step with the object so that WriteXml and other items'
            // FindSibling see the link; assigning null clears both.
            set
            {
                _sibling = value;
                if ( _sibling == null )
                {
                    _siblingToken = null;
                }
                else
                {
                    _siblingToken = (OfficeSystemToken)_sibling.Token;
                }
            }
        }

        /// <summary>
        /// Matches on each item's _siblingToken field, not its Sibling property, so scanning does
        /// not trigger those items' own lazy resolution; a null token never matches. The first
        /// match is re-created through OfficeSystemRoot and assigned via Sibling, which also
        /// rewrites _siblingToken. If re-creation returns null, the search stops and nothing
        /// changes.
        /// </summary>
        private void FindSibling()
        {
            // Look through the items associated with the current client
            foreach (OfficeSystemItem officeSystemItem in OfficeSystemRoot.Instance.CurrentClient.AssociatedItems)
            {
                // Find the item whose sibling token points back to this item
                if (this.Token.Equals(officeSystemItem.Info._siblingToken))
                {
                    OfficeSystemItem theSiblingFitting = (OfficeSystemItem)OfficeSystemRoot.Instance.CreateItem(officeSystemItem.Token);
                    if (theSiblingFitting == null)
                        break; // Something went wrong

                    Sibling = theSiblingFitting;
                    break;
                }
            }
        }

        /// <summary>
        /// Built lazily from _parentToken through the library and then cached. The setter keeps a
        /// token only for an OfficeSystemItem parent; any other base item is held as an object with
        /// a null token and is never written by WriteXml.
        /// </summary>
        public OfficeSystemBaseItem Parent
        {
            get
            {
                if ( _parent == null && _parentToken != null)
                {
                    _parent = OfficeSystemLibrary.Instance.CreateItem( _parentToken );
                }

                return _parent;
            }
            set
            {
                _parent = value;
                if ( _parent is OfficeSystemItem )
                {
                    _parentToken = (OfficeSystemToken)((OfficeSystemItem)_parent).Token;
                }
                else
                {
                    _parentToken = null;
                }
            }
        }

        /// <summary>
        /// Setting this does not clear a cached _parent, so Parent, and WriteXml with it, keep
        /// returning the old object. The new token takes effect only while no parent object is
        /// cached.
        /// </summary>
        public OfficeSystemToken ParentToken
        {
            get { return _parentToken; }
            set
            {
                _parentToken = value;
            }
        }

        /// <summary>
        /// The private setter is used by ReadXmlElement. Unlike the Sibling setter it leaves
        /// _sibling untouched, so the token is resolved only if no sibling object is cached yet.
        /// </summary>
        public OfficeSystemToken SiblingToken
        {
            get { return _siblingToken; }
            private set { _siblingToken = value; }
        }

        
        public bool StockItem
        {
            get { return _stockItem; }
            set { _stockItem = value; }
        }
        #endregion // Properties

        #region Xml Consts
        /// <summary>
        /// Element names written by WriteXml and matched by ReadXmlElement; each element carries
        /// its value in an attribute named by VALUE. ASSEMBLY names the attribute that ReadXml
        /// requires on the enclosing element.
        /// </summary>
        private const string ASSEMBLY = "Assembly";
        private const string TOKEN = "Token";
        private const string SPECIFIC_TYPE = "SpecificType";
        private const string XML_ERROR = "The object cannot be deserialized from the XML provided.";
        private const string DESCRIPTION = "Description";
        private const string CUSTOM_DESCRIPTION = "CustomDescription";
        private const string PRODUCT_NAME = "ProductName";
        private const string QUANTITY = "Quantity";
        private const string SIDE = "Side";
        private const string SIBLING = "Sibling";
        private const string PARENT = "Parent";
        private const string STOCK_ITEM = "StockItem";
        private const string VALUE = "Value";
        /// <summary>
        /// Matched and skipped on read; WriteXml never produces it.
        /// </summary>
        private const string PRODUCT_FAMILY = "ProductFamily";
        #endregion // Xml Consts

        #region Xml Variables
        private OfficeSystemToken _token;
		private string _description;
        private string _customDescription;
        private string _productName;
        private int _quantity;
        private bool _stockItem;
        private OfficeSystemSide _side;
        /// <summary>
        /// Cached sibling object; _siblingToken is what gets persisted and what lookups resolve
        /// from.
        /// </summary>
        private OfficeSystemItem _sibling;
        private OfficeSystemToken _siblingToken;
        private OfficeSystemBaseItem _parent;
        private OfficeSystemToken _parentToken;
        private OfficeSystemType _specificType;
        #endregion // Xml Variables
        #region Constructors
        /// <summary>
        /// Skips Initialize and sets no token. Strings stay null, Side holds the enum's zero value
        /// (Left) rather than Unknown, and Token is null until assigned.
        /// </summary>
        private OfficeSystemInfo()
        {
        }// private OfficeSystemInfo()

        /// <summary>
        /// Starts with a fresh GUID token flagged as new; specificType is kept as given, Unknown
        /// included.
        /// </summary>
        public OfficeSystemInfo( OfficeSystemType specificType )
        {
            Initialize();

            _token = OfficeSystemToken.NewToken;
            _specificType = specificType;
        }// public OfficeSystemInfo( OfficeSystemType specificType )

        /// <summary>
        /// Wraps the given token without copying it or changing its IsNew flag.
        /// </summary>
        public OfficeSystemInfo( OfficeSystemToken token, OfficeSystemType specificType )
		{
			if ( token == null )
			{
				throw new ArgumentNullException( TOKEN );
			}

            Initialize();

			_token = token;
            _specificType = specificType;
		}// public OfficeSystemInfo( OfficeSystemToken token, OfficeSystemType specificType )

        /// <summary>
        /// Sets the values WriteXml treats as absent: empty description and product name, quantity
        /// 0, Side Unknown and stock flag off. CustomDescription starts null so that an empty
        /// custom description can still be told apart and written. The token and SpecificType are
        /// set by the constructors, not here.
        /// </summary>
        private void Initialize()
        {
            _description = string.Empty;
            _customDescription = null;
            _productName = string.Empty;
            _quantity = 0;
            _sibling = null;
            _side = OfficeSystemSide.Unknown;
            _parent = null;
            _stockItem = false;
        }// private void Initialize()
        #endregion // Constructors
		#region Methods
		/// <summary>
		/// Changes the token in place to a new GUID, the current time, the root's session date and
		/// IsNew true. The item therefore takes on a new identity, and so does every other holder
		/// of that token.
		/// </summary>
		public void SetNew()
		{
			Token.SetNew();
		}// public void SetNew()

		/// <summary>
		/// Only clears the token's IsNew flag.
		/// </summary>
		public void Save()
		{
			Token.Save();
		}// public void Save()

       	public override string ToString()
        {
            return this.Token.TokenID.ToString();
        }// public override string ToString()

        /// <summary>
        /// Assigned by SerializationCacheContext when this info is cached there, and set back to
        /// null when that context is disposed.
        /// </summary>
        public SerializationCacheContext CacheContext { get; set; }

        /// <summary>
        /// Expects the reader on the item's start element. It requires an Assembly attribute, and
        /// XmlTextSerializer must resolve that assembly and the element name to this class;
        /// otherwise it throws SerializationException. It then reads forward, passing each child
        /// element to ReadXmlElement, until the matching end element, which it also consumes.
        /// </summary>
        public void ReadXml( XmlReader reader )
        {
            string elementName = reader.Name;

            if ( !reader.MoveToAttribute( ASSEMBLY ) )
            {
                throw new SerializationException( XML_ERROR );
            }

            string assemblyName = reader.Value;

            if ( this.GetType() != XmlTextSerializer.ResolveType( assemblyName, elementName ) )
            {
                throw new SerializationException( XML_ERROR );
            }

            while ( !reader.EOF )
            {
                reader.Read();

                if ( reader.Name == elementName && reader.NodeType == XmlNodeType.EndElement )
                {
                    reader.Read();
                    break;
                }

                // The result is ignored, so elements ReadXmlElement does not know are skipped
                // without error.
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    this.ReadXmlElement( reader );
                }
            }// while ( !reader.EOF )
        }// public void ReadXml( XmlReader reader )

        /// <summary>
        /// Writes only child elements; the enclosing element and its Assembly attribute are written
        /// by the caller. A value is written only when it differs from its Initialize default, so a
        /// missing element on read leaves that default in place.
        /// </summary>
        public void WriteXml( XmlWriter writer )
        {
            if ( this.SpecificType != OfficeSystemType.Unknown )
            {
                writer.WriteStartElement(SPECIFIC_TYPE);
                writer.WriteAttributeString(VALUE, this.SpecificType.ToString());
                writer.WriteEndElement();
            }

            if ( this.ProductName != string.Empty )
            {
                writer.WriteStartElement(PRODUCT_NAME);
                writer.WriteAttributeString(VALUE, this.ProductName);
                writer.WriteEndElement();
            }

            if ( this.Description != string.Empty )
            {
                writer.WriteStartElement(DESCRIPTION);
                writer.WriteAttributeString(VALUE, this.Description);
                writer.WriteEndElement();
            }

            // Only null counts as absent here, so an empty custom description is still written.
            if ( this.CustomDescription != null )
            {
                writer.WriteStartElement(CUSTOM_DESCRIPTION);
                writer.WriteAttributeString(VALUE, this.CustomDescription);
                writer.WriteEndElement();
            }

            if ( this.Quantity != 0 )
            {
                writer.WriteStartElement(QUANTITY);
                // XmlConvert writes culture-independent digits, which XmlConvert.ToInt32 reads
                // back.
                writer.WriteAttributeString(VALUE, XmlConvert.ToString(this.Quantity));
                writer.WriteEndElement();
            }

            if ( this.Side != OfficeSystemSide.Unknown )
            {
                writer.WriteStartElement(SIDE);
                writer.WriteAttributeString(VALUE, this.Side.ToString());
                writer.WriteEndElement();
            }

            if ( this.StockItem )
            {
                writer.WriteStartElement(STOCK_ITEM);
                // bool.ToString writes True, which bool.Parse accepts on read.
                writer.WriteAttributeString(VALUE, this.StockItem.ToString());
                writer.WriteEndElement();
            }

            // Reading Parent can trigger a library lookup. Only a non-deleted OfficeSystemItem
            // parent is written, as a nested serialized token.
            if ( this.Parent != null )
            {
                OfficeSystemItem parentItem = this.Parent as OfficeSystemItem;
                if ((parentItem != null) && !parentItem.IsDeleted )
                {
                    OfficeSystemToken parent = (OfficeSystemToken)parentItem.Token;

                    writer.WriteStartElement( PARENT );
                    XmlTextSerializer.Serialize( parent, writer );
                    writer.WriteEndElement();
                }
            }

            // Reading Sibling can run the full resolution, including FindSibling, as a side effect
            // of writing; a deleted sibling is left out.
            if ( this.Sibling != null && !this.Sibling.IsDeleted )
            {
                OfficeSystemToken sibling = (OfficeSystemToken)this.Sibling.Token;

                writer.WriteStartElement( SIBLING );
                XmlTextSerializer.Serialize( sibling, writer );
                writer.WriteEndElement();
            }
        }// public void WriteXml( XmlWriter writer )

        /// <summary>
        /// Called with the reader on a child element; returns true for a name it handles and false
        /// otherwise. SpecificType and Side are parsed by name, case-sensitively, so an unknown
        /// name throws.
        /// </summary>
        public bool ReadXmlElement( XmlReader reader )
        {
            if ( reader.Name == SPECIFIC_TYPE )
            {
                reader.MoveToAttribute( VALUE );
                this.SpecificType = (OfficeSystemType)Enum.Parse( typeof( OfficeSystemType ), reader.Value, false );
                return true;
            }

            if ( reader.Name == DESCRIPTION )
            {
                reader.MoveToAttribute( VALUE );
                this.Description = reader.Value;
                return true;
            }

            if ( reader.Name == CUSTOM_DESCRIPTION )
            {
                reader.MoveToAttribute( VALUE );
                this.CustomDescription = reader.Value;
                return true;
            }

            if ( reader.Name == PRODUCT_NAME )
            {
                reader.MoveToAttribute( VALUE );
                this.ProductName = reader.Value;
                return true;
            }

            // Is never used in deserializing.
            if (reader.Name == PRODUCT_FAMILY)
            {
                return true;
            }

            if ( reader.Name == QUANTITY )
            {
                // XmlConvert.ToInt32 throws on text that is not an integer or does not fit in an
                // int.
                reader.MoveToAttribute( VALUE );
                // Parsed as an int, matching the property.
                this.Quantity = XmlConvert.ToInt32( reader.Value );
                return true;
            }

            if ( reader.Name == SIDE )
            {
                reader.MoveToAttribute( VALUE );
                this.Side = (OfficeSystemSide)Enum.Parse( typeof( OfficeSystemSide ), reader.Value, false );
                return true;
            }

            if ( reader.Name == STOCK_ITEM )
            {
                reader.MoveToAttribute( VALUE );
                this.StockItem = bool.Parse( reader.Value );
                return true;
            }

            // The next node is the nested token element. Only the token is kept here, and Parent
            // builds the object on its first get.
            if ( reader.Name == PARENT )
            {
                reader.Read();
                this.ParentToken = (OfficeSystemToken)XmlTextSerializer.Deserialize( reader );
                return true;
            }

            if ( reader.Name == SIBLING )
            {
                reader.Read();
                // Goes through the private setter, so any cached sibling object stays as it is.
                this.SiblingToken = (OfficeSystemToken)XmlTextSerializer.Deserialize( reader );
                return true;
            }

            // The left and right codes map to the same type, and the side in the code is not
            // recorded. Any other code falls through to false.
            if (reader.Name == "ItemTypeCode")
            {
                reader.MoveToAttribute(VALUE);

                // Map item type codes to the specific type.
                switch (reader.Value)
                {
                    case ("HISelectionLeft"):
                    case ("HISelectionRight"):
                    {
                        this.SpecificType = OfficeSystemType.HearingAid;
                        return true;
                    }

                    case ("HIFittingLeft"):
                    case ("HIFittingRight"):
                    {
                        this.SpecificType = OfficeSystemType.Fitting;
                        return true;
                    }
                }
            }

            // Unhandled element; ReadXml ignores this result.
            return false;
        }// public bool ReadXmlElement( XmlReader reader )
		#endregion // Methods
	}// public sealed class OfficeSystemInfo : IXmlTextSerializable
}// namespace ProFit.OfficeSystem
