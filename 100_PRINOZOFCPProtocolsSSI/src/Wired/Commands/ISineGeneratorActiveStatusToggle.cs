namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISineGeneratorActiveStatusToggle : ISineGeneratorActiveStatus
    {
        /// <summary>
        /// Setting it starts or stops the device's sine generator (the tone generators of 022 do).
        /// </summary>
        new bool IsSineGeneratorActive { get; set; }
    }
}
