namespace PRINOZO.Common.EAModel.Implementation.ElectricalFirmware {
    public static class ExtendCompositeModelTransformationFourSegment {
        public static IModelStageCollection CreateModelWithMecoStandIn(this IModelStageCollection model,
                                                                       MECGainStage mecoGainStandIn,
                                                                       OCLChannelGainStage mecoOclStandIn) {
            var inputPowerStage = model.GetStageByClass<FirmwareInputPowerWidebandStage>().Clone();
            var outputStage = model.GetStageByClass<FirmwareOutputWidebandStage>().Clone();

            return model.Replace(new IModelStage[] { mecoGainStandIn, mecoOclStandIn, inputPowerStage, outputStage });
        }
    }
}
