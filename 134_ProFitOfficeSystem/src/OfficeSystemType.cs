/*
 * Numbers the kinds of office system object. The values are explicit, so obsolete entries keep
 * their slots and later entries keep their numbers; OfficeSystemInfo writes and reads SpecificType
 * by name rather than by number.
 */
namespace ProFit.OfficeSystem
{
	public enum OfficeSystemType
	{
		Unknown = 0,
        Audiogram = 1,
        HearingAid = 2,
        Earmold_OBSOLETE = 3,
        Fitting = 4,
        StockItem_OBSOLETE = 5,
        Warranty_OBSOLETE = 6,
        Repair_OBSOLETE = 7,
        Order_OBSOLETE = 8,
        Client = 9,
        User = 10,
        Root = 11,
        Token = 12,
        DataLogger_OBSOLETE = 13,
	    ElectronicOrder_OBSOLETE = 14,
	    ElectronicOrderItem_OBSOLETE = 15,
	    ElectronicUpdate_OBSOLETE = 16,
        DummySelection = 17
    }// public enum OfficeSystemType
}// namespace ProFit.OfficeSystem
