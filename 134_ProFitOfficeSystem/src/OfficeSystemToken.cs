/*
 * Identifies an office system object by a GUID and carries its newness flag, creation date and
 * session date. Tokens compare and hash by GUID alone, so clones and tokens rebuilt from XML equal
 * the original. Empty and NewToken hand out fresh instances, while SetNew, Save and the setters
 * change a token in place. WriteXml fills in a missing session date from the root singleton before
 * writing it. ReadXml hands each child element to ReadXmlElement, which parses dates leniently.
 */
namespace ProFit.OfficeSystem
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Xml;

    using ProFit.Framework.Components.Xml;
    
    [ReadOnly( true )]
	public sealed class OfficeSystemToken : IOfficeSystemToken, ICloneable, ISerializationCacheable, IXmlTextSerializable
    {
        #region Variables
		/// <summary>
		/// Only _tokenID takes part in equality and hashing; the other fields are carried along.
		/// </summary>
		private Guid _tokenID;
		private bool _isNew;
		private DateTime _createDate;
		private DateTime _sessionDate;
		#endregion // Variables
        #region Constants
        private const string ASSEMBLY = "Assembly";
        /// <summary>
        /// Lowercase here, unlike the Value attribute OfficeSystemInfo writes, and XML attribute
        /// names are case-sensitive.
        /// </summary>
        private const string VALUE = "value";
        private const string TOKEN_ID = "TokenID";
        private const string CREATE_DATE = "CreateDate";
        private const string SESSION_DATE = "SessionDate";
        private const string XML_ERROR = "The object cannot be deserialized from the XML provided.";
        #endregion // Constants
		#region Properties
        /// <summary>
        /// A new instance on every call, so one caller's changes never reach another. It is flagged
        /// new, because the constructor treats the empty GUID that way.
        /// </summary>
        public static OfficeSystemToken Empty
        {
            get { return new OfficeSystemToken( Guid.Empty ); }
        }// public OfficeSystemToken Empty

        /// <summary>
        /// Random GUIDs start as not new in the constructor, so the flag is set explicitly here.
        /// </summary>
        public static OfficeSystemToken NewToken
        {
            get
            {
                OfficeSystemToken newOfficeSystemToken = new OfficeSystemToken( Guid.NewGuid() );
                newOfficeSystemToken.SetIsNew( true );
                return newOfficeSystemToken;
            }
        }// public static OfficeSystemToken NewToken

		public bool IsEmpty
        {
			get { return _tokenID.Equals( Guid.Empty ); }
        }// public bool IsEmpty

        public bool IsNew
        {
            get { return _isNew; }
        }// public bool IsNew

        public Guid TokenID
        {
            get { return _tokenID; }
        }// public Guid TokenID

        public DateTime CreateDate
        {
            get { return _createDate; }
        }// public DateTime CreateDate

		public DateTime SessionDate
        {
            get { return _sessionDate; }
        }// public DateTime SessionDate
        #endregion // Properties
        #region Constructors
        private OfficeSystemToken()
        {
        }

		/// <summary>
		/// An empty GUID marks the token new; any other GUID starts as not new. CreateDate is set
		/// to now and SessionDate to MinValue, which WriteXml later fills in.
		/// </summary>
		public OfficeSystemToken( Guid tokenID )
		{
		    this.Initialize();
		    _isNew = tokenID.Equals( Guid.Empty );
			_tokenID = tokenID;  
		}// public OfficeSystemToken( Guid tokenID )

        private void Initialize()
        {
            _createDate = DateTime.Now;
            _sessionDate = DateTime.MinValue;
        }
        #endregion // Constructors
		#region Methods
		/// <summary>
		/// Gives this instance a new identity in place: a fresh GUID, creation time now and the
		/// root's current session date. Since equality follows the GUID, the token no longer equals
		/// earlier clones of itself.
		/// </summary>
		public void SetNew()
		{
            _isNew = true;
            _createDate = DateTime.Now;
			_tokenID = Guid.NewGuid();
            _sessionDate = OfficeSystemRoot.Instance.CurrentSessionDate;
		}// public void SetNew()

        public void SetIsNew( bool isNew )
        {
            _isNew = isNew;
        }// public void SetIsNew( bool isNew )

        /// <summary>
        /// Only clears the new flag.
        /// </summary>
        public void Save()
        {
            this.SetIsNew( false );
        }// public void Save()

        /// <summary>
        /// Changing the GUID also changes equality and the hash code, so a token used as a
        /// dictionary key would no longer be found under it.
        /// </summary>
        public void SetTokenID( Guid tokenID )
        {
            _tokenID = tokenID;
        }// public void SetTokenID( Guid tokenID )

        public void SetCreateDate( DateTime createDate )
        {
            _createDate = createDate;
        }// public void SetCreateDate( DateTime createDate )

        public void SetSessionDate( DateTime sessionDate )
        {
            _sessionDate = sessionDate;
        }// public void SetSessionDate( DateTime sessionDate )

        public override int GetHashCode()
        {
            return _tokenID.GetHashCode();
        }// public override int GetHashCode()

        public override string ToString()
        {
            return _tokenID.ToString();
        }// public override string ToString()

		/// <summary>
		/// The copy always has IsNew cleared; this token keeps its own IsNew.
		/// </summary>
		public object Clone()
		{
		    // CacheContext is not copied, so the clone starts outside any cache context.
		    return new OfficeSystemToken()
		    {
		        _tokenID = _tokenID,
                _isNew = false,
		        _createDate = _createDate,
		        _sessionDate = _sessionDate
		    };
		}// public object Clone()

        public SerializationCacheContext CacheContext { get; set; }

        /// <summary>
        /// Same procedure as OfficeSystemInfo.ReadXml: it requires an Assembly attribute resolving
        /// to this class, then passes child elements to ReadXmlElement until the matching end
        /// element.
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

                if ( reader.NodeType == XmlNodeType.Element )
                {
                    this.ReadXmlElement( reader );
                }
            }// while ( !reader.EOF )
        }// public void ReadXml( XmlReader reader )

        /// <summary>
        /// TokenID is always written. SessionDate is always written once filled in, and CreateDate
        /// is written only when set.
        /// </summary>
        public void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( TOKEN_ID );
            writer.WriteAttributeString( VALUE, XmlConvert.ToString( TokenID ) );
            writer.WriteEndElement();

            // Writing changes the token: a session date still at MinValue is replaced with the
            // root's current session date, which both goes into the XML and stays on the token.
            if ( this.SessionDate == DateTime.MinValue )
            {
                this.SetSessionDate( OfficeSystemRoot.Instance.CurrentSessionDate );
            }

            writer.WriteStartElement( SESSION_DATE );
            // Only the date part is written, so the time reads back as midnight. The sortable
            // pattern yields a 19-character value with a T between date and time.
            writer.WriteAttributeString( VALUE, XmlConvert.ToString( this.SessionDate.Date, CultureInfo.CurrentCulture.DateTimeFormat.SortableDateTimePattern ) );
            writer.WriteEndElement();

            // MinValue appears only when set explicitly, when a bad string was parsed, or after
            // the private constructor with no date assigned.
            if ( this.CreateDate != DateTime.MinValue )
            {
                writer.WriteStartElement( CREATE_DATE );
                writer.WriteAttributeString( VALUE, XmlConvert.ToString( this.CreateDate, CultureInfo.CurrentCulture.DateTimeFormat.SortableDateTimePattern ) );
                writer.WriteEndElement();
            }
        }// public void WriteXml( XmlWriter writer )

        /// <summary>
        /// Handles TokenID, CreateDate and SessionDate and returns false for anything else; a
        /// malformed GUID makes XmlConvert.ToGuid throw.
        /// </summary>
        public bool ReadXmlElement( XmlReader reader )
        {
            if ( reader.Name == TOKEN_ID )
            {
                reader.MoveToAttribute( VALUE );
                this.SetTokenID( XmlConvert.ToGuid( reader.Value ) );
                return true;
            }

            if ( reader.Name == CREATE_DATE )
            {
                reader.MoveToAttribute( VALUE );
                this.SetCreateDate( this.GetOriginalDateTime( reader.Value ) );
                return true;
            }

            if ( reader.Name == SESSION_DATE )
            {
                reader.MoveToAttribute( VALUE );
                this.SetSessionDate( this.GetOriginalDateTime( reader.Value ) );
                return true;
            }

            return false;
        }// public bool ReadXmlElement( XmlReader reader )

        /// <summary>
        /// Parses leniently and never throws: a failed parse leaves MinValue, and a successful one
        /// is taken as local time.
        /// </summary>
        private DateTime GetOriginalDateTime( string dateString )
        {
            DateTime originalDateTime = DateTime.MinValue;

            // A 19-character sortable value passes unchanged; a 25-character value, which is that
            // value plus a six-character suffix such as an offset, is cut back to 19.
            if ( dateString.IndexOf( 'T' ) != -1 && dateString.Length > 19 )
            {
                dateString = dateString.Substring( 0, dateString.Length - 6 );
            }

            DateTime.TryParse( dateString, CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.AssumeLocal, out originalDateTime );

            return originalDateTime;
        }// private DateTime GetOriginalDateTime( string dateString )

        /// <summary>
        /// The static Equals treats two nulls as equal and one null as unequal, otherwise calling
        /// the instance Equals, so == compares GUIDs; the null checks in OfficeSystemInfo rely on
        /// this operator.
        /// </summary>
        public static bool operator ==(OfficeSystemToken obj1, object obj2)
        {
            return Equals(obj1, obj2);
        }

        // if you override '==', should implement '!=' as well
        public static bool operator !=(OfficeSystemToken obj1, object obj2)
        {
            return !Equals(obj1, obj2);
        }


        /// <summary>
        /// Only the GUID is compared, so newness and dates never affect equality; any object that
        /// is not a token is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is OfficeSystemToken that)
            {
                return this.TokenID == that?.TokenID;
            }
            else
            {
                return false;
            }
        }

        #endregion // Methods
    }// public sealed class OfficeSystemToken : IOfficeSystemToken
}// namespace ProFit.OfficeSystem
