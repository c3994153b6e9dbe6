/*
 * Holds fixed sample data: the constructor fills a left and a right list of categories, each a
 * named group of item entries, with hard-coded strings. Nothing is read from a fitting. The three
 * types are plain settable property bags, and CategoryItem derives HasNote from NoteText.
 */
namespace ProFit.Application.FittingViews.WirelessConfiguration
{
	using System.Collections.Generic;

	public class WirelessSettingConflictResolutionDesignTimeViewModel
	{
		public WirelessSettingConflictResolutionDesignTimeViewModel()
		{
			// Right-side sample: three categories with four, one and one items.
			RightCategoryList = new List<Category>()
				{
					new Category()
					{
						CategoryName = ">Memories",
						ItemList = new List<CategoryItem>()
						{
							new CategoryItem(){ItemName = "1. *Normal" },
							new CategoryItem(){ItemName = "2. Party", },
							new CategoryItem(){ItemName = "3. Disabled"},
							new CategoryItem(){ItemName = "4. Disabled"}
						}
					},
					new Category()
					{
						CategoryName = ">Audio Streaming",
						ItemList = new List<CategoryItem>()
						{
							new CategoryItem(){ItemName = "Disabled"},
						}
					},
					new Category()
					{
						CategoryName = ">Medium Push and Hold",
						ItemList = new List<CategoryItem>()
						{
							new CategoryItem(){ItemName = "Jump To Memory 4"},
						}
					}
				};

            // The left-side sample uses the same three category names as the right, but with
            // different items and counts (four, three and one), so the two lists differ in every
            // category.
            LeftCategoryList = new List<Category>()
            {
                new Category()
                {
                    CategoryName = ">Memories",
                    ItemList = new List<CategoryItem>()
                    {
                        new CategoryItem(){ItemName = "1. *Normal" },
	                    new CategoryItem(){ItemName = "2. Restaurant" },
	                    new CategoryItem(){ItemName = "3. Crowd" },
                        new CategoryItem(){ItemName = "4. *Normal +10dB" }
                    }
                },
                new Category()
                {
                    CategoryName = ">Audio Streaming",
                    ItemList = new List<CategoryItem>()
                    {
                        new CategoryItem(){ItemName = "Enabled"},
                        new CategoryItem(){ItemName = "Automatic Streaming"},
                        new CategoryItem(){ItemName = "Hearing Aid Microphone Active"},
                    }
                },
                new Category()
                {
                    CategoryName = ">Medium Push and Hold",
                    ItemList = new List<CategoryItem>()
                    {
                        new CategoryItem(){ItemName = "Start/Stop Audio Stream"},
                    }
                },
            };
        }
		/// <summary>
		/// Both lists have public setters, so a consumer may replace them after construction.
		/// </summary>
		public List<Category> RightCategoryList { get; set; } 
		public List<Category> LeftCategoryList { get; set; } 
	}

	public class Category
	{
		/// <summary>
		/// The sample data never sets CategoryEnumName, so it stays null here.
		/// </summary>
		public string CategoryEnumName { get; set; }
		public string CategoryName { get; set; } 
		public List<CategoryItem> ItemList { get; set; }
	}

	public class CategoryItem
	{
		public string ItemName { get; set; }
		public string NoteText { get; set; }
		/// <summary>
		/// False for both null and empty NoteText; no sample item sets a note, so it is false for
		/// all of them.
		/// </summary>
		public bool HasNote => !string.IsNullOrEmpty(NoteText);
        public System.Action<ProFit.Application.FittingLogicCore.IFittingInstrument, ProFit.Application.FittingLogicCore.IFittingInstrument> PreliminaryAction { get; set; }
		/// <summary>
		/// Defaults to false; no sample item sets it.
		/// </summary>
		public bool IsRecommended { get; set; }
	}
}
