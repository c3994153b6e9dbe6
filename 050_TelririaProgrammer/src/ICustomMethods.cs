using System.Security.Cryptography;

namespace Telriria.Programmer
{
    /// <summary>
    /// Helpers of the programmer library that stand outside any manager. A peer ID names the
    /// signaling room the programmer joins (<c>SendRoomJoin</c>), so a random one gives a room
    /// nobody else is in; the user reads it out to the remote app.
    /// </summary>
    public interface ICustomMethods
    {
        /// <summary>Eight characters of upper-case letters and digits, without 0/O and 1/I.</summary>
        static string GenerateRandomPeerID()
        {
            const string alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var chars = new char[8];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
            }

            return new string(chars);
        }
    }
}
