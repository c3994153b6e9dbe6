/*
 * Immutable record grouping four identifying strings for an adapter, compared by value.
 */
namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

public record AdapterIdentifiers(string Description, string VidAndPid, string Id, string EnumerationServiceId);
