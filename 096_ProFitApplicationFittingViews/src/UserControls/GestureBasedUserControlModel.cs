/*
 * Holds one named gesture with a gesture and ear-to-ear settings for each side, kept in a
 * left/right pair. XML sees the data only through the SideModels list; the per-side properties are
 * ignored by the serializer and read or write the pair directly. SideModels hands out a list with
 * each item stamped with its side. Items added to that list are merged into the pair, by side, on
 * the next access to the pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls
{
	[XmlRoot(Namespace = "clr-namespace:ProFit.Application.FittingViews.UserControls;assembly=ProFit.App")]
	public class GestureBasedUserControlModel
	{
		/// <summary>
		/// Both sides start with empty side models. Null items are filtered out before any merge or
		/// set, so a side lookup here never returns null.
		/// </summary>
		private Pair<GestureBasedUserControlSideModel> pairSideModels = new Pair<GestureBasedUserControlSideModel>(new GestureBasedUserControlSideModel(), new GestureBasedUserControlSideModel());

		/// <summary>
		/// Last list handed out by SideModels; entries added to it are taken in on the next access.
		/// </summary>
		private List<GestureBasedUserControlSideModel> sideModelsView;

		private Pair<GestureBasedUserControlSideModel> PairSideModels
		{
			get
			{
				// The pending list is taken and cleared before merging, so each handed-out list is
				// merged at most once. Items are matched by their Side, and a later item for the
				// same side replaces an earlier one. Example: SideModels returns [L, R] and a
				// caller appends a new right model R2. The next read of RightGesture reassigns L
				// and R, then R2 overwrites R.
				List<GestureBasedUserControlSideModel> view = sideModelsView;
				sideModelsView = null;
				if (view != null)
				{
					foreach (GestureBasedUserControlSideModel item in from x in view
						where x != null
						select x)
					{
						pairSideModels[item.Side] = item;
					}
				}
				return pairSideModels;
			}
		}

		[XmlAttribute]
		public string GestureName { get; set; }

		[XmlIgnore]
		public string RightGesture
		{
			get
			{
				return PairSideModels[FittingSide.Right].Gesture;
			}
			set
			{
				PairSideModels[FittingSide.Right].Gesture = value;
			}
		}

		[XmlIgnore]
		public string LeftGesture
		{
			get
			{
				return PairSideModels[FittingSide.Left].Gesture;
			}
			set
			{
				PairSideModels[FittingSide.Left].Gesture = value;
			}
		}

		[XmlIgnore]
		public UserControlEarToEarData RightEarToEarData
		{
			get
			{
				return PairSideModels[FittingSide.Right].UserControlEarToEarData;
			}
			set
			{
				PairSideModels[FittingSide.Right].UserControlEarToEarData = value;
			}
		}

		[XmlIgnore]
		public UserControlEarToEarData LeftEarToEarData
		{
			get
			{
				return PairSideModels[FittingSide.Left].UserControlEarToEarData;
			}
			set
			{
				PairSideModels[FittingSide.Left].UserControlEarToEarData = value;
			}
		}

		[XmlArray("GestureBasedUserControlModel.SideModels")]
		public List<GestureBasedUserControlSideModel> SideModels
		{
			get
			{
				var list = new List<GestureBasedUserControlSideModel>();
				foreach (FittingSide singleBinauralSideIterator in SideHelper.GenericBinauralSingleSideIterator)
				{
					// The side is stamped onto the stored model itself, so both the XML output and
					// any later merge put it back on the right side.
					GestureBasedUserControlSideModel value = PairSideModels[singleBinauralSideIterator];
					value.Side = singleBinauralSideIterator;
					list.Add(value);
				}
				sideModelsView = list;
				return list;
			}
			set
			{
				// Both sides are reset first. A null or one-sided list therefore leaves fresh
				// empty models on the missing sides, not the previous ones.
				PairSideModels.SetValues(new GestureBasedUserControlSideModel(), new GestureBasedUserControlSideModel());
				if (value == null)
				{
					return;
				}
				foreach (GestureBasedUserControlSideModel item in from x in value
					where x != null
					select x)
				{
					// As in the merge, a later item for a side overwrites an earlier one.
					PairSideModels[item.Side] = item;
				}
			}
		}
	}
}
