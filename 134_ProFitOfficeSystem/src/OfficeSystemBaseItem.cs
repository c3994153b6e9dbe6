/*
 * Base state shared by office-system items: a UTC creation date and a flag saying whether data
 * must still be loaded, which Initialize sets and Fetch clears.
 */
using System;

using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem
{
	public abstract class OfficeSystemBaseItem : IOfficeSystemBaseItem
	{
		private DateTime _createDateUtc = DateTime.MinValue;
		private bool _needsFetch = false;

		public virtual DateTime CreateDateUtc
		{
			get
			{
				return _createDateUtc;
			}
			set
			{
				// MinValue is kept as is to mean unset.
				_createDateUtc = DateTime.MinValue == value ? value : value.ToUniversalTime();
			}
		}

		public virtual bool NeedsFetch
		{
			get { return _needsFetch; }
			set { _needsFetch = value; }
		}

		public virtual void Fetch()
		{
			NeedsFetch = false;
		}

		protected virtual void Initialize()
		{
			_createDateUtc	= DateTime.UtcNow;
			_needsFetch		= true;
		}
	}
}
