/*
 * Layers the selection contracts. A selection carries a product, quantity, stock flag and part
 * number. A sided selection adds a side and a sibling that is also a sided selection. A selection
 * with fitting adds a fitting and a serial number on top of that.
 */
namespace ProFit.OfficeSystem
{
	public interface IOfficeSystemSelection : IOfficeSystemItem
    {
        string ProductName { get; set; }
        int Quantity { get; set; }
        bool StockItem { get; set; }
        string PartNumber { get; set; }
    }// public interface IOfficeSystemSelection : IOfficeSystemItem
    
    public interface IOfficeSystemSelectionWithFitting : IOfficeSystemSidedSelection
    {
        IOfficeSystemFitting Fitting { get; set; }
        string SerialNumber { get; set; }
    }// public interface IOfficeSystemSelectionWithFitting : IOfficeSystemSidedSelection
    
    public interface IOfficeSystemSidedSelection : IOfficeSystemSelection
    {
        OfficeSystemSide Side { get; set; }
        IOfficeSystemSidedSelection Sibling { get; set; }
    }// public interface IOfficeSystemSidedSelection : IOfficeSystemSelection
}// namespace ProFit.OfficeSystem
