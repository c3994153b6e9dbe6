/*
 * Defines receiver models as named StringEnumerationBase instances, each carrying its text value:
 * L, M, P, UP, UPMinus and UPW. The parameterless constructor passes no value to the base type.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public class CustomCasedReceiverModel : StringEnumerationBase<CustomCasedReceiverModel>
    {
        public static CustomCasedReceiverModel L = new CustomCasedReceiverModel("L");
        public static CustomCasedReceiverModel M = new CustomCasedReceiverModel("M");
        public static CustomCasedReceiverModel P = new CustomCasedReceiverModel("P");
        public static CustomCasedReceiverModel UP = new CustomCasedReceiverModel("UP");
        public static CustomCasedReceiverModel UPMinus = new CustomCasedReceiverModel("UPMinus");
        public static CustomCasedReceiverModel UPW = new CustomCasedReceiverModel("UPW");

        public CustomCasedReceiverModel()
        {
        }

        public CustomCasedReceiverModel(string receiverModel)
            : base(receiverModel)
        {
        }
    }
}
