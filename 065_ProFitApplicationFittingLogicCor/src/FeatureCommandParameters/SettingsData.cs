/*
 * Holds the receiver and acoustic coupling settings collected for one side. ReceiverType starts as
 * Unknown, ReceiverMatrix starts null, and the other enum properties take their default values.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.FeatureCommandParameters
{
   public class SettingsData
   {
      public RicReceiverType ReceiverType { get; set; } = RicReceiverType.Unknown;

      public Matrix? ReceiverMatrix { get; set; }

      public BteConnector Connector { get; set; }

      public TubeSize TubeSize { get; set; }

      public ModelingVent Vent { get; set; }

      public Earbud Earbud { get; set; }

      public Earpiece Earpiece { get; set; }
   }
}
