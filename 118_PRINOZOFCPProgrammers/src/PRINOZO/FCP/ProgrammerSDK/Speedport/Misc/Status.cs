/*
 * Holds a result code, a logged-in flag and a login handle exactly as passed to the constructor.
 * Each property reads and writes its backing field directly, with no validation or conversion.
 */
namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    public class Status
    {
        private byte m_resultCode;
        private byte m_loggedInFlag;
        private uint m_loginHandle;

        public Status(byte resultCode, byte loggedInFlag, uint loginHandle)
        {
            m_resultCode = resultCode;
            m_loggedInFlag = loggedInFlag;
            m_loginHandle = loginHandle;
        }

        public byte ResultCode { get => m_resultCode; set => m_resultCode = value; }

        public byte LoggedInFlag { get => m_loggedInFlag; set => m_loggedInFlag = value; }

        public uint LoginHandle { get => m_loginHandle; set => m_loginHandle = value; }
    }
}
