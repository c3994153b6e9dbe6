/*
 * Runs a challenge and response exchange with the device. It asks for a 16-byte challenge, derives
 * a 16-byte answer from that challenge and a caller-supplied secret key, and sends the answer
 * back, throwing if the device reports failure. Encrypt builds the answer in two stages of sixteen
 * DoRound passes. Each pass computes four nibble-table checksums of its data with CalculateCrc,
 * one per 4-byte slice of its key, and then rotates the key by one byte.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <summary>
    ///     This class implements the command and response to Authenticate
    /// </summary>
    /// <remarks>
    /// This command will authenticate a Tandem aid.  Because aids may be configured outside
    /// of the factory, this protocol and secret may not be known to some software.
    /// </remarks>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.AuthenticateV1 instead.", false)]
    public class SystemAuthenticateCommand : ISystemAuthenticateCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Builds the command that carries the computed answer, and CommandCode and
        /// CapabilityBitIndex report this command's values.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemAuthenticateCommandFactory _authenticateCommandFactory = null;

        /// <summary>
        /// Builds the challenge request, a separate device command, so its code and capability bit
        /// are exposed through the Challenge properties.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemGetAuthenticationChallengeCommandFactory _challengeCommandFactory = null;

        public byte CommandCode => _authenticateCommandFactory.CommandCode;

        public int CapabilityBitIndex => _authenticateCommandFactory.CapabilityBitIndex;

        public byte ChallengeCommandCode => _challengeCommandFactory.CommandCode;

        public int ChallengeCapabilityBitIndex => _challengeCommandFactory.CapabilityBitIndex;

        /// <summary>
        /// The challenge must be fetched first because the answer depends on it. If the challenge
        /// is not 16 bytes, Encrypt throws before the answer command is ever sent.
        /// </summary>
        public async Task AuthenticateAsync(byte[] secretKey)
        {
            var challengeCommand = _challengeCommandFactory.CreateCommand();
            var challenge = await _commandProcessor.ExecuteCommandAsync(challengeCommand).ConfigureAwait(false);

            var response = Encrypt(challenge, secretKey);

            var authenticationCommand = _authenticateCommandFactory.CreateCommand(response);
            var success = await _commandProcessor.ExecuteCommandAsync(authenticationCommand).ConfigureAwait(false);
            // A false reply becomes an InvalidOperationException, so a task that completes
            // normally means the device accepted the answer.
            if (!success)
            {
                throw new InvalidOperationException("The hearing aid rejected an authentication attempt.");
            }
        }

        // This calculates the response given the challenge and the stored secret
        internal static byte[] Encrypt(byte[] data, byte[] secretKey)
        {
            // DoRound always returns 16 bytes (four 4-byte checksums), and the result is the
            // transformed challenge, so a 16-byte challenge yields a 16-byte answer.
            if (data.Length != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(data), FormattableString.Invariant($"The authentication challenge received from the aid was {data.Length} bytes. Expected 16 bytes."));
            }

            // Fixed 16-byte key block for the first stage. Sixteen one-byte rotations bring it
            // back to its starting order.
            var crcSeed = new byte[]
            {
                0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
            };


            // In the first stage the secret key is the data, and each pass replaces it with four
            // checksums seeded from the fixed block. Rebinding the local secretKey leaves the
            // caller's array untouched, because DoRound builds new arrays.
            for (var i = 0; i < 16; ++i)
            {
                (crcSeed, secretKey) = DoRound(crcSeed, secretKey);
            }

            // In the second stage the derived key seeds the checksums and rotates on each pass,
            // while the challenge is replaced by its checksums sixteen times.
            for (var i = 0; i < 16; ++i)
            {
                (secretKey, data) = DoRound(secretKey, data);
            }

            return data;
        }

        /// <summary>
        /// Splits the key into four seeds (bytes 0–3, 4–7, 8–11 and 12–15) and checksums the whole
        /// data once per seed, appending each 4-byte result in turn. It also rotates the key left
        /// by one byte, so [k0, k1, …, k15] becomes [k1, …, k15, k0] and the next pass uses
        /// different seeds.
        /// </summary>
        private static Tuple<byte[], byte[]> DoRound(byte[] key, byte[] data)
        {
            var result = new global::System.Collections.Generic.List<byte>();

            for (var i = 0; i < 16; i += 4)
            {
                var seed = key
                            .Skip(i)
                            .Take(4)
                            .ToArray();

                result.AddRange(CalculateCrc(data, seed));
            }

            var firstByte = new[] { key[0] };

            key = key
                .Skip(1)
                .Concat(firstByte)
                .ToArray();

            return Tuple.Create(key, result.ToArray());
        }

        /// <summary>
        /// Starts from the seed read as a uint and feeds each data byte in two 4-bit steps, high
        /// nibble first. Empty data returns the seed's value converted back to four bytes.
        /// </summary>
        private static byte[] CalculateCrc(byte[] data, byte[] seed)
        {
            uint[] lookupTable =
            {
                0x0, 0x04C11DB7, 0x09823B6E, 0x0D4326D9, 0x130476DC, 0x17C56B6B, 0x1A864DB2, 0x1E475005,
                0x2608EDB8, 0x22C9F00F, 0x2F8AD6D6, 0x2B4BCB61, 0x350C9B64, 0x31CD86D3, 0x3C8EA00A, 0x384FBDBD
            };

            var crc = seed.GetUInt32(0, false);

            foreach (var t in data)
            {
                // The table index is the current nibble XORed with the top four bits of the
                // running value; for byte 0xA5 this step uses 0xA ^ (crc >> 28).
                var index = (uint)((t >> 4) ^ (crc >> 28)) & 0x0F;
                // The value is shifted left by four and XORed with the table entry, and the shift
                // drops the four bits just used.
                crc = (uint)(crc << 4) ^ lookupTable[index];

                // Only the low nibble of t survives the mask, since crc >> 28 never exceeds 0x0F;
                // for 0xA5 this gives 0x5 ^ the new top nibble.
                index = (uint)(((t) ^ (crc >> 28)) & 0x0F);
                crc = (uint)(crc << 4) ^ lookupTable[index];

                crc &= 0xFFFFFFFF;
            }

            // The running value is converted with ToLittleEndianBytes to exactly four bytes, which
            // is what keeps DoRound's output at 16 bytes.
            return crc.ToLittleEndianBytes(4);
        }

    }
}
