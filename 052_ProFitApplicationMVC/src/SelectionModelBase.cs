/*
 * Keeps a selection manager and a pair of per-side selection models, which are created through
 * abstract factory methods in the constructor. SetCurrentSelection fills the manager, then places
 * the selection and its sibling on their sides and reports each side's validity. CurrentSide
 * changes raise a weak SideChanged event and PropertyChanged. Dispose releases both sides and
 * clears them.
 */
using PRINOZO.App.HearingAid.PC;

using PRINOZO.Common.ComponentFramework.Data;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using System;
using System.ComponentModel;
using System.Linq;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using Shared.Framework.Components;

namespace ProFit.Application.MVC
{
   public abstract class SelectionModelBase<ManagerT, OfficeSystemT> : ISelectionModel<OfficeSystemT>, INotifyPropertyChanged, IDisposable
      where OfficeSystemT : IOfficeSystemSidedSelection
   {
      private readonly ManagerT _SelectionManager;

      private FittingSide _CurrentSide = FittingSide.Undefined;

      private IPair<ISelectionModelSide> _selectionModelSides;

      public SelectionModelBase()
      {
         // These abstract calls run from the base constructor, before any derived constructor
         // body, so derived fields assigned there are still unset.
         _SelectionManager = CreateSelectionManager();

         _selectionModelSides = new Pair<ISelectionModelSide>
                                (
                                 CreateSelectionModelSide(Side.Left),
                                 CreateSelectionModelSide(Side.Right)
                                );
      }

      protected abstract ManagerT CreateSelectionManager();
      public abstract void SynchronizeWithSelectionManager();
      protected abstract void PopulateSelectionManager(OfficeSystemT selection);
      public abstract ISelectionSide GetSelectionManagerSide (Side side);
      protected abstract  ISelectionModelSide CreateSelectionModelSide(Side side);
      
      public ManagerT SelectionManager => _SelectionManager;

      public virtual void DisassociateFromSelectionManager()
      {
         _selectionModelSides.Right.Selection = null;
         _selectionModelSides.Left.Selection = null;
      }

      protected ISelectionModelSide GetSide(Side side)
      {
         return _selectionModelSides[side];
      }
      
      public FittingSide CurrentSide
      {
         get => _CurrentSide;
         set
         {
            // Setting the same side again raises no events.
            if (value == _CurrentSide)
               return;
            
            _CurrentSide = value;
            OnSideChanged(EventArgs.Empty);
            NotifyPropertyChanged(nameof(CurrentSide));
         }
      }

      private WeakMulticastDelegate<EventHandler> _SideChanged;

      private void OnSideChanged(EventArgs args)
      {
         _SideChanged?.Invoke(this, args);
      }

      /// <summary>
      /// The handlers are kept through WeakMulticastDelegate, so subscribing does not by itself
      /// keep the subscriber alive.
      /// </summary>
      [WeakEvent(nameof(_SideChanged))]
      public event EventHandler SideChanged
      {
         add => WeakMulticastDelegate<EventHandler>.Add(ref _SideChanged, value);
         remove => WeakMulticastDelegate<EventHandler>.Remove(ref _SideChanged, value);
      }

      public FittingSide SupportedSide
      {
         get
         {
            SideHelper side = new SideHelper();
            // Each side that holds a selection is added to a SideHelper. For example, if only
            // Right has one, only Right is added and SideHelper decides the resulting FittingSide.
            foreach (var currentSide in new[] { Side.Right, Side.Left })
            {
               if (_selectionModelSides[currentSide].HasSelection)
               {
                  side.Add(currentSide);
               }
            }

            return side.Side;
         }
      }

      public virtual void SetCurrentSelection(OfficeSystemT selection, out bool leftValid, out bool rightValid)
      {
         PopulateSelectionManager(selection);

         // Throws ArgumentException if the selection's side is Unknown.
         var side = SideUtil.GetDormerex2Side(selection.Side);

         var otherSide = side.GetOtherSide();
         var otherSideSelection = OfficeSystemUtil.GetSibling(selection);

         // With no sibling, any selection left on the other side of the manager is cleared, so a
         // one-sided selection does not keep a stale opposite side.
         if (otherSideSelection == null)
         {
            if (GetSelectionManagerSide(otherSide).HasSelection)
            {
               GetSelectionManagerSide(otherSide).ClearSelection();
            }
         }

         GetSide(side).Selection = selection;
         // The other side gets the sibling, which may be null.
         GetSide(otherSide).Selection = otherSideSelection;

         leftValid = !_selectionModelSides.Left.IsInvalidSelection;
         rightValid = !_selectionModelSides.Right.IsInvalidSelection;
      }

      public IPair<IOfficeSystemSidedSelection> OfficeSystemSelections
      {
         get { return _selectionModelSides.Convert<IOfficeSystemSidedSelection>(s => s.Selection); }
      }

      /// <summary>
      /// Dirty as soon as either side is dirty.
      /// </summary>
      public bool IsDirty => _selectionModelSides.Any(x => x.IsDirty);

      public virtual void Dispose()
      {
         _selectionModelSides.Left.Dispose();
         _selectionModelSides.Right.Dispose();
         
         // The sides are released, then nulled, so the model cannot be used after Dispose.
         _selectionModelSides.Left = null;
         _selectionModelSides.Right = null;

         _CurrentSide = FittingSide.None;
      }

      public abstract void ResetOfficeSystemData (FittingSide side);

      public event PropertyChangedEventHandler PropertyChanged;

      protected void NotifyPropertyChanged(String info)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
      }
   }
}
