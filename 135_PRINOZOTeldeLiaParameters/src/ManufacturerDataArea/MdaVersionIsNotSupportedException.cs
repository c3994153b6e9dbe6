/*
 * Reports an MDA version that cannot be used; the message is chosen from the version's major
 * number, and the version travels through runtime serialization.
 */
using System;
using System.Runtime.Serialization;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    [Serializable]
    public class MdaVersionIsNotSupportedException : Exception
    {
        private const string NotBrandedDeviceMessageText = "Release Version or Development Version fields cannot be zero. Please re-brand the Fitting MDA using a valid Release & Development Versions.";
        private const string NotSupportedMdaVersionMessageText = "The aid was branded with a format this version of application does not support.";

        #region Members

        public Version Version { get; }

        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// The base constructor runs first. A major of 0, such as version 0.4, selects the
        /// not-branded text, and any other major, such as 2.1, selects the not-supported text. A
        /// null version also gets the latter, through ?., before ThrowIfNull sees it.
        /// </summary>
        public MdaVersionIsNotSupportedException(Version version) : base(version?.Major == 0 ? NotBrandedDeviceMessageText : NotSupportedMdaVersionMessageText)
        {
            Version = version.ThrowIfNull(nameof(version));
        }

        #endregion

        #region Overrides

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The Version key must match the one read back in the serialization constructor.
            info.AddValue("Version", Version);
        }

        #endregion

        #region Protected Constructors & Destructors

        protected MdaVersionIsNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Version = (Version)info.GetValue("Version", typeof(Version));
        }

        /// <summary>
        /// These protected constructors leave Version null.
        /// </summary>
        protected MdaVersionIsNotSupportedException()
        {
        }

        protected MdaVersionIsNotSupportedException(string s) : base(s)
        {
        }

        protected MdaVersionIsNotSupportedException(string s, Exception innerException) : base(s, innerException)
        {
        }

        #endregion
    }
}
