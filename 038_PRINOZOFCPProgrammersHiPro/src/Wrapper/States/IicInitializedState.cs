/*
 * Performs IIC reads and writes once the programmer is connected. Before each transfer it checks
 * that the length is from 1 to 1500, selects the side, sets the IIC spec with the shifted device
 * address, enables high speed and runs the init command sequence. A read then fetches the data in
 * packets of at most 400 bytes. A write loads its bytes first and then starts the IIC write. Any
 * false result or non-zero status becomes a HiProException, and IO is disabled after a successful
 * transfer.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper.States
{
    internal class IicInitializedState : ConnectedState
    {
        /// <summary>
        /// Set only by the constructor that takes an override, which also passes the same value to
        /// the base state.
        /// </summary>
        private Bitstream? _bitstreamOverride;

        public IicInitializedState()
        {
        }

        public IicInitializedState(HiProWrapper context, Bitstream bitstreamOverride)
            : base(context, bitstreamOverride, null)
        {
            this._bitstreamOverride = bitstreamOverride;
        }

        public IicInitializedState(HiProWrapper context)
            : base(context)
        {
        }

        /// <summary>
        /// Nothing is set up here, because Read and Write apply the IIC settings on every call.
        /// </summary>
        public override void Initialize()
        {
            return;
        }

        public override byte[] Read(int length, Side channel, byte i2cAddress = 64)
        {
            // Both bounds are checked before any device call, so an invalid length never changes
            // the selected side.
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Value must be a positive integer.");
            }

            if (length > 1500)
            {
                throw new ArgumentOutOfRangeException(
                    "length",
                    String.Format(
                        CultureInfo.InvariantCulture,
                        "Maximum length exceeded.  Actual: {0}, Maximum: {1}.",
                        length,
                        (ushort)1500));
            }

            SelectChannel(channel);

            // The pin, speed and ack values are passed as they stand. The last argument is the
            // address already shifted into a device byte.
            if (!this.HiProApi.SetIICComSpec(0, 0, 2, GetDeviceIDByte(i2cAddress)))
            {
                throw this.CreateHiProException(
                    "Failed to set IIC communication specification on side {0}.",
                    channel);
            }

            if (!EnableHighSpeed())
            {
                throw this.CreateHiProException(
                    "Failed to enable high speed mode on side {0}.",
                    channel);
            }

            // Runs the init sequence only after the spec and high-speed mode are set, and before
            // any packet is read.
            if (!this.HiProApi.ExecuteCommandSequence(I2CInitSequenceId))
            {
                throw this.CreateHiProException(
                    "Failed to execute read command sequence on side {0}.",
                    channel);
            }

            byte[] data;
            // ReadToBuffer either returns true or throws, so this branch is reached only if that
            // behaviour changes.
            if (!ReadToBuffer(length, out data))
            {
                throw this.CreateHiProException("Failed to execute read to buffer on side {0}", channel);
            }

            return data;
        }

        public override void Write(byte[] data, Side channel, int offset, int length, byte i2cAddress = 64)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Value must be a positive integer.");
            }

            if (length > 1500)
            {
                throw new ArgumentOutOfRangeException(
                    "length",
                    String.Format(
                        CultureInfo.InvariantCulture,
                        "Maximum length exceeded.  Actual: {0}, Maximum: {1}.",
                        length,
                        (ushort)1500));
            }

            SelectChannel(channel);

            // Unlike Read, the bytes in data from offset for length are handed over before the IIC
            // spec and sequence are set. StartIICWrite then sends that same length.
            if (!SetOutputData(
                                data,
                                offset,
                                length))
            {
                throw this.CreateHiProException(
                    "Failed to set output data on side {0}",
                    channel);
            }

            if (!this.HiProApi.SetIICComSpec(0, 0, 2, GetDeviceIDByte(i2cAddress)))
            {
                throw this.CreateHiProException(
                    "Failed to set IIC communication specification on side {0}.",
                    channel);
            }

            if (!EnableHighSpeed())
            {
                throw this.CreateHiProException(
                    "Failed to enable high speed mode on side {0}.",
                    channel);
            }

            if (!this.HiProApi.ExecuteCommandSequence(I2CInitSequenceId))
            {
                throw this.CreateHiProException(
                    "Failed to execute write command sequence on side {0}.",
                    channel);
            }

            byte status;
            // Starts at clock start bit 0 and sends exactly the validated length, which at most
            // 1500 fits in a ushort.
            if (!this.HiProApi.StartIICWrite(0, (ushort)length, out status))
            {
                throw this.CreateHiProException(
                    "Failed to start IIC write on side {0}.",
                    channel);
            }

            // A call that returns true can still report a device status. Any non-zero status fails
            // the write, and the exception carries that status.
            if (status != 0)
            {
                throw new HiProException(
                    string.Format(
                        "Non-zero status code {0} returned from StartIICWrite on side {1}.",
                        status,
                        channel),
                    status);
            }

            // A failure to disable IO here throws even though the write itself has already
            // completed.
            if (!this.HiProApi.SetEnableIO(false))
            {
                throw this.CreateHiProException(
                    "Failed to set enable IO to false on side {0}.",
                    channel);
            }
        }

        /// <summary>
        /// Shifts the 7-bit address into the upper bits of the device byte, for example 64 (0x40)
        /// becomes 128 (0x80). The byte cast keeps only the low 8 bits, so an input of 128 gives 0.
        /// </summary>
        private static byte GetDeviceIDByte(byte i2cAddress)
        {
            return (byte)(i2cAddress << 1);
        }

        /// <summary>
        /// Fills data in chunks of at most 400 bytes. For example, length 1000 reads 400 into
        /// offset 0, 400 into offset 400 and 200 into offset 800. Each failure throws, so the
        /// method returns only true.
        /// </summary>
        private bool ReadToBuffer(int length, out byte[] data)
        {
            data = new byte[length];
            int remaining = length;
            int count = 0;

            while (remaining > 0)
            {
                ushort packetLength = (ushort)Math.Min(remaining, 400);

                byte status;
                if (!this.HiProApi.StartIICRead(packetLength, out status))
                {
                    throw this.CreateHiProException("Failed on read");
                }

                if (status != 0)
                {
                    throw new HiProException(
                        string.Format(
                            "Non-zero status code {0} returned from StartIICRead on side {1}.",
                            status,
                            this.Context.ActiveChannel),
                        status);
                }

                byte[] input = GetInputData(packetLength);
                // Copies into the position reached so far. That position then advances by
                // packetLength, the size that was requested, not by input.Length.
                Buffer.BlockCopy(input, 0, data, count, input.Length);
                count += packetLength;
                remaining -= packetLength;
            }

            // Disables IO once every packet is in, and the result of this call is ignored, unlike
            // in Write.
            this.HiProApi.SetEnableIO(false);
            return true;
        }
    }
}
