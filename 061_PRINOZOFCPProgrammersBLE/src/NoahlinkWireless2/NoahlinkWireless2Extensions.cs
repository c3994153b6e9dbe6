/*
 * Casts a programmer to the Noahlink Wireless 2 interface and yields null when it does not
 * implement it.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    public static class NoahlinkWireless2Extensions
    {
        public static INoahlinkWireless2Programmer AsNoahlinkWireless2(this IProgrammer bleProgrammer)
            => bleProgrammer as INoahlinkWireless2Programmer;
    }
}
