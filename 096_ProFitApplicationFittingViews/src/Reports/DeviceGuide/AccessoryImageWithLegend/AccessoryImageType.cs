/*
 * Lists the accessory images for the device guide legend; Undefined is -1, so ParisMfa starts at
 * 0.
 */
namespace ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend;

public enum AccessoryImageType
{
    Undefined = -1,
    ParisMfa,
    ParisTvs,
    AftonTvs,
    MiniRemoteMic,
    NuanceTableMic,
    StarLink2,
    LEAudioRemoteMic,
    LEAudioTableMic,
}
