/*
 * Exposes the set of DSP channels that a definition provides.
 */
namespace PRINOZO.FCP.FirmwareServices.DspChannels;

public interface IDspChannelDefinition
{
    DspChannelCollection DspChannelSet { get; }
}
