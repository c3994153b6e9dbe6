/*
 * Holds one product group's label, its items and the item chosen for each ear, and reports a
 * change of either choice through SelectionChanged together with the side. ProductGroups is a
 * plain observable list of these groups.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.ProductSelection
{
	public class ProductGroup : BaseNotifyPropertyChanged
	{
		private readonly ProductItems _productItems = new ProductItems();
		private string _text = "";
		private ProductItem _selectedProductItemLeft;
		private ProductItem _selectedProductItemRight;

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				SetProperty(ref _text, value, "Text");
			}
		}

		public ProductItems ProductItems
		{
			get
			{
				return _productItems;
			}
		}

		public ProductItem SelectedProductItemLeft
		{
			get
			{
				// If no choice has been made, the first item becomes the choice. The cast throws
				// if that item is an IGroupItem of another type, and an empty list gives null,
				// which is tried again on the next read.
				if(_selectedProductItemLeft == null)
				{
					_selectedProductItemLeft = (ProductItem)ProductItems.FirstOrDefault();
				}
				return _selectedProductItemLeft;
			}
			set
			{
				SetProperty(ref _selectedProductItemLeft, value, "SelectedProductItemLeft");
				// The callback runs after every set, whether or not SetProperty found that the
				// value changed.
				if(SelectionChanged != null)
				{
					SelectionChanged(FittingSide.Left);
				}
			}
		}

		public ProductItem SelectedProductItemRight
		{
			get
			{
				if(_selectedProductItemRight == null)
				{
					_selectedProductItemRight = (ProductItem)ProductItems.FirstOrDefault();
				}
				return _selectedProductItemRight;
			}
			set
			{
				SetProperty(ref _selectedProductItemRight, value, "SelectedProductItemRight");
				if(SelectionChanged != null)
				{
					SelectionChanged(FittingSide.Right);
				}
			}
		}

		internal Action<FittingSide> SelectionChanged
		{
			get;
			set;
		}
	}

	public class ProductGroups : ObservableCollection<ProductGroup>
	{
		public ProductGroups()
		{
		}
	}
}
