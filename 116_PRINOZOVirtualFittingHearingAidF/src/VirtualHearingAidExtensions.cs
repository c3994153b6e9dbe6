using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid.Factory
{
    /// <summary>
    /// Class VirtualHearingAidExtensions.
    /// </summary>
    public static class VirtualHearingAidExtensions
    {
        /// <summary>
        /// Gets json string out of a VHA.
        /// </summary>
        /// <param name="self">The VHA.</param>
        /// <param name="serializer">a <see cref="ISerializer{IVirtualHearingAid}"/> to use.</param>
        /// <returns>The serialized string.</returns>
        public static string Serialize(this IVirtualHearingAid self, ISerializer<IVirtualHearingAid> serializer = null)
        {
            // With no serializer given, a JSON serializer is built with the Null factory, null
            // parameter access and uninitialized patient and target data. It is fit only for
            // writing a hearing aid out, since anything that would need those services to read one
            // back gets null or uninitialized values.
            if (serializer == null)
            {
                serializer = VirtualHearingAidSerializer.CreateJsonSerializer(NullVirtualHearingAidFactory.Common, NullParameterPropertyAndQuantizationAccess.Common, NotifyingPatientData.Uninitialized, NotifyingTargetPreferences.Uninitialized);
            }
            return serializer.SerializeToString(self);
        }
    }
}
