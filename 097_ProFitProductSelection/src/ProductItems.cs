/*
 * Defines a selectable product entry and a collection that can keep a single entry selected. When
 * an item becomes selected it calls its callback, and ProductItems.OnProductSelected, when passed
 * as that callback, clears IsSelected on every other selected entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.ProductSelection
{
	public class ProductItem : BaseNotifyPropertyChanged, IGroupItem
	{
		private string[] _features;
		private int _ID;
		private string _text;
		private bool _isSelected;
		private readonly Action<ProductItem> _isSelectedEvent;

		public ProductItem(int id, string text, string[] features, Action<ProductItem> isSelectedEvent)
		{
			_isSelectedEvent = isSelectedEvent;
			LoadLocalizedVariables(id, text, features);
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if(_isSelected != value)
				{
					_isSelected = value;
					OnPropertyChanged("IsSelected");
					// Only a change to true calls back, so clearing the other items from
					// OnProductSelected triggers no further callbacks.
					if(value && _isSelectedEvent != null)
					{
						_isSelectedEvent(this);
					}
				}
			}
		}

		public int ID
		{
			get
			{
				return _ID;
			}
		}

		public string[] Features
		{
			get
			{
				return _features;
			}
		}

		public string Text
		{
			get
			{
				return _text;
			}
		}

		/// <summary>
		/// ID, text and features are set only here and raise no change notification.
		/// </summary>
		private void LoadLocalizedVariables(int id, string text, string[] features)
		{
			_ID = id;
			_text = text;
			_features = features;
		}

		public bool IsCrosDevice
		{
			get; set;
		}
	}

	public class ProductItems : ObservableCollection<IGroupItem>
	{
		public void OnProductSelected(ProductItem item)
		{
			// sets selected from all others to false
			foreach(IGroupItem i in this.Where(i => i.IsSelected && i != item))
			{
				i.IsSelected = false;
			}
		}
	}
}
