/*
 * Lists update statuses with explicit numbers from Mixed at 0 through ModificationRequest at 19,
 * so each name keeps a fixed integer. Undefined is 1, not 0, so a default-initialized value reads
 * as Mixed.
 */
namespace ProFit.OfficeSystem
{
    public enum UpdateStatus
    {
        Mixed                   = 0,
        Undefined               = 1,
        Transmitted             = 2,
        OrderReceived           = 3,
        Accepted                = 4,
        Declined                = 5,
        ManufacturerRequest     = 6,
        Modified                = 7,
        Cancelled               = 8,
        ProductionStatus        = 9,
        BackOrder               = 10,
        BackOrderFulfilled      = 11,
        ReceivedProduct         = 12,
        Shipped                 = 13,
        PartialShipped          = 14,
        MemoUpdate              = 15,
        OrderPlacedViaPrinter   = 16,
        RequestCancel           = 17,
        TransmissionIssue       = 18,
        ModificationRequest     = 19,
    }
}
