namespace ProFit.RemoteProgramming.Data.CloudResponses
{
    /// <summary>
    /// Login result; the error arrives as a string, not an enum.
    /// </summary>
    public class HimsaLoginResponse
    {
        /// <summary>
        /// Response when HIMSA is successfully made.
        /// </summary>
        /// <param name="loginResponseId">The id returned when the user is created.</param>
        /// <param name="error">Enum error string.</param>
        public HimsaLoginResponse(string loginResponseId, string error)
        {
            LoginResponseId = loginResponseId;
            Error = error;
        }

        public string LoginResponseId { get; set; }

        public string Error { get; set; }
    }
}
