namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;
    using System.Collections.Generic;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

    /// <summary>
    /// Sets up NFMI test parameters on the device.
    /// </summary>
    public class SetTestParametersCommand : ISetTestParametersCommand, ICapabilityDependentCommand
    {
        /// <summary>The parent command code for this sub command.</summary>
        public const byte NfmiParentCommandCode = 0x26;

        /// <summary>The sub command code for setting up NFMI test parameters.</summary>
        public const byte SetupNfmiTestParametersSubCommandCode = 0x03;

        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;

        /// <summary>
        /// Setups the NFMI test parameters.
        /// </summary>
        /// <param name="txPower">The transmit power.</param>
        /// <param name="carrierFrequencyMultiplier">The carrier frequency multiplier.</param>
        /// <param name="isJoiner">if set to <c>true</c> [is joiner].</param>
        /// <param name="isautomaticAudioMutingOn">The isautomatic audio muting on.</param>
        /// <exception cref="ArgumentException">At least one of the parameters for this command should not be null</exception>
        public void SetupNfmiTestParameters(int? txPower, int? carrierFrequencyMultiplier, bool? isJoiner, bool? isautomaticAudioMutingOn)
        {
            var commandTransferLength = CalculateTransferLength(txPower, carrierFrequencyMultiplier, isJoiner, isautomaticAudioMutingOn);
            // Zero means every argument was null; sending a command with no tags is refused.
            if(commandTransferLength == 0)
            {
                throw new ArgumentException("At least one of the parameters for this command should not be null");
            }

            var commandParameters = new List<byte>(commandTransferLength);
            // Puts a 3-byte big-endian length before the tag/value pairs; the capacity passed
            // above is only a hint.
            commandParameters.AddRange(commandTransferLength.To24BitBigEndianInt());

            if(txPower.HasValue)
            {
                // Range is 0 to 126, so the byte cast cannot wrap.
                txPower.Value.ThrowIfOutOfBounds(nameof(txPower), 0, 126);
                commandParameters.Add(0x00);
                commandParameters.Add((byte)txPower.Value);
            }

            if(carrierFrequencyMultiplier.HasValue)
            {
                // Range is 0x15 to 100, which is 21 to 100.
                carrierFrequencyMultiplier.Value.ThrowIfOutOfBounds(nameof(carrierFrequencyMultiplier), 0x15, 100);
                // Tags are written in the fixed order 0x00, 0x01, 0x02, 0x07, and only for the
                // arguments that were supplied.
                commandParameters.Add(0x01);
                commandParameters.Add((byte)carrierFrequencyMultiplier.Value);
            }
            
            if(isJoiner.HasValue)
            {
                byte value = isJoiner.Value ? (byte) 0x01 : (byte) 0x00;
                commandParameters.Add(0x02);
                commandParameters.Add(value);
            }
            
            if (isautomaticAudioMutingOn.HasValue)
            {
                // A boolean is encoded as 0x01 for true and 0x00 for false, matching the joiner
                // flag.
                var value = isautomaticAudioMutingOn.Value ? (byte)0x01 : (byte)0x00;
                commandParameters.Add(0x07);
                commandParameters.Add(value);
            }
            
            this._subCommandExecutor.ExecuteCommand(
                NfmiParentCommandCode, SetupNfmiTestParametersSubCommandCode, commandParameters.ToArray(commandParameters.Count));
        }

        /// <summary>
        /// Each non-null argument adds 2 bytes, one tag and one value. For example, three arguments
        /// given gives 6. The 3-byte length prefix is not counted.
        /// </summary>
        private static int CalculateTransferLength(params object[] commandParameters)
        {
            // tag + value for each parameter

            var transferLength = 0;
            foreach(var p in commandParameters)
            {
                if(p != null)
                {
                    transferLength += 2;
                }
            }

            return transferLength;
        }

        /// <summary>
        /// Determines whether the command is available for the specified capabilities.
        /// </summary>
        /// <param name="capabilities">The capabilities reported by the device.</param>
        /// <returns>
        /// <c>true</c> if the command is available for the specified capabilities, <c>false</c> otherwise.
        /// </returns>
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // Availability depends only on the NfmiSetTestParameters capability, not on the memory
            // banks.
            return capabilities.Contains(Capability.NfmiSetTestParameters);

        }
    }
}
