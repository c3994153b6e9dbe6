/*
 * Holds an audiogram's timestamp, format, raw bytes and XML, and lets a local XML file replace the
 * XML that callers read. The constructor looks for that file once, in the user's Documents folder.
 * When the file loads, Xml returns it instead of whatever SetAudiogram stores, and neither
 * SetAudiogram nor ResetAudiogram clears it. Derived classes raise change notifications through
 * OnAudiogramChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using ProFit.Framework.Components;
using Shared.Framework.Components;
using System.IO;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	public abstract class OfficeSystemAudiogram : OfficeSystemBaseItem, IOfficeSystemAudiogram, IOfficeSystemBaseItem
	{
		private const string				_overriddenAudiogramFileName	= "InspireClientOverride.xml";
		/// <summary>
		/// Null or DateTime.MinValue means no timestamp; SetAudiogram keeps every other value in
		/// UTC.
		/// </summary>
		private DateTime?					_audiogramModified				= null;
		private OfficeSystemAudiogramFormat	_audiogramFormat				= OfficeSystemAudiogramFormat.Unknown;
		private byte[]						_audiogramData					= null;
		private XmlDocument					_audiogramXml					= null;
		
		/// <summary>
		/// Set only by CheckForOverriddenAudiogram, and stays null when the file is absent or fails
		/// to load.
		/// </summary>
		private XmlDocument					_overriddenAudiogramXml			= null;

        private WeakMulticastDelegate<AudiogramChangedEventHandler> _AudiogramChangedEvent;

		[WeakEvent("_AudiogramChangedEvent")]
        public event AudiogramChangedEventHandler AudiogramChangedEvent
        {
            add
			{
				WeakMulticastDelegate<AudiogramChangedEventHandler>.Add( ref _AudiogramChangedEvent, value );
			}

			remove
			{
				WeakMulticastDelegate<AudiogramChangedEventHandler>.Remove( ref _AudiogramChangedEvent, value );
			}
        }
		
		public OfficeSystemAudiogram() : base()
		{
			CheckForOverriddenAudiogram();
		}
		
		protected override void Initialize()
		{
			base.Initialize();
			
			CreateDateUtc		= DateTime.MinValue;
			_audiogramXml		= null;
		}
		
		public DateTime? ModifiedTimestampUtc
		{
			get
			{
				return _audiogramModified;
			}
		}

		public OfficeSystemAudiogramFormat DataFormat
		{
			get
			{
				return _audiogramFormat;
			}
		}
		
		public byte[] Data
		{
			get
			{
				return _audiogramData;
			}
		}
		
		public XmlDocument Xml
		{
			get
			{
				// A loaded override file wins over the stored XML, so Xml can be non-null even
				// after ResetAudiogram.
				return _overriddenAudiogramXml ?? _audiogramXml;
			}
		}
		
		public void SetAudiogram( DateTime? modifiedTimestamp, OfficeSystemAudiogramFormat format, byte[] data, XmlDocument xml )
		{
			// MinValue passes through unconverted so it stays a sentinel instead of being shifted
			// by the local offset; a local 10:00 at UTC+2 is stored as 08:00 UTC.
			_audiogramModified		= (null != modifiedTimestamp && DateTime.MinValue != modifiedTimestamp ? modifiedTimestamp.Value.ToUniversalTime() : modifiedTimestamp);
			_audiogramFormat	= format;
			_audiogramData		= data;
			_audiogramXml		= xml;
		}
		
		protected virtual void OnAudiogramChanged( AudiogramChangedEventArgs args )
        {
			// Nothing is raised while no handler has been added.
			if ( null != _AudiogramChangedEvent )
			{
				_AudiogramChangedEvent.Invoke( this, args );
			}
        }
		
		private void CheckForOverriddenAudiogram()
		{
			try 
			{
				string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _overriddenAudiogramFileName);
				if (File.Exists(filePath))
				{
                    _overriddenAudiogramXml = new XmlDocument();
                    _overriddenAudiogramXml.Load(filePath);
                }
			} 
			catch 
			{
				// A parse or I/O failure after the document was created discards it, so Xml falls
				// back to the stored XML.
				_overriddenAudiogramXml = null;
			}
		}
		
		protected void ResetAudiogram()
		{
			SetAudiogram( null, OfficeSystemAudiogramFormat.Unknown, null, null );
			CreateDateUtc = DateTime.MinValue;
		}
	}
}
