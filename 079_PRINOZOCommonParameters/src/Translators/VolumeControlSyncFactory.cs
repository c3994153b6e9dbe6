using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.Parameters.Translators
{
    /// <summary>
    /// Custom translators of the volume control synchronization parameters. No file of this source
    /// names those parameters or their translation, so it holds none and supports no device.
    /// </summary>
    public class VolumeControlSyncFactory : CustomTranslatorFactory
    {
        public override bool IsComponentSupportedFor(ICustomTranslatorDiscoveryContext context) => false;

        public override CustomTranslatorAssociations CreateTranslatorAssociations(ICustomTranslatorDiscoveryContext context) => new CustomTranslatorAssociations();
    }
}
