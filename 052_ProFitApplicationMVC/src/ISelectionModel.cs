/*
 * Describes a selection model for one office-system selection type. It exposes each side's
 * selection manager and accepts a new selection, reporting per-side validity. It also reports the
 * current side, the sides that hold a selection, the stored selections and whether any is dirty.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;

namespace ProFit.Application.MVC
{
   public interface ISelectionModel<OfficeSystemT>
   {
      ISelectionSide GetSelectionManagerSide(Side side);

   	void SynchronizeWithSelectionManager();
      void DisassociateFromSelectionManager();

      /// <summary>
      /// In SelectionModelBase a side is reported valid unless its selection is marked invalid.
      /// </summary>
      void SetCurrentSelection(OfficeSystemT selection, out bool leftValid, out bool rightValid);

      IPair<IOfficeSystemSidedSelection> OfficeSystemSelections { get; }
      
      FittingSide CurrentSide { get; }
      FittingSide SupportedSide { get; }

      bool IsDirty { get; }
    }
}
