using System;
using System.Collections.Generic;
using System.Linq;

using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.OfficeSystem.OfficeSystem.Items
{
	/// <summary>
	/// The items stored under one session timestamp, sorted by kind and side. The session is dirty
	/// while any of its items is, and new while none of them has been saved.
	/// </summary>
	public class OfficeSystemFittingSession : IOfficeSystemFittingSession
	{
		private readonly List<IOfficeSystemItem> _items = new List<IOfficeSystemItem>();

		public event EventHandler IsDirtyChanged;

		public OfficeSystemFittingSession()
			: this(Array.Empty<IOfficeSystemItem>())
		{
		}

		public OfficeSystemFittingSession(IEnumerable<IOfficeSystemItem> items)
		{
			foreach (var item in items)
			{
				Add(item);
			}
		}

		public IEnumerable<IOfficeSystemItem> Items => _items;

		public IReadOnlyPair<IOfficeSystemHearingAid> HearingAids => BySide<IOfficeSystemHearingAid>(item => item.Side);

		/// <summary>The hearing aids of the sides that hold no fitting.</summary>
		public IReadOnlyPair<IOfficeSystemHearingAid> HearingAidsNotFit => BySide<IOfficeSystemHearingAid>(item => item.Side, side => Fittings[side] == null);

		public IReadOnlyPair<IOfficeSystemFitting> Fittings => BySide<IOfficeSystemFitting>(item => item.Side);

		public IReadOnlyPair<IOfficeSystemMeasurement> RealEarMeasurements => BySide<IOfficeSystemMeasurement>(item => item.Side);

		public IOfficeSystemJournal Journal => _items.OfType<IOfficeSystemJournal>().FirstOrDefault();

		/// <summary>The timestamp the items were saved under; MinValue while the session is new.</summary>
		public DateTime CreateDateUtc => _items.Where(item => item.Id != null).Select(item => item.SessionTimestampUtc).DefaultIfEmpty(DateTime.MinValue).First();

		public string UserDescription => Journal?.UserDescription;

		// IOfficeSystemBaseItem; the session holds no data of its own to fetch, its items fetch themselves when read
		public bool NeedsFetch => false;

		public void Fetch()
		{
		}

		public string ProductName => string.Join(" / ", HearingAids.Select(aid => aid.ProductName).Where(name => !string.IsNullOrWhiteSpace(name)).Distinct());

		/// <summary>The sides that hold a hearing aid or a fitting.</summary>
		public FittingSide Side
		{
			get
			{
				bool left = HearingAids.Left != null || Fittings.Left != null;
				bool right = HearingAids.Right != null || Fittings.Right != null;
				return left && right ? FittingSide.Binaural : left ? FittingSide.Left : right ? FittingSide.Right : FittingSide.None;
			}
		}

		public bool IsNew => _items.All(item => item.Id == null);

		public bool IsDirty => _items.Any(item => item.IsDirty);

		public bool IsSimulation => HearingAids.Any(aid => aid.IsSimulation);

		/// <summary>A session read from a record of the legacy format (an item not saved again since).</summary>
		public bool IsLegacy => _items.OfType<IOfficeSystemXmlItem>().Any(item => item.Id != null && item.IsLegacy);

		/// <summary>
		/// A stored session that is saved in place: not legacy, and of today unless the office system allows updates of prior
		/// days' sessions.
		/// </summary>
		public bool IsOverwritable => !IsNew && !IsLegacy
		                              && (OfficeSystemRoot.Instance.AllowsPriorDaySessionUpdates || CreateDateUtc.ToLocalTime().Date == DateTime.Today);

		public bool IsDraft => Fittings.Any(fitting => fitting.SubType == OfficeSystemFittingSubType.ProFit_Fitting_Draft);

		public void Add(IOfficeSystemItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			_items.Add(item);
			item.IsDirtyChanged += OnItemIsDirtyChanged;
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Saves every changed item under the given timestamp, the description on the journal.</summary>
		public void Save(string userDescription, DateTime sessionTimestampUtc)
		{
			if (Journal != null && userDescription != null)
				Journal.UserDescription = userDescription;

			foreach (var item in _items.Where(item => item.IsDirty || item.Id == null).ToList())
			{
				item.Save(sessionTimestampUtc);
			}
		}

		/// <summary>Saves only the journal under the given timestamp, with the description.</summary>
		public void SaveJournal(string userDescription, DateTime sessionTimestampUtc)
		{
			if (Journal == null)
				return;

			if (userDescription != null)
				Journal.UserDescription = userDescription;

			Journal.Save(sessionTimestampUtc);
		}

		/// <summary>Detaches every item from its record, so the next save stores a new session.</summary>
		public void Clone()
		{
			foreach (var item in _items)
			{
				item.Clone();
			}
		}

		/// <summary>Deletes the stored record of every item of the session.</summary>
		public void Delete()
		{
			foreach (var item in _items)
			{
				item.Delete();
			}
		}

		/// <summary>Hands the office system's fast view to the first fitting (or item) of the session.</summary>
		public void StageFastViewData(byte[] fastViewData)
		{
			var target = (IOfficeSystemItem) Fittings.FirstOrDefault() ?? _items.FirstOrDefault();
			if (target != null)
				target.FastViewData = fastViewData;
		}

		private Pair<T> BySide<T>(Func<T, PRINOZO.Common.ComponentFramework.Data.Side> sideOf, Func<PRINOZO.Common.ComponentFramework.Data.Side, bool> sideFilter = null) where T : class, IOfficeSystemItem
		{
			var items = _items.OfType<T>().Where(item => sideFilter == null || sideFilter(sideOf(item))).ToList();
			return new Pair<T>(items.FirstOrDefault(item => sideOf(item) == PRINOZO.Common.ComponentFramework.Data.Side.Left),
			                   items.FirstOrDefault(item => sideOf(item) == PRINOZO.Common.ComponentFramework.Data.Side.Right));
		}

		private void OnItemIsDirtyChanged(object sender, EventArgs e)
		{
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
