/*
 * Declares asynchronous access to equalizer settings by preset. GetPresetEqualizerAsync returns an
 * IPresetEqualizer for one preset index, and positions are then read, changed and committed
 * through that object.
 */
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.CalteVo.FirmwareServices.Equalizer
{
    public interface IEqualizerAccess
    {
        Task<IPresetEqualizer> GetPresetEqualizerAsync(int presetIndex);
    }
}
