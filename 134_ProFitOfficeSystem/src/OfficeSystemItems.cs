/*
 * Keeps an ordered, validated list of office system items on top of CollectionBase. Each add,
 * insert, replace or remove through List passes OnValidate, which enforces the read-only flag,
 * rejects null and, when an item type was given, rejects other types. AddRange relies on that
 * validation to undo a partly added range. IsDirty polls each IOfficeSystemItem, and Sort orders
 * items by creation date, then type rank, then side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ProFit.OfficeSystem
{
    public class OfficeSystemItems : CollectionBase, IOfficeSystemItems
    {
        #region Variables
        /// <summary>
        /// Changed only through SetReadOnly; when true, OnValidate and Clear throw
        /// ReadOnlyException. Reverse and Sort work on InnerList and are not affected.
        /// </summary>
        private bool _readOnly;
        /// <summary>
        /// Required item type; null accepts any non-null object.
        /// </summary>
        private Type _itemType;
        #endregion // Variables
        #region Constants
        private const string TYPE_ERROR = "value must be of type {0}.";
        #endregion // Constants
        #region Constructor
        public OfficeSystemItems() : this( null )
        {
        }// public OfficeSystemItems()

        /// <summary>
        /// itemType can be a base class or an interface, because membership is tested with
        /// IsInstanceOfType and derived types pass.
        /// </summary>
        public OfficeSystemItems( Type itemType )
		{
		    _itemType = itemType;
		}// public OfficeSystemItems( Type itemType )
        #endregion // Constructor
		#region Methods
        /// <summary>
        /// Returns true as soon as one item reports dirty. Entries that are not IOfficeSystemItem
        /// are skipped, so an empty list is never dirty.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                foreach ( object item in this.List )
                {
                    IOfficeSystemItem officeSystemItem = item as IOfficeSystemItem;

                    if ( officeSystemItem != null )
                    {
                        if ( officeSystemItem.IsDirty )
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }// public bool IsDirty

        /// <summary>
        /// Setting goes through List, so the new value is validated the same way as an add.
        /// </summary>
        public IOfficeSystemBaseItem this[int index]
        {
            get { return (IOfficeSystemBaseItem)this.List[index]; }
            set { this.List[index] = value; }
        }// public IOfficeSystemBaseItem this[int index]

        /// <summary>
        /// Returns the zero-based index at which the item was appended.
        /// </summary>
        public int Add( IOfficeSystemBaseItem item )
        {
            return this.List.Add( item );
        }// public int Add( IOfficeSystemBaseItem item )

        /// <summary>
        /// Each add is validated. If one throws ArgumentException, the items already added from
        /// this call are removed and the exception rethrown. Example: with 3 items present, if the
        /// third of 4 new items fails, successCount is 2 and RemoveRange(3, 2) drops the two added.
        /// A null array throws on items.Length before anything is added.
        /// </summary>
        public void AddRange( IOfficeSystemBaseItem[] items )
        {
            int successCount = -1;
            int beforeRangeCount = this.List.Count;

            try
            {
                for ( successCount = 0; successCount < items.Length; successCount++ )
                {
                    this.List.Add( items[successCount] );
                }
            }
            catch ( ArgumentException )
            {
                if ( successCount > 0 )
                {
                    this.InnerList.RemoveRange( beforeRangeCount, successCount );
                }

                throw;
            }
        }// public void AddRange( IOfficeSystemBaseItem[] items )

        /// <summary>
        /// Valid indexes run from 0 to Count; inserting at Count appends.
        /// </summary>
        public void Insert( int index, IOfficeSystemBaseItem item )
        {
            this.List.Insert( index, item );
        }// public void Insert( int index, IOfficeSystemBaseItem item )

        /// <summary>
        /// Passes through OnValidate first, so the read-only, null and type rules apply to removal
        /// too.
        /// </summary>
        public void Remove( IOfficeSystemBaseItem item )
        {
            this.List.Remove( item );
        }// public void Remove( IOfficeSystemBaseItem item )

        /// <summary>
        /// Matches items with their Equals and returns -1 when none matches.
        /// </summary>
        public int IndexOf( IOfficeSystemBaseItem item )
        {
            return this.List.IndexOf( item );
        }// public int IndexOf( IOfficeSystemBaseItem item )

        public bool Contains( IOfficeSystemBaseItem item )
        {
            return this.List.Contains( item );
        }// public bool Contains( IOfficeSystemBaseItem item )

        /// <summary>
        /// Clearing does not pass through OnValidate, so the read-only check is made here. Because
        /// this hides rather than overrides, the check runs only when Clear is called through this
        /// class or IOfficeSystemItems.
        /// </summary>
        public new void Clear()
        {
            this.CheckReadOnly();
            this.List.Clear();
        }// public new void Clear()

        private void CheckReadOnly()
        {
            if ( _readOnly )
            {
                throw new ReadOnlyException();
            }
        }// private void CheckReadOnly()

        public void SetReadOnly( bool readOnly )
        {
            _readOnly = readOnly;
        }// public void SetReadOnly( bool readOnly )

        /// <summary>
        /// Runs before CollectionBase changes the list, so a throw here leaves the list unchanged.
        /// </summary>
        protected override void OnValidate( object item )
        {
            CheckReadOnly();

            if ( item == null )
            {
                throw new ArgumentNullException( "item" );
            }

            if ( _itemType == null )
            {
                return;
            }

            if ( !_itemType.IsInstanceOfType( item ) )
            {
                throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, TYPE_ERROR, _itemType.FullName ) );
            }
        }// protected override void OnValidate( object item )

        /// <summary>
        /// Equal only with the same count and pairwise-equal items at each index, so order matters.
        /// </summary>
        public override bool Equals( object obj )
        {
            OfficeSystemItems that = obj as OfficeSystemItems;

            if ( that == null || this.List.Count != that.Count )
            {
                return false;
            }

            for ( int i = 0; i < this.Count; i++ )
            {
                if ( !this.List[i].Equals( that[i] ) )
                {
                    return false;
                }
            }

            return true;
        }// public override bool Equals( object obj )

        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }// public override int GetHashCode()

        /// <summary>
        /// Works on InnerList, so neither validation nor the read-only flag applies.
        /// </summary>
        public void Reverse()
        {
            this.InnerList.Reverse();
        }// public void Reverse()

        /// <summary>
        /// ArrayList.Sort is not stable, so items the comparer ranks equal may swap places.
        /// </summary>
        public void Sort()
        {
            this.InnerList.Sort( new Comparer() );
        }// public void Sort()

        /// <summary>
        /// Compares by creation date, then by the rank of the type, then by side.
        /// </summary>
        private class Comparer : IComparer
        {
            public int Compare( object x, object y )
            {
                IOfficeSystemItem itemX = x as IOfficeSystemItem;
                IOfficeSystemItem itemY = y as IOfficeSystemItem;

                if ( object.ReferenceEquals( itemX, itemY ) )
                {
                    return 0;
                }

                // Entries that are not IOfficeSystemItem, null included, sort before items; two of
                // them compare equal because both casts yield null.
                if ( itemX == null )
                {
                    return -1;
                }

                if ( itemY == null )
                {
                    return 1;
                }

                // An earlier CreateDate sorts first; the type rank and the side only break exact
                // date ties.
                if ( itemX.CreateDate < itemY.CreateDate )
                {
                    return -1;
                }
                else if ( itemX.CreateDate > itemY.CreateDate )
                {
                    return 1;
                }

                // Example with equal dates: HearingAid ranks 0 and Fitting 1, so the hearing aid
                // comes first. A type missing from the list, such as an obsolete one, ranks -1 and
                // comes before both.
                int itemXsortOrder = GetSortOrder(itemX.SpecificType);
                int itemYsortOrder = GetSortOrder(itemY.SpecificType);

                if (itemXsortOrder < itemYsortOrder)
                {
                    return -1;
                }
                else if (itemXsortOrder > itemYsortOrder)
                {
                    return 1;
                }

                // The side comes from the fitting interface when the item is a fitting, else from
                // the sided-selection interface. An item with neither has no side and ties here.
                OfficeSystemSide? itemXSide = (itemX as IOfficeSystemFitting)?.Side ??
                                             (itemX as IOfficeSystemSidedSelection)?.Side;

                OfficeSystemSide? itemYSide = (itemY as IOfficeSystemFitting)?.Side ??
                                             (itemY as IOfficeSystemSidedSelection)?.Side;

                // When both sides are known, equal sides tie, a Left x sorts first, and any other
                // x sorts after y.
                if ( itemXSide != null && itemYSide != null)
                {
                    if ( itemXSide == itemYSide )
                    {
                        return 0;
                    }
                    if ( itemXSide == OfficeSystemSide.Left )
                    {
                        return -1;
                    }
                    return 1;
                }

                return 0;
            }// public int Compare( object x, object y )

            private int GetSortOrder(OfficeSystemType officeSystemType)
            {
                return officeSystemTypeSortOrder.IndexOf(officeSystemType);
            }

            /// <summary>
            /// Rank is the index in this list; a new list is built for each comparer, and Sort
            /// creates one comparer per call.
            /// </summary>
            List<OfficeSystemType> officeSystemTypeSortOrder = new List<OfficeSystemType>()
            {
                OfficeSystemType.HearingAid,
                OfficeSystemType.Fitting,
                OfficeSystemType.DummySelection,
                OfficeSystemType.Unknown,
                OfficeSystemType.Audiogram,
                OfficeSystemType.Client,
                OfficeSystemType.User,
                OfficeSystemType.Root,
                OfficeSystemType.Token
            };
    }// private class Comparer : IComparer
        #endregion // Methods
    }// public class OfficeSystemItems : CollectionBase, IOfficeSystemItems
}// namespace ProFit.OfficeSystem
