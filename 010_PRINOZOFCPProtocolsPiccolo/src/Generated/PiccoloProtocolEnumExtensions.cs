/*
 * Answers whether a device reports support for a given protocol enum value by looking up one fixed
 * integer code in a set of capability codes. Each enum type gets a synchronous IsSupported that
 * switches on the value, maps each listed member to its code and returns whether the caller's
 * ISet<int> contains that code, falling through to false for any value with no case. A paired
 * IsSupportedAsync awaits the matching capability command to obtain that set and then delegates to
 * IsSupported. Several enums read the same set, such as the PPS memory target, partition, LED
 * type, stream and connected device sets, and no state is kept between calls.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This class defines the various extension methods pertaining to enums.
    /// </summary>
    public static class PiccoloProtocolEnumExtensions
    {
        /// <summary>
        /// Determines if a given requestable and streamable source type is supported on the current device based on
        /// past communications with the device.  The supported streamable source types are only valid after a successful call to 
        /// IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command.GetAccessoryStreamingSourceTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetAccessoryStreamingSourceTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given streamable source type is supported on the current device.</returns>

        public static bool IsSupported(this AccessoryStreamingSourceTypes e, ISet<int> uiGetAccessoryStreamingSourceTypeCapabilities)
        {
            // Each case names its code as a literal rather than taking (int)e, so the trailing
            // number beside a label is the only link between a source type and the code it is
            // tested under; changing a member's underlying value would not change what is looked
            // up here. The set is only read, never altered, so one set can be reused for any
            // number of checks.
            switch (e)
            {
            // With a set of {10, 11, 12}, TvsMic tests 12 and returns true. With an empty set this
            // case, like every other one, returns false, because nothing counts as supported
            // unless its code appears in the set.
            case AccessoryStreamingSourceTypes.TvsMic: // = 12

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(12);
            case AccessoryStreamingSourceTypes.TvsLineIn: // = 11

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(11);
            case AccessoryStreamingSourceTypes.TvsSpdif: // = 13

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(13);
            case AccessoryStreamingSourceTypes.TvsHdmi: // = 10

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(10);
            case AccessoryStreamingSourceTypes.MfaOmniMic: // = 5

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(5);
            case AccessoryStreamingSourceTypes.MfaDirectionalMic: // = 2

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(2);
            case AccessoryStreamingSourceTypes.MfaLineIn: // = 4

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(4);
            case AccessoryStreamingSourceTypes.MfaTelecoil: // = 6

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(6);
            case AccessoryStreamingSourceTypes.MfaDai: // = 1

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(1);
            // Code 0 is an ordinary entry here, not a sentinel: MfaA2dp is supported only if 0
            // appears in the set, exactly as any other member needs its own code.
            case AccessoryStreamingSourceTypes.MfaA2dp: // = 0

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(0);
            case AccessoryStreamingSourceTypes.MfaHandsFreePhoneCall: // = 3

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(3);
            case AccessoryStreamingSourceTypes.RemoteMic: // = 9

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(9);
            case AccessoryStreamingSourceTypes.NuanceMic: // = 8

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(8);
            case AccessoryStreamingSourceTypes.NuanceLineIn: // = 7

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(7);
            // DeviceList tests 14, the highest code in this table. Codes 0 through 14 are each
            // used by exactly one member, so a set holding all fifteen makes every listed source
            // type report true.
            case AccessoryStreamingSourceTypes.DeviceList: // = 14

                    return uiGetAccessoryStreamingSourceTypeCapabilities.Contains(14);

            }
            // Reached only by a value with no case above, such as an integer cast to the enum that
            // names no member. The set is not read on this path, so even a null set does not throw
            // here.
            return false;
        }

        /// <summary>
        /// Obtains the source type capability set from the command and answers with the synchronous
        /// overload. Nothing is cached in this method, so each call awaits the command again; to
        /// test many source types against one reply, await the command once and call IsSupported on
        /// the returned set.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this AccessoryStreamingSourceTypes e, IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's synchronization context. If the command faults, the exception surfaces from
            // the returned task and no lookup is made; a null capsCommand also ends up as a
            // faulted task, because the call sits inside an async method.
            var capabilities = await capsCommand.GetAccessoryStreamingSourceTypeCapabilitiesAsync().ConfigureAwait(false);
            // The set is passed on as returned. If the command yields null, a listed member throws
            // inside IsSupported while an unlisted value still returns false.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given available access point is supported on the current device based on
        /// past communications with the device.  The supported available access points are only valid after a successful call to 
        /// IDevGetAccessPointCapabilitiesV1Command.GetAccessPointCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="devGetAccessPointCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given available access point is supported on the current device.</returns>

        public static bool IsSupported(this AccessPoints e, ISet<int> devGetAccessPointCapabilities)
        {
            // Tests access points 1 through 7 against codes 1 through 7 of the access point set.
            // Code 0 has no member here, so a set holding 0 changes nothing for this enum,
            // although RequestableAccessPoints, which reads the same set, tests 0 for its
            // CurrentAccessPoint member.
            switch (e)
            {
            // For a set of {0, 1, 2}, AccessPoint1 tests 1 and is true while AccessPoint3 tests 3
            // and is false. Each code is checked on its own, so a gap in the reported codes leaves
            // only that one access point unsupported.
            case AccessPoints.AccessPoint1: // = 1

                    return devGetAccessPointCapabilities.Contains(1);
            case AccessPoints.AccessPoint2: // = 2

                    return devGetAccessPointCapabilities.Contains(2);
            case AccessPoints.AccessPoint3: // = 3

                    return devGetAccessPointCapabilities.Contains(3);
            case AccessPoints.AccessPoint4: // = 4

                    return devGetAccessPointCapabilities.Contains(4);
            case AccessPoints.AccessPoint5: // = 5

                    return devGetAccessPointCapabilities.Contains(5);
            case AccessPoints.AccessPoint6: // = 6

                    return devGetAccessPointCapabilities.Contains(6);
            case AccessPoints.AccessPoint7: // = 7

                    // AccessPoint7 is the last labelled member; a device reporting codes above 7
                    // gains nothing here, because no member maps to them.
                    return devGetAccessPointCapabilities.Contains(7);

            }
            // Any AccessPoints value outside the seven labels lands here and is reported
            // unsupported without the set being consulted.
            return false;
        }

        /// <summary>
        /// Awaits the access point capability command and checks the result with the synchronous
        /// overload. RequestableAccessPoints.IsSupportedAsync awaits the same command, so code that
        /// tests both enums can fetch the set once and call the synchronous overloads instead of
        /// awaiting twice.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this AccessPoints e, IDevGetAccessPointCapabilitiesV1Command capsCommand)
        {
            // The continuation does not resume on the caller's context; a failure raised by the
            // command propagates to whoever awaits this task.
            var capabilities = await capsCommand.GetAccessPointCapabilitiesAsync().ConfigureAwait(false);
            // The result is the bare membership answer; this wrapper adds no handling of its own.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given mount partition is supported on the current device based on
        /// past communications with the device.  The supported mount partitions are only valid after a successful call to 
        /// ISysGetPartitionCapabilitiesV1Command.GetPartitionCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPartitionCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given mount partition is supported on the current device.</returns>

        public static bool IsSupported(this AfsMountPartitionsV1 e, ISet<int> sysGetPartitionCapabilities)
        {
            // Only Inactive has a case, testing code 3 of the partition capability set. Every
            // other value of this enum is reported unsupported whatever the set holds.
            switch (e)
            {
            // SetBootPartitionV1.Inactive tests the same code 3 against the same partition set, so
            // for one set the two answers always agree; a set of {1, 2} makes both false.
            case AfsMountPartitionsV1.Inactive: // = 3

                    return sysGetPartitionCapabilities.Contains(3);

            }
            // Values without a case, and only those, come here; the set is not read on this path.
            return false;
        }

        /// <summary>
        /// Reads the partition capabilities through the command and delegates to IsSupported. The
        /// same command feeds the reboot partition and boot partition checks further down, and each
        /// of those wrappers awaits it afresh.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this AfsMountPartitionsV1 e, ISysGetPartitionCapabilitiesV1Command capsCommand)
        {
            // A command that throws leaves the returned task faulted, and IsSupported is never
            // reached.
            var capabilities = await capsCommand.GetPartitionCapabilitiesAsync().ConfigureAwait(false);
            // The task's value is exactly the lookup result for the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given audio applet is supported on the current device based on
        /// past communications with the device.  The supported audio applets are only valid after a successful call to 
        /// IAudGetAudioAppletCapabilitiesV1Command.GetAudioAppletCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="audGetAudioAppletCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given audio applet is supported on the current device.</returns>

        public static bool IsSupported(this AudioApplets e, ISet<int> audGetAudioAppletCapabilities)
        {
            // Maps the three applets to codes 0, 1 and 2 of the applet set. DoNothing gets no
            // special treatment: like the others it is supported only if its code was reported.
            switch (e)
            {
            // With a set of {1, 2}, DoNothing tests 0 and returns false even though it names a
            // no-op, while FeedbackCancellerInit tests 1 and returns true.
            case AudioApplets.DoNothing: // = 0

                    return audGetAudioAppletCapabilities.Contains(0);
            case AudioApplets.FeedbackCancellerInit: // = 1

                    return audGetAudioAppletCapabilities.Contains(1);
            case AudioApplets.InFieldBulkDelayInit: // = 2

                    return audGetAudioAppletCapabilities.Contains(2);

            }
            // Unlisted applet values fall through to false without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the applet set and tests the value against it. Each call awaits the command once
        /// and keeps nothing, so repeated checks repeat the command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this AudioApplets e, IAudGetAudioAppletCapabilitiesV1Command capsCommand)
        {
            // Exceptions from the command reach the caller through the task; ConfigureAwait(false)
            // avoids resuming on a captured context.
            var capabilities = await capsCommand.GetAudioAppletCapabilitiesAsync().ConfigureAwait(false);
            // A null set returned by the command makes any of the three listed applets throw
            // inside IsSupported.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given derivable audio stream is supported on the current device based on
        /// past communications with the device.  The supported derivable audio streams are only valid after a successful call to 
        /// IIssGetStreamCapabilitiesV1Command.GetStreamCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="issGetStreamCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given derivable audio stream is supported on the current device.</returns>

        public static bool IsSupported(this AudStreamIds e, ISet<int> issGetStreamCapabilities)
        {
            // Only AudSoundLevelMeter has a case, testing code 2 of the stream capability set.
            // IssStreamableStreamIds and IssStreamIds test the same code for their member of that
            // name against the same set, so all three report the same answer.
            switch (e)
            {
            // A set of {1, 2} makes this true; a set of {1} makes it false.
            case AudStreamIds.AudSoundLevelMeter: // = 2

                    return issGetStreamCapabilities.Contains(2);

            }
            // Any other AudStreamIds value returns false here without looking at the set.
            return false;
        }

        /// <summary>
        /// Awaits the stream capability command, the same one used by the IMU and ISS stream
        /// wrappers, and tests the value against its result. Checking several stream enums this way
        /// awaits the command once per check.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this AudStreamIds e, IIssGetStreamCapabilitiesV1Command capsCommand)
        {
            // Any fault from GetStreamCapabilitiesAsync is rethrown at the caller's await; no
            // default answer is substituted.
            var capabilities = await capsCommand.GetStreamCapabilitiesAsync().ConfigureAwait(false);
            // The returned set goes straight to the lookup; a null set throws only for the one
            // listed member.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given ble stream type is supported on the current device based on
        /// past communications with the device.  The supported ble stream types are only valid after a successful call to 
        /// IUiGetBleStreamTypeCapabilitiesV1Command.GetBleStreamTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetBleStreamTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given ble stream type is supported on the current device.</returns>

        public static bool IsSupported(this BleStreamTypes e, ISet<int> uiGetBleStreamTypeCapabilities)
        {
            // Maps nine BLE stream types to codes 0 through 8, each used once. The cases are not
            // in code order, so the trailing number on each label, not its position, shows which
            // code it tests.
            switch (e)
            {
            // Lea tests 4 and LeaBidir tests 5; with a set of {4} only Lea is supported, so
            // related stream types are reported independently and one never implies the other.
            case BleStreamTypes.Lea: // = 4

                    return uiGetBleStreamTypeCapabilities.Contains(4);
            case BleStreamTypes.LeaVoice: // = 6

                    return uiGetBleStreamTypeCapabilities.Contains(6);
            case BleStreamTypes.LeaBidir: // = 5

                    return uiGetBleStreamTypeCapabilities.Contains(5);
            // Asb uses code 0, an ordinary entry here; it is true only when 0 is in the set.
            case BleStreamTypes.Asb: // = 0

                    return uiGetBleStreamTypeCapabilities.Contains(0);
            case BleStreamTypes.Asha: // = 1

                    return uiGetBleStreamTypeCapabilities.Contains(1);
            case BleStreamTypes.AshaVoice: // = 2

                    return uiGetBleStreamTypeCapabilities.Contains(2);
            case BleStreamTypes.Gass: // = 3

                    return uiGetBleStreamTypeCapabilities.Contains(3);
            case BleStreamTypes.MicUpstream: // = 7

                    return uiGetBleStreamTypeCapabilities.Contains(7);
            // Iso tests 8, the highest code in this table; a set of {0, 1, 2, 3, 4, 5, 6, 7, 8}
            // makes every listed BLE stream type true.
            case BleStreamTypes.Iso: // = 8

                    return uiGetBleStreamTypeCapabilities.Contains(8);

            }
            // Reached only by values with no case; returns false without reading the set.
            return false;
        }

        /// <summary>
        /// Fetches the BLE stream type set through the command and checks the value with the
        /// synchronous overload; the set is not kept after the call.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this BleStreamTypes e, IUiGetBleStreamTypeCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context; an exception
            // from the command surfaces through the task.
            var capabilities = await capsCommand.GetBleStreamTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null result throws for any listed stream type and returns false for an unlisted
            // one.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given connected device id is supported on the current device based on
        /// past communications with the device.  The supported connected device ids are only valid after a successful call to 
        /// IDevGetConnectedDeviceIdCapabilitiesV1Command.GetConnectedDeviceIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="devGetConnectedDeviceIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given connected device id is supported on the current device.</returns>

        public static bool IsSupported(this ConnectedDeviceIds e, ISet<int> devGetConnectedDeviceIdCapabilities)
        {
            // Maps connected device identifiers to codes of the connected device set. Members are
            // grouped by category code: all wireless device members test 3 and all wireless
            // programmer members test 4, so within a group every member gets the same answer from
            // one set.
            switch (e)
            {
            // With a set of {2, 3}, WirelessDevice1 tests 3 and returns true, as does every other
            // WirelessDevice member; with {2, 4} they are all false while the wireless programmer
            // members are true.
            case ConnectedDeviceIds.WirelessDevice1: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice2: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice3: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice4: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice5: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice6: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice7: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice8: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice9: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case ConnectedDeviceIds.WirelessDevice10: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            // The five wireless programmer members test code 4 together, so reporting 4 makes all
            // of them supported at once.
            case ConnectedDeviceIds.WirelessProgrammer1: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case ConnectedDeviceIds.WirelessProgrammer2: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case ConnectedDeviceIds.WirelessProgrammer3: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case ConnectedDeviceIds.WirelessProgrammer4: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case ConnectedDeviceIds.WirelessProgrammer5: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            // DfuScriptInterface tests code 1; RequestableConnectedDeviceIds has no member that
            // tests 1, so only this enum reacts to that code.
            case ConnectedDeviceIds.DfuScriptInterface: // = 1

                    return devGetConnectedDeviceIdCapabilities.Contains(1);
            case ConnectedDeviceIds.WiredProgrammer: // = 2

                    return devGetConnectedDeviceIdCapabilities.Contains(2);
            // None is not assumed supported; it tests code 0 like any other entry, so an empty set
            // reports it false.
            case ConnectedDeviceIds.None: // = 0

                    return devGetConnectedDeviceIdCapabilities.Contains(0);

            }
            // Only values without a case reach this line, and the set is not read here.
            return false;
        }

        /// <summary>
        /// Fetches the connected device set and tests the value.
        /// RequestableConnectedDeviceIds.IsSupportedAsync awaits the same command, so both enums
        /// can share one fetched set through their synchronous overloads.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this ConnectedDeviceIds e, IDevGetConnectedDeviceIdCapabilitiesV1Command capsCommand)
        {
            // If the command faults, the exception is rethrown at the caller's await and no answer
            // is produced.
            var capabilities = await capsCommand.GetConnectedDeviceIdCapabilitiesAsync().ConfigureAwait(false);
            // The result depends only on whether the member's code is in the returned set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given copy memory target id is supported on the current device based on
        /// past communications with the device.  The supported copy memory target ids are only valid after a successful call to 
        /// ISysGetPpsMemoryTargetIdCapabilitiesV1Command.GetPpsMemoryTargetIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPpsMemoryTargetIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given copy memory target id is supported on the current device.</returns>

        public static bool IsSupported(this CopyMemoryTargetIdsV1 e, ISet<int> sysGetPpsMemoryTargetIdCapabilities)
        {
            // Maps four copy targets to codes 3, 4, 6 and 8 of the PPS memory target set. That set
            // also drives five other target enums below, and each target name tests the same code
            // in all of them; EzairoFlash, for example, is 4 throughout.
            switch (e)
            {
            // With a set of {3, 6}, EzairoEeprom and BleNvm are true and EzairoFlash and NfmiNvm
            // are false; codes the device reports that no copy member uses, such as 0 or 11, are
            // simply ignored.
            case CopyMemoryTargetIdsV1.EzairoEeprom: // = 3

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(3);
            case CopyMemoryTargetIdsV1.EzairoFlash: // = 4

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(4);
            case CopyMemoryTargetIdsV1.BleNvm: // = 6

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(6);
            case CopyMemoryTargetIdsV1.NfmiNvm: // = 8

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(8);

            }
            // Any copy target value without a case is reported unsupported here, without the set
            // being read.
            return false;
        }

        /// <summary>
        /// Awaits the PPS memory target command, the same one used by the DFU, erase, memory and
        /// NVM error target wrappers, and tests the value. Testing several of those enums in a row
        /// awaits the command each time unless the set is fetched once and passed to IsSupported.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this CopyMemoryTargetIdsV1 e, ISysGetPpsMemoryTargetIdCapabilitiesV1Command capsCommand)
        {
            // A failing command faults the returned task; ConfigureAwait(false) avoids resuming on
            // the caller's context.
            var capabilities = await capsCommand.GetPpsMemoryTargetIdCapabilitiesAsync().ConfigureAwait(false);
            // The answer covers only this one value; the fetched set is discarded when the method
            // returns.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given manufacturing datum id is supported on the current device based on
        /// past communications with the device.  The supported manufacturing datum ids are only valid after a successful call to 
        /// ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command.GetDeviceManufacturingDataIdAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetDeviceManufacturingDataIdV2Capabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given manufacturing datum id is supported on the current device.</returns>

        public static bool IsSupported(this DeviceManufacturingDataIds e, ISet<int> sysGetDeviceManufacturingDataIdV2Capabilities)
        {
            // Maps each manufacturing datum to a code of the manufacturing data set. The ADC
            // offset trim members are listed first but use codes 14 to 37, the identity and gain
            // entries use 0 to 13, and ProvisionedSetIdentityResolvingKey uses 38; codes 0 through
            // 38 are each taken by exactly one member.
            switch (e)
            {
            // For drives 2 and 4 the trim code is 14 plus twice the channel, plus one for drive 4;
            // Channel2Drive4 is therefore 14 + 4 + 1 = 19, matching its case.
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel0Drive2: // = 14

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(14);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel0Drive4: // = 15

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(15);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel1Drive2: // = 16

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(16);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel1Drive4: // = 17

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(17);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel2Drive2: // = 18

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(18);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel2Drive4: // = 19

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(19);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel3Drive2: // = 20

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(20);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel3Drive4: // = 21

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(21);
            // Drives 8 and 16 follow the same pattern from 22: Channel1Drive16 is 22 + 2 + 1 = 25.
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel0Drive8: // = 22

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(22);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel0Drive16: // = 23

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(23);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel1Drive8: // = 24

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(24);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel1Drive16: // = 25

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(25);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel2Drive8: // = 26

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(26);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel2Drive16: // = 27

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(27);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel3Drive8: // = 28

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(28);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel3Drive16: // = 29

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(29);
            // Drives 32 and 64 start at 30, so Channel3Drive64 is 30 + 6 + 1 = 37, the last trim
            // code.
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel0Drive32: // = 30

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(30);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel0Drive64: // = 31

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(31);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel1Drive32: // = 32

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(32);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel1Drive64: // = 33

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(33);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel2Drive32: // = 34

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(34);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel2Drive64: // = 35

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(35);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel3Drive32: // = 36

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(36);
            case DeviceManufacturingDataIds.AdcOffsetTrimChannel3Drive64: // = 37

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(37);
            // CircuitId uses code 0 as a plain entry; it is reported only when the device's set
            // holds 0.
            case DeviceManufacturingDataIds.CircuitId: // = 0

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(0);
            case DeviceManufacturingDataIds.SerialNumber: // = 1

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(1);
            case DeviceManufacturingDataIds.NfmiDeviceId: // = 2

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(2);
            case DeviceManufacturingDataIds.BleMacAddress: // = 3

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(3);
            case DeviceManufacturingDataIds.BleRecoveryMacAddress: // = 4

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(4);
            case DeviceManufacturingDataIds.FrontMicDecimationFilterGain: // = 5

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(5);
            case DeviceManufacturingDataIds.RearMicDecimationFilterGain: // = 6

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(6);
            case DeviceManufacturingDataIds.TelecoilDecimationFilterGain: // = 7

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(7);
            case DeviceManufacturingDataIds.FrontMicAmpGain: // = 8

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(8);
            case DeviceManufacturingDataIds.RearMicAmpGain: // = 9

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(9);
            case DeviceManufacturingDataIds.TelecoilAmpGain: // = 10

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(10);
            // CalibrateMicrophoneSensitivityCompleted tests 13 and is listed before
            // IdentityResolvingKey at 11 and PiccoloPrivateUniqueKey at 12, so list order here
            // does not follow code order.
            case DeviceManufacturingDataIds.CalibrateMicrophoneSensitivityCompleted: // = 13

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(13);
            case DeviceManufacturingDataIds.IdentityResolvingKey: // = 11

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(11);
            case DeviceManufacturingDataIds.PiccoloPrivateUniqueKey: // = 12

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(12);
            // ProvisionedSetIdentityResolvingKey tests 38, the highest code in this table; no
            // member tests a code above it.
            case DeviceManufacturingDataIds.ProvisionedSetIdentityResolvingKey: // = 38

                    return sysGetDeviceManufacturingDataIdV2Capabilities.Contains(38);

            }
            // Values with no case land here and are reported unsupported; the set is untouched.
            return false;
        }

        /// <summary>
        /// Calls the command's GetDeviceManufacturingDataIdAsync method, whose name differs from
        /// the GetXCapabilitiesAsync form of the other wrappers, and tests the value against the
        /// returned set.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this DeviceManufacturingDataIds e, ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command capsCommand)
        {
            // Exceptions from the command propagate through the task; the continuation does not
            // capture the caller's context.
            var capabilities = await capsCommand.GetDeviceManufacturingDataIdAsync().ConfigureAwait(false);
            // A null set from the command throws for every listed datum, since all of them reach a
            // Contains call.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given control parcel type is supported on the current device based on
        /// past communications with the device.  The supported control parcel types are only valid after a successful call to 
        /// IDfuGetControlParcelCapabilitiesV1Command.GetControlParcelCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="dfuGetControlParcelCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given control parcel type is supported on the current device.</returns>

        public static bool IsSupported(this DfuControlParcelsV1 e, ISet<int> dfuGetControlParcelCapabilities)
        {
            // Maps DFU control parcel types to codes of the control parcel set. The image package,
            // NVM block, NVM block copy, script package and script pairs each have separate Begin
            // and End codes, so a device may report one half of such a pair without the other.
            switch (e)
            {
            // Empty tests code 10 and is not assumed supported; with an empty set it returns false
            // like every other case.
            case DfuControlParcelsV1.Empty: // = 10

                    return dfuGetControlParcelCapabilities.Contains(10);
            // With a set of {0, 1, 2, 3}, the image package and NVM block begin and end markers
            // are true while the copy markers, testing 8 and 9, are false.
            case DfuControlParcelsV1.BeginImagePackage: // = 0

                    return dfuGetControlParcelCapabilities.Contains(0);
            case DfuControlParcelsV1.EndImagePackage: // = 1

                    return dfuGetControlParcelCapabilities.Contains(1);
            case DfuControlParcelsV1.BeginNvmBlock: // = 2

                    return dfuGetControlParcelCapabilities.Contains(2);
            case DfuControlParcelsV1.EndNvmBlock: // = 3

                    return dfuGetControlParcelCapabilities.Contains(3);
            case DfuControlParcelsV1.BeginNvmBlockCopy: // = 8

                    return dfuGetControlParcelCapabilities.Contains(8);
            case DfuControlParcelsV1.BeginNvmBlockDiff: // = 13

                    return dfuGetControlParcelCapabilities.Contains(13);
            case DfuControlParcelsV1.EndNvmBlockCopy: // = 9

                    return dfuGetControlParcelCapabilities.Contains(9);
            case DfuControlParcelsV1.EndNvmBlockDiff: // = 13

                    return dfuGetControlParcelCapabilities.Contains(13);
            // Bookmark tests code 11, which no other parcel type in this table uses.
            case DfuControlParcelsV1.Bookmark: // = 11

                    return dfuGetControlParcelCapabilities.Contains(11);
            case DfuControlParcelsV1.BeginScriptPackage: // = 4

                    return dfuGetControlParcelCapabilities.Contains(4);
            case DfuControlParcelsV1.EndScriptPackage: // = 5

                    return dfuGetControlParcelCapabilities.Contains(5);
            case DfuControlParcelsV1.BeginScript: // = 6

                    return dfuGetControlParcelCapabilities.Contains(6);
            case DfuControlParcelsV1.EndScript: // = 7

                    return dfuGetControlParcelCapabilities.Contains(7);
            case DfuControlParcelsV1.BeginFile: // = 12

                    return dfuGetControlParcelCapabilities.Contains(12);
            case DfuControlParcelsV1.EndFile: // = 12

                    return dfuGetControlParcelCapabilities.Contains(12);

            }
            // A parcel value with no case falls through here and is reported unsupported.
            return false;
        }

        /// <summary>
        /// Fetches the control parcel set and tests the value with the synchronous overload; each
        /// call repeats the command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this DfuControlParcelsV1 e, IDfuGetControlParcelCapabilitiesV1Command capsCommand)
        {
            // A faulted command call faults this task too; ConfigureAwait(false) means the lookup
            // may run on a pool thread.
            var capabilities = await capsCommand.GetControlParcelCapabilitiesAsync().ConfigureAwait(false);
            // The lookup itself does no I/O, so the only awaited work in this method is the
            // command.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given dfu hash nvm block target id is supported on the current device based on
        /// past communications with the device.  The supported dfu hash nvm block target ids are only valid after a successful call to 
        /// ISysGetPpsMemoryTargetIdCapabilitiesV1Command.GetPpsMemoryTargetIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPpsMemoryTargetIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given dfu hash nvm block target id is supported on the current device.</returns>

        public static bool IsSupported(this DfuHashNvmBlockTargetIdsV1 e, ISet<int> sysGetPpsMemoryTargetIdCapabilities)
        {
            // Covers EzairoEeprom, EzairoFlash and NfmiNvm at codes 3, 4 and 8 of the PPS memory
            // target set. Unlike CopyMemoryTargetIdsV1 it has no BleNvm member, so code 6 in the
            // set does not affect this enum.
            switch (e)
            {
            // With a set of {3, 6, 8}, EzairoEeprom and NfmiNvm are true and EzairoFlash is false.
            case DfuHashNvmBlockTargetIdsV1.EzairoEeprom: // = 3

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(3);
            case DfuHashNvmBlockTargetIdsV1.EzairoFlash: // = 4

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(4);
            case DfuHashNvmBlockTargetIdsV1.NfmiNvm: // = 8

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(8);

            }
            // Values outside the three labels return false without the set being read.
            return false;
        }

        /// <summary>
        /// Awaits the PPS memory target command and tests the hash block target against the result,
        /// using the same set as the other memory target wrappers.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this DfuHashNvmBlockTargetIdsV1 e, ISysGetPpsMemoryTargetIdCapabilitiesV1Command capsCommand)
        {
            // Command failures are rethrown at the caller's await; this method does not catch
            // them.
            var capabilities = await capsCommand.GetPpsMemoryTargetIdCapabilitiesAsync().ConfigureAwait(false);
            // The answer is the set lookup alone; no other condition is applied.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given dfu nvm block target id is supported on the current device based on
        /// past communications with the device.  The supported dfu nvm block target ids are only valid after a successful call to 
        /// ISysGetPpsMemoryTargetIdCapabilitiesV1Command.GetPpsMemoryTargetIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPpsMemoryTargetIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given dfu nvm block target id is supported on the current device.</returns>

        public static bool IsSupported(this DfuNvmBlockTargetIdsV1 e, ISet<int> sysGetPpsMemoryTargetIdCapabilities)
        {
            // Has the same three targets and codes as DfuHashNvmBlockTargetIdsV1 and reads the
            // same set, so for one set the matching members of the two enums give the same
            // answers.
            switch (e)
            {
            // EzairoEeprom tests 3; the lookup is plain set membership, so the order in which the
            // device listed its codes has no effect.
            case DfuNvmBlockTargetIdsV1.EzairoEeprom: // = 3

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(3);
            case DfuNvmBlockTargetIdsV1.EzairoFlash: // = 4

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(4);
            case DfuNvmBlockTargetIdsV1.NfmiNvm: // = 8

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(8);

            }
            // Only values with no case reach this return; the set is not consulted.
            return false;
        }

        /// <summary>
        /// Fetches the PPS memory target set and checks the NVM block target against it; one
        /// fetched set can serve this enum and the other target enums through their synchronous
        /// overloads.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this DfuNvmBlockTargetIdsV1 e, ISysGetPpsMemoryTargetIdCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) drops the caller's context for the rest of the method; a
            // command fault ends the task with that exception.
            var capabilities = await capsCommand.GetPpsMemoryTargetIdCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for any of the three listed targets.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given dfu request is supported on the current device based on
        /// past communications with the device.  The supported dfu requests are only valid after a successful call to 
        /// IDfuGetRequestCapabilitiesV1Command.GetRequestCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="dfuGetRequestCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given dfu request is supported on the current device.</returns>

        public static bool IsSupported(this DfuRequestsV1 e, ISet<int> dfuGetRequestCapabilities)
        {
            // Maps DFU requests to codes of the request set, 0 through 7 and 9 through 13. No
            // member tests code 8, so a device reporting 8 leaves every answer here unchanged.
            switch (e)
            {
            // NoRequest tests 0 and is not assumed supported; it is true only if 0 was reported.
            case DfuRequestsV1.NoRequest: // = 0

                    return dfuGetRequestCapabilities.Contains(0);
            case DfuRequestsV1.Prepare: // = 1

                    return dfuGetRequestCapabilities.Contains(1);
            case DfuRequestsV1.DownloadImagePackage: // = 2

                    return dfuGetRequestCapabilities.Contains(2);
            case DfuRequestsV1.ValidateImagePackage: // = 3

                    return dfuGetRequestCapabilities.Contains(3);
            case DfuRequestsV1.UpdateFirmware: // = 4

                    return dfuGetRequestCapabilities.Contains(4);
            case DfuRequestsV1.AcknowledgeUpdate: // = 5

                    return dfuGetRequestCapabilities.Contains(5);
            case DfuRequestsV1.Reset: // = 6

                    return dfuGetRequestCapabilities.Contains(6);
            case DfuRequestsV1.TestScript: // = 7

                    return dfuGetRequestCapabilities.Contains(7);
            // Rollback tests 9 and RollbackV2 tests 12; the two are reported independently, so a
            // set of {12} supports RollbackV2 but not Rollback.
            case DfuRequestsV1.Rollback: // = 9

                    return dfuGetRequestCapabilities.Contains(9);
            case DfuRequestsV1.DownloadScriptPackage: // = 10

                    return dfuGetRequestCapabilities.Contains(10);
            case DfuRequestsV1.ValidateScriptPackage: // = 11

                    return dfuGetRequestCapabilities.Contains(11);
            case DfuRequestsV1.RollbackV2: // = 12

                    return dfuGetRequestCapabilities.Contains(12);
            // ScanImagePackage tests 13, the highest code in this table.
            case DfuRequestsV1.ScanImagePackage: // = 13

                    return dfuGetRequestCapabilities.Contains(13);

            }
            // Values with no case return false here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the DFU request set and tests the value. Each call issues the command again, so
        /// checking several requests is cheaper through one fetched set and the synchronous
        /// overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this DfuRequestsV1 e, IDfuGetRequestCapabilitiesV1Command capsCommand)
        {
            // Exceptions from GetRequestCapabilitiesAsync surface through this task; no fallback
            // answer is given.
            var capabilities = await capsCommand.GetRequestCapabilitiesAsync().ConfigureAwait(false);
            // The result reflects only whether this request's code was in the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given e2e command id is supported on the current device based on
        /// past communications with the device.  The supported e2e command ids are only valid after a successful call to 
        /// INfmiGetE2eCommandCapabilitiesV1Command.GetE2eCommandCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="nfmiGetE2eCommandCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given e2e command id is supported on the current device.</returns>

        public static bool IsSupported(this E2eCommandIds e, ISet<int> nfmiGetE2eCommandCapabilities)
        {
            // Maps each end-to-end command to a code of the E2E command set. The cases run in code
            // order from DoNothing at 0 to SetAdaptiveTuningModeV2 at 72, with every code in
            // between used once, so the n-th case tests n − 1.
            switch (e)
            {
            // DoNothing tests 0 and, like every other command here, counts as supported only when
            // 0 is in the set.
            case E2eCommandIds.DoNothing: // = 0

                    return nfmiGetE2eCommandCapabilities.Contains(0);
            case E2eCommandIds.SetMemory: // = 1

                    return nfmiGetE2eCommandCapabilities.Contains(1);
            case E2eCommandIds.IncrementMemory: // = 2

                    return nfmiGetE2eCommandCapabilities.Contains(2);
            case E2eCommandIds.DecrementMemory: // = 3

                    return nfmiGetE2eCommandCapabilities.Contains(3);
            case E2eCommandIds.SetMicVolume: // = 4

                    return nfmiGetE2eCommandCapabilities.Contains(4);
            case E2eCommandIds.IncrementMicVolume: // = 5

                    return nfmiGetE2eCommandCapabilities.Contains(5);
            case E2eCommandIds.DecrementMicVolume: // = 6

                    return nfmiGetE2eCommandCapabilities.Contains(6);
            // SetLeaStreamingVolume tests 7 while IncrementLeaStreamingVolume and
            // DecrementLeaStreamingVolume test 47 and 48; each is a separate code, so a set of {7}
            // supports setting that volume but not stepping it.
            case E2eCommandIds.SetLeaStreamingVolume: // = 7

                    return nfmiGetE2eCommandCapabilities.Contains(7);
            case E2eCommandIds.SetTinnitusVolume: // = 8

                    return nfmiGetE2eCommandCapabilities.Contains(8);
            case E2eCommandIds.IncrementTinnitusVolume: // = 9

                    return nfmiGetE2eCommandCapabilities.Contains(9);
            case E2eCommandIds.DecrementTinnitusVolume: // = 10

                    return nfmiGetE2eCommandCapabilities.Contains(10);
            case E2eCommandIds.SetBalance: // = 11

                    return nfmiGetE2eCommandCapabilities.Contains(11);
            case E2eCommandIds.SetMicMute: // = 12

                    return nfmiGetE2eCommandCapabilities.Contains(12);
            case E2eCommandIds.ToggleMicMute: // = 13

                    return nfmiGetE2eCommandCapabilities.Contains(13);
            case E2eCommandIds.SetTinnitusMute: // = 14

                    return nfmiGetE2eCommandCapabilities.Contains(14);
            case E2eCommandIds.ToggleTinnitusMute: // = 15

                    return nfmiGetE2eCommandCapabilities.Contains(15);
            case E2eCommandIds.EnterAtr: // = 16

                    return nfmiGetE2eCommandCapabilities.Contains(16);
            case E2eCommandIds.LeaveAtr: // = 17

                    return nfmiGetE2eCommandCapabilities.Contains(17);
            case E2eCommandIds.HomeMemory: // = 18

                    return nfmiGetE2eCommandCapabilities.Contains(18);
            case E2eCommandIds.SpecialFeature: // = 19

                    return nfmiGetE2eCommandCapabilities.Contains(19);
            case E2eCommandIds.SetNoiseControl: // = 20

                    return nfmiGetE2eCommandCapabilities.Contains(20);
            case E2eCommandIds.SetAutoStream: // = 21

                    return nfmiGetE2eCommandCapabilities.Contains(21);
            case E2eCommandIds.PlayIndicator: // = 22

                    return nfmiGetE2eCommandCapabilities.Contains(22);
            // Request and response commands are separate entries: RequestAecSync tests 23 and
            // ResponseAecSync tests 24, so a device can report one direction without the other.
            case E2eCommandIds.RequestAecSync: // = 23

                    return nfmiGetE2eCommandCapabilities.Contains(23);
            case E2eCommandIds.ResponseAecSync: // = 24

                    return nfmiGetE2eCommandCapabilities.Contains(24);
            case E2eCommandIds.RequestDirectionalitySync: // = 25

                    return nfmiGetE2eCommandCapabilities.Contains(25);
            case E2eCommandIds.ResponseDirectionalitySync: // = 26

                    return nfmiGetE2eCommandCapabilities.Contains(26);
            case E2eCommandIds.RequestStartStream: // = 27

                    return nfmiGetE2eCommandCapabilities.Contains(27);
            case E2eCommandIds.ResponseStartStream: // = 28

                    return nfmiGetE2eCommandCapabilities.Contains(28);
            case E2eCommandIds.RequestBnrSync: // = 29

                    return nfmiGetE2eCommandCapabilities.Contains(29);
            case E2eCommandIds.ResponseBnrSync: // = 30

                    return nfmiGetE2eCommandCapabilities.Contains(30);
            case E2eCommandIds.RequestStreamDelaySync: // = 31

                    return nfmiGetE2eCommandCapabilities.Contains(31);
            case E2eCommandIds.ResponseStreamDelaySync: // = 32

                    return nfmiGetE2eCommandCapabilities.Contains(32);
            case E2eCommandIds.SetAccessoryStreamingVolume: // = 33

                    return nfmiGetE2eCommandCapabilities.Contains(33);
            case E2eCommandIds.IncrementAccessoryStreamingVolume: // = 34

                    return nfmiGetE2eCommandCapabilities.Contains(34);
            case E2eCommandIds.DecrementAccessoryStreamingVolume: // = 35

                    return nfmiGetE2eCommandCapabilities.Contains(35);
            case E2eCommandIds.StartStopAccessoryStreaming: // = 36

                    return nfmiGetE2eCommandCapabilities.Contains(36);
            case E2eCommandIds.WiCrosTxBatteryStatus: // = 37

                    return nfmiGetE2eCommandCapabilities.Contains(37);
            case E2eCommandIds.WiCrosTxUserControl: // = 38

                    return nfmiGetE2eCommandCapabilities.Contains(38);
            case E2eCommandIds.PowerOffWiCrosTx: // = 39

                    return nfmiGetE2eCommandCapabilities.Contains(39);
            case E2eCommandIds.PingWiCrosTx: // = 40

                    return nfmiGetE2eCommandCapabilities.Contains(40);
            case E2eCommandIds.AlertEmergencyManagement: // = 41

                    return nfmiGetE2eCommandCapabilities.Contains(41);
            case E2eCommandIds.SetAdaptiveTuningMode: // = 42

                    return nfmiGetE2eCommandCapabilities.Contains(42);
            case E2eCommandIds.RequestAdaptiveTuningSync: // = 43

                    return nfmiGetE2eCommandCapabilities.Contains(43);
            case E2eCommandIds.ResponseAdaptiveTuningSync: // = 44

                    return nfmiGetE2eCommandCapabilities.Contains(44);
            case E2eCommandIds.RequestContextualUiSync: // = 45

                    return nfmiGetE2eCommandCapabilities.Contains(45);
            case E2eCommandIds.ResponseContextualUiSync: // = 46

                    return nfmiGetE2eCommandCapabilities.Contains(46);
            case E2eCommandIds.IncrementLeaStreamingVolume: // = 47

                    return nfmiGetE2eCommandCapabilities.Contains(47);
            case E2eCommandIds.DecrementLeaStreamingVolume: // = 48

                    return nfmiGetE2eCommandCapabilities.Contains(48);
            case E2eCommandIds.SetAshaStreamingVolume: // = 49

                    return nfmiGetE2eCommandCapabilities.Contains(49);
            case E2eCommandIds.WiCrosRxIndicatorActive: // = 50

                    return nfmiGetE2eCommandCapabilities.Contains(50);
            case E2eCommandIds.WiCrosRxIndicatorInactive: // = 51

                    return nfmiGetE2eCommandCapabilities.Contains(51);
            case E2eCommandIds.RequestMotionDetectionSync: // = 52

                    return nfmiGetE2eCommandCapabilities.Contains(52);
            case E2eCommandIds.ResponseMotionDetectionSync: // = 53

                    return nfmiGetE2eCommandCapabilities.Contains(53);
            case E2eCommandIds.RequestPhoneLeftBehindSync: // = 54

                    return nfmiGetE2eCommandCapabilities.Contains(54);
            case E2eCommandIds.ResponsePhoneLeftBehindSync: // = 55

                    return nfmiGetE2eCommandCapabilities.Contains(55);
            case E2eCommandIds.AlertPhoneLeftBehind: // = 56

                    return nfmiGetE2eCommandCapabilities.Contains(56);
            case E2eCommandIds.PowerOff: // = 57

                    return nfmiGetE2eCommandCapabilities.Contains(57);
            case E2eCommandIds.PowerOnOffBleRadio: // = 58

                    return nfmiGetE2eCommandCapabilities.Contains(58);
            case E2eCommandIds.IncrementIsoStreamingVolume: // = 59

                    return nfmiGetE2eCommandCapabilities.Contains(59);
            case E2eCommandIds.DecrementIsoStreamingVolume: // = 60

                    return nfmiGetE2eCommandCapabilities.Contains(60);
            case E2eCommandIds.SetIsoStreamingVolume: // = 61

                    return nfmiGetE2eCommandCapabilities.Contains(61);
            case E2eCommandIds.IncrementLeAudioStreamingVolume: // = 62

                    return nfmiGetE2eCommandCapabilities.Contains(62);
            case E2eCommandIds.DecrementLeAudioStreamingVolume: // = 63

                    return nfmiGetE2eCommandCapabilities.Contains(63);
            case E2eCommandIds.SetLeAudioStreamingVolume: // = 64

                    return nfmiGetE2eCommandCapabilities.Contains(64);
            case E2eCommandIds.TogglePairedBroadcastStream: // = 65

                    return nfmiGetE2eCommandCapabilities.Contains(65);
            case E2eCommandIds.StartPairedBroadcastStream: // = 66

                    return nfmiGetE2eCommandCapabilities.Contains(66);
            case E2eCommandIds.StopPairedBroadcastStream: // = 67

                    return nfmiGetE2eCommandCapabilities.Contains(67);
            case E2eCommandIds.RequestSppSwitchSync: // = 68

                    return nfmiGetE2eCommandCapabilities.Contains(68);
            case E2eCommandIds.ResponseSppSwitchSync: // = 69

                    return nfmiGetE2eCommandCapabilities.Contains(69);
            case E2eCommandIds.RequestVolatileStateSync: // = 70

                    return nfmiGetE2eCommandCapabilities.Contains(70);
            case E2eCommandIds.ResponseVolatileStateSync: // = 71

                    return nfmiGetE2eCommandCapabilities.Contains(71);
            // SetAdaptiveTuningModeV2 tests 72 and SetAdaptiveTuningMode tests 42; the two do not
            // imply each other.
            case E2eCommandIds.SetAdaptiveTuningModeV2: // = 72

                    return nfmiGetE2eCommandCapabilities.Contains(72);

            }
            // Any E2E command value with no case above returns false here, and the set is not
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the E2E command set through the command and tests the value; nothing is kept
        /// between calls.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this E2eCommandIds e, INfmiGetE2eCommandCapabilitiesV1Command capsCommand)
        {
            // A fault in GetE2eCommandCapabilitiesAsync is rethrown at the caller's await;
            // ConfigureAwait(false) avoids resuming on the caller's context.
            var capabilities = await capsCommand.GetE2eCommandCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for any listed command, which here is every named member up to
            // code 72.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given erase memory target id is supported on the current device based on
        /// past communications with the device.  The supported erase memory target ids are only valid after a successful call to 
        /// ISysGetPpsMemoryTargetIdCapabilitiesV1Command.GetPpsMemoryTargetIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPpsMemoryTargetIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given erase memory target id is supported on the current device.</returns>

        public static bool IsSupported(this EraseMemoryTargetIdsV1 e, ISet<int> sysGetPpsMemoryTargetIdCapabilities)
        {
            // Covers EzairoEeprom, EzairoFlash and WearLevel at codes 3, 4 and 11 of the PPS
            // memory target set; WearLevel is the one member the copy and DFU target enums do not
            // have.
            switch (e)
            {
            case EraseMemoryTargetIdsV1.EzairoEeprom: // = 3

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(3);
            case EraseMemoryTargetIdsV1.EzairoFlash: // = 4

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(4);
            // With a set of {3, 11}, WearLevel and EzairoEeprom are true and EzairoFlash is false.
            case EraseMemoryTargetIdsV1.WearLevel: // = 11

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(11);

            }
            // Values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the PPS memory target set and tests the erase target against it. The same
        /// command serves the copy, DFU, memory and NVM error target wrappers.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this EraseMemoryTargetIdsV1 e, ISysGetPpsMemoryTargetIdCapabilitiesV1Command capsCommand)
        {
            // If the command fails, the task faults with that exception and no lookup is made.
            var capabilities = await capsCommand.GetPpsMemoryTargetIdCapabilitiesAsync().ConfigureAwait(false);
            // The answer is a single membership test on the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given requestable and streamable feature is supported on the current device based on
        /// past communications with the device.  The supported requestable and streamable features are only valid after a successful call to 
        /// IUiGetFeatureIdCapabilitiesV1Command.GetFeatureIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetFeatureIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given requestable and streamable feature is supported on the current device.</returns>

        public static bool IsSupported(this FeatureIds e, ISet<int> uiGetFeatureIdCapabilities)
        {
            // Maps each feature to a code of the feature ID set. The cases are grouped by feature
            // rather than by code, and many features come in a plain and a NoE2e form with
            // separate codes, such as ToggleMute at 124 and ToggleMuteNoE2e at 125, each tested on
            // its own.
            switch (e)
            {
            case FeatureIds.DoNothing: // = 19

                    return uiGetFeatureIdCapabilities.Contains(19);
            // With a set of {124}, ToggleMute is true and ToggleMuteNoE2e, which tests 125, is
            // false; the two forms share an answer only when the device reports both codes or
            // neither.
            case FeatureIds.ToggleMuteNoE2e: // = 125

                    return uiGetFeatureIdCapabilities.Contains(125);
            // In most plain and NoE2e pairs the NoE2e code is one above the plain code, as with
            // IncrementMemory at 35 and IncrementMemoryNoE2e at 36, but the LE Audio group breaks
            // this, with IncrementLeAudioStreamingVolumeNoE2e at 169 and
            // IncrementLeAudioStreamingVolume at 173, so each code must be read from its own case.
            case FeatureIds.IncrementMemoryNoE2e: // = 36

                    return uiGetFeatureIdCapabilities.Contains(36);
            case FeatureIds.DecrementMemoryNoE2e: // = 11

                    return uiGetFeatureIdCapabilities.Contains(11);
            case FeatureIds.RefreshMemoryNoE2e: // = 62

                    return uiGetFeatureIdCapabilities.Contains(62);
            case FeatureIds.HomeMemoryNoE2e: // = 27

                    return uiGetFeatureIdCapabilities.Contains(27);
            case FeatureIds.IncrementVolumeNoE2e: // = 43

                    return uiGetFeatureIdCapabilities.Contains(43);
            case FeatureIds.DecrementVolumeNoE2e: // = 18

                    return uiGetFeatureIdCapabilities.Contains(18);
            case FeatureIds.SprinklerUpVolumeNoE2e: // = 117

                    return uiGetFeatureIdCapabilities.Contains(117);
            case FeatureIds.SprinklerDownVolumeNoE2e: // = 107

                    return uiGetFeatureIdCapabilities.Contains(107);
            case FeatureIds.IncrementTinnitusVolumeNoE2e: // = 41

                    return uiGetFeatureIdCapabilities.Contains(41);
            case FeatureIds.DecrementTinnitusVolumeNoE2e: // = 16

                    return uiGetFeatureIdCapabilities.Contains(16);
            case FeatureIds.IncrementTinnitusAndMicVolumeNoE2e: // = 39

                    return uiGetFeatureIdCapabilities.Contains(39);
            case FeatureIds.DecrementTinnitusAndMicVolumeNoE2e: // = 14

                    return uiGetFeatureIdCapabilities.Contains(14);
            case FeatureIds.SprinklerUpTinnitusVolumeNoE2e: // = 115

                    return uiGetFeatureIdCapabilities.Contains(115);
            case FeatureIds.EnterAtrNoE2e: // = 21

                    return uiGetFeatureIdCapabilities.Contains(21);
            case FeatureIds.LeaveAtrNoE2e: // = 46

                    return uiGetFeatureIdCapabilities.Contains(46);
            // ToggleMute tests 124; a device that reports only the NoE2e code 125 leaves this
            // false.
            case FeatureIds.ToggleMute: // = 124

                    return uiGetFeatureIdCapabilities.Contains(124);
            case FeatureIds.IncrementMemory: // = 35

                    return uiGetFeatureIdCapabilities.Contains(35);
            case FeatureIds.DecrementMemory: // = 10

                    return uiGetFeatureIdCapabilities.Contains(10);
            case FeatureIds.RefreshMemory: // = 61

                    return uiGetFeatureIdCapabilities.Contains(61);
            case FeatureIds.HomeMemory: // = 26

                    return uiGetFeatureIdCapabilities.Contains(26);
            case FeatureIds.IncrementVolume: // = 42

                    return uiGetFeatureIdCapabilities.Contains(42);
            case FeatureIds.DecrementVolume: // = 17

                    return uiGetFeatureIdCapabilities.Contains(17);
            case FeatureIds.SprinklerUpVolume: // = 116

                    return uiGetFeatureIdCapabilities.Contains(116);
            case FeatureIds.SprinklerDownVolume: // = 106

                    return uiGetFeatureIdCapabilities.Contains(106);
            case FeatureIds.IncrementTinnitusVolume: // = 40

                    return uiGetFeatureIdCapabilities.Contains(40);
            case FeatureIds.DecrementTinnitusVolume: // = 15

                    return uiGetFeatureIdCapabilities.Contains(15);
            case FeatureIds.IncrementTinnitusAndMicVolume: // = 38

                    return uiGetFeatureIdCapabilities.Contains(38);
            case FeatureIds.DecrementTinnitusAndMicVolume: // = 13

                    return uiGetFeatureIdCapabilities.Contains(13);
            case FeatureIds.SprinklerUpTinnitusVolume: // = 114

                    return uiGetFeatureIdCapabilities.Contains(114);
            case FeatureIds.EnterAtr: // = 20

                    return uiGetFeatureIdCapabilities.Contains(20);
            case FeatureIds.LeaveAtr: // = 45

                    return uiGetFeatureIdCapabilities.Contains(45);
            // The SyncOnly members have their own codes, MuteStateSyncOnly at 52, MemorySyncOnly
            // at 49 and VolumeSyncOnly at 137, and are not implied by the matching toggle or step
            // features.
            case FeatureIds.MuteStateSyncOnly: // = 52

                    return uiGetFeatureIdCapabilities.Contains(52);
            case FeatureIds.MemorySyncOnly: // = 49

                    return uiGetFeatureIdCapabilities.Contains(49);
            case FeatureIds.VolumeSyncOnly: // = 137

                    return uiGetFeatureIdCapabilities.Contains(137);
            case FeatureIds.SprinklerDownTinnitusVolumeNoE2e: // = 105

                    return uiGetFeatureIdCapabilities.Contains(105);
            case FeatureIds.SprinklerDownTinnitusVolume: // = 104

                    return uiGetFeatureIdCapabilities.Contains(104);
            case FeatureIds.TinnitusSyncOnly: // = 120

                    return uiGetFeatureIdCapabilities.Contains(120);
            case FeatureIds.RotateVolumeNoE2e: // = 69

                    return uiGetFeatureIdCapabilities.Contains(69);
            case FeatureIds.RotateVolume: // = 68

                    return uiGetFeatureIdCapabilities.Contains(68);
            case FeatureIds.RotateTinnitusVolumeNoE2e: // = 67

                    return uiGetFeatureIdCapabilities.Contains(67);
            case FeatureIds.RotateTinnitusAndMicVolumeNoE2e: // = 65

                    return uiGetFeatureIdCapabilities.Contains(65);
            case FeatureIds.RotateTinnitusVolume: // = 66

                    return uiGetFeatureIdCapabilities.Contains(66);
            case FeatureIds.RotateTinnitusAndMicVolume: // = 64

                    return uiGetFeatureIdCapabilities.Contains(64);
            case FeatureIds.IncrementBalanceNoE2e: // = 31

                    return uiGetFeatureIdCapabilities.Contains(31);
            case FeatureIds.DecrementBalanceNoE2e: // = 6

                    return uiGetFeatureIdCapabilities.Contains(6);
            case FeatureIds.SprinklerUpBalanceNoE2e: // = 111

                    return uiGetFeatureIdCapabilities.Contains(111);
            case FeatureIds.SprinklerDownBalanceNoE2e: // = 101

                    return uiGetFeatureIdCapabilities.Contains(101);
            case FeatureIds.IncrementBalance: // = 30

                    return uiGetFeatureIdCapabilities.Contains(30);
            case FeatureIds.DecrementBalance: // = 5

                    return uiGetFeatureIdCapabilities.Contains(5);
            case FeatureIds.SprinklerUpBalance: // = 110

                    return uiGetFeatureIdCapabilities.Contains(110);
            case FeatureIds.SprinklerDownBalance: // = 100

                    return uiGetFeatureIdCapabilities.Contains(100);
            case FeatureIds.IncrementMemoryNoIndicator: // = 37

                    return uiGetFeatureIdCapabilities.Contains(37);
            case FeatureIds.DecrementMemoryNoIndicator: // = 12

                    return uiGetFeatureIdCapabilities.Contains(12);
            case FeatureIds.MemorySyncOnlyNoIndicator: // = 50

                    return uiGetFeatureIdCapabilities.Contains(50);
            case FeatureIds.EnterAtrNoIndicator: // = 22

                    return uiGetFeatureIdCapabilities.Contains(22);
            case FeatureIds.LeaveAtrNoIndicator: // = 47

                    return uiGetFeatureIdCapabilities.Contains(47);
            case FeatureIds.ToggleFavoriteMemoryNoE2e: // = 123

                    return uiGetFeatureIdCapabilities.Contains(123);
            case FeatureIds.ToggleTinnitusNoE2e: // = 129

                    return uiGetFeatureIdCapabilities.Contains(129);
            case FeatureIds.PowerOffNoE2e: // = 58

                    return uiGetFeatureIdCapabilities.Contains(58);
            case FeatureIds.ToggleStreamingNoE2e: // = 128

                    return uiGetFeatureIdCapabilities.Contains(128);
            case FeatureIds.ToggleStreaming: // = 127

                    return uiGetFeatureIdCapabilities.Contains(127);
            case FeatureIds.IncrementAccessoryStreamingVolumeNoE2e: // = 29

                    return uiGetFeatureIdCapabilities.Contains(29);
            case FeatureIds.DecrementAccessoryStreamingVolumeNoE2e: // = 4

                    return uiGetFeatureIdCapabilities.Contains(4);
            case FeatureIds.SprinklerUpAccessoryStreamingVolumeNoE2e: // = 109

                    return uiGetFeatureIdCapabilities.Contains(109);
            case FeatureIds.SprinklerDownAccessoryStreamingVolumeNoE2e: // = 99

                    return uiGetFeatureIdCapabilities.Contains(99);
            case FeatureIds.IncrementAccessoryStreamingVolume: // = 28

                    return uiGetFeatureIdCapabilities.Contains(28);
            case FeatureIds.DecrementAccessoryStreamingVolume: // = 3

                    return uiGetFeatureIdCapabilities.Contains(3);
            case FeatureIds.SprinklerUpAccessoryStreamingVolume: // = 108

                    return uiGetFeatureIdCapabilities.Contains(108);
            case FeatureIds.SprinklerDownAccessoryStreamingVolume: // = 98

                    return uiGetFeatureIdCapabilities.Contains(98);
            // AccessoryStreamingVolumeSyncOnly tests code 0, which is an ordinary entry here and
            // carries no special meaning in the lookup.
            case FeatureIds.AccessoryStreamingVolumeSyncOnly: // = 0

                    return uiGetFeatureIdCapabilities.Contains(0);
            case FeatureIds.TriggerManualAlert: // = 131

                    return uiGetFeatureIdCapabilities.Contains(131);
            case FeatureIds.CancelAlert: // = 2

                    return uiGetFeatureIdCapabilities.Contains(2);
            case FeatureIds.ToggleWiCrosTxMuteNoE2e: // = 130

                    return uiGetFeatureIdCapabilities.Contains(130);
            case FeatureIds.PowerOff: // = 57

                    return uiGetFeatureIdCapabilities.Contains(57);
            case FeatureIds.PowerOffRadio: // = 59

                    return uiGetFeatureIdCapabilities.Contains(59);
            case FeatureIds.PowerOffRadioNoE2e: // = 60

                    return uiGetFeatureIdCapabilities.Contains(60);
            case FeatureIds.SaveAccessoryStreamingVolume: // = 71

                    return uiGetFeatureIdCapabilities.Contains(71);
            case FeatureIds.SaveAndUpdateAccessoryStreamingVolume: // = 72

                    return uiGetFeatureIdCapabilities.Contains(72);
            case FeatureIds.UpdateAccessoryStreamingVolume: // = 136

                    return uiGetFeatureIdCapabilities.Contains(136);
            case FeatureIds.StartUpMemory: // = 119

                    return uiGetFeatureIdCapabilities.Contains(119);
            case FeatureIds.PlayIndicator: // = 55

                    return uiGetFeatureIdCapabilities.Contains(55);
            case FeatureIds.EnterAutoSwitchMemory: // = 23

                    return uiGetFeatureIdCapabilities.Contains(23);
            case FeatureIds.ExitAutoSwitchMemory: // = 25

                    return uiGetFeatureIdCapabilities.Contains(25);
            case FeatureIds.EnterE2eAtr: // = 24

                    return uiGetFeatureIdCapabilities.Contains(24);
            case FeatureIds.LeaveE2eAtr: // = 48

                    return uiGetFeatureIdCapabilities.Contains(48);
            case FeatureIds.PlayTestIndicator: // = 56

                    return uiGetFeatureIdCapabilities.Contains(56);
            case FeatureIds.SetMemory: // = 85

                    return uiGetFeatureIdCapabilities.Contains(85);
            case FeatureIds.SetVolumeNoIndicator: // = 95

                    return uiGetFeatureIdCapabilities.Contains(95);
            case FeatureIds.SetTinnitusVolumeNoIndicator: // = 90

                    return uiGetFeatureIdCapabilities.Contains(90);
            case FeatureIds.SetLeaStreamingVolumeNoIndicator: // = 84

                    return uiGetFeatureIdCapabilities.Contains(84);
            case FeatureIds.SetBalanceNoIndicator: // = 76

                    return uiGetFeatureIdCapabilities.Contains(76);
            case FeatureIds.SetAccessoryStreamingVolumeNoIndicator: // = 73

                    return uiGetFeatureIdCapabilities.Contains(73);
            case FeatureIds.SetMute: // = 86

                    return uiGetFeatureIdCapabilities.Contains(86);
            case FeatureIds.SetTinnitusMute: // = 89

                    return uiGetFeatureIdCapabilities.Contains(89);
            case FeatureIds.SetNoiseControl: // = 87

                    return uiGetFeatureIdCapabilities.Contains(87);
            case FeatureIds.StartStopAccessoryStreaming: // = 118

                    return uiGetFeatureIdCapabilities.Contains(118);
            case FeatureIds.MuteAndSetUnmuteVolume: // = 51

                    return uiGetFeatureIdCapabilities.Contains(51);
            case FeatureIds.MuteTinnitusAndSetUnmuteVolume: // = 53

                    return uiGetFeatureIdCapabilities.Contains(53);
            case FeatureIds.RunSelfCheckDiagnostics: // = 70

                    return uiGetFeatureIdCapabilities.Contains(70);
            case FeatureIds.SetWiCrosTxMute: // = 96

                    return uiGetFeatureIdCapabilities.Contains(96);
            case FeatureIds.RequestPva: // = 63

                    return uiGetFeatureIdCapabilities.Contains(63);
            case FeatureIds.NotifyPvaStatus: // = 54

                    return uiGetFeatureIdCapabilities.Contains(54);
            case FeatureIds.DecrementGassVolume: // = 7

                    return uiGetFeatureIdCapabilities.Contains(7);
            case FeatureIds.IncrementGassVolume: // = 32

                    return uiGetFeatureIdCapabilities.Contains(32);
            case FeatureIds.ToggleAdaptiveTuningModeNoE2e: // = 122

                    return uiGetFeatureIdCapabilities.Contains(122);
            case FeatureIds.ToggleAdaptiveTuningMode: // = 121

                    return uiGetFeatureIdCapabilities.Contains(121);
            case FeatureIds.SetAdaptiveTuningModeNoE2e: // = 74

                    return uiGetFeatureIdCapabilities.Contains(74);
            case FeatureIds.SetUpVolume: // = 94

                    return uiGetFeatureIdCapabilities.Contains(94);
            case FeatureIds.SetDownVolume: // = 80

                    return uiGetFeatureIdCapabilities.Contains(80);
            case FeatureIds.SetUpAccessoryStreamingVolume: // = 91

                    return uiGetFeatureIdCapabilities.Contains(91);
            case FeatureIds.SetDownAccessoryStreamingVolume: // = 77

                    return uiGetFeatureIdCapabilities.Contains(77);
            case FeatureIds.SetUpTinnitusVolume: // = 93

                    return uiGetFeatureIdCapabilities.Contains(93);
            case FeatureIds.SetDownTinnitusVolume: // = 79

                    return uiGetFeatureIdCapabilities.Contains(79);
            case FeatureIds.SetEqualizerBassNoE2e: // = 81

                    return uiGetFeatureIdCapabilities.Contains(81);
            case FeatureIds.SetEqualizerMiddleNoE2e: // = 82

                    return uiGetFeatureIdCapabilities.Contains(82);
            case FeatureIds.SetEqualizerTrebleNoE2e: // = 83

                    return uiGetFeatureIdCapabilities.Contains(83);
            case FeatureIds.IncrementLeaStreamingVolumeNoE2e: // = 34

                    return uiGetFeatureIdCapabilities.Contains(34);
            case FeatureIds.DecrementLeaStreamingVolumeNoE2e: // = 9

                    return uiGetFeatureIdCapabilities.Contains(9);
            case FeatureIds.SprinklerDownLeaStreamingVolumeNoE2e: // = 103

                    return uiGetFeatureIdCapabilities.Contains(103);
            case FeatureIds.SprinklerUpLeaStreamingVolumeNoE2e: // = 113

                    return uiGetFeatureIdCapabilities.Contains(113);
            case FeatureIds.IncrementLeaStreamingVolume: // = 33

                    return uiGetFeatureIdCapabilities.Contains(33);
            case FeatureIds.DecrementLeaStreamingVolume: // = 8

                    return uiGetFeatureIdCapabilities.Contains(8);
            case FeatureIds.SprinklerDownLeaStreamingVolume: // = 102

                    return uiGetFeatureIdCapabilities.Contains(102);
            case FeatureIds.SprinklerUpLeaStreamingVolume: // = 112

                    return uiGetFeatureIdCapabilities.Contains(112);
            case FeatureIds.SetUpLeaStreamingVolume: // = 92

                    return uiGetFeatureIdCapabilities.Contains(92);
            case FeatureIds.SetDownLeaStreamingVolume: // = 78

                    return uiGetFeatureIdCapabilities.Contains(78);
            case FeatureIds.LeaStreamingVolumeSyncOnly: // = 44

                    return uiGetFeatureIdCapabilities.Contains(44);
            case FeatureIds.SetAshaStreamingVolumeNoIndicator: // = 75

                    return uiGetFeatureIdCapabilities.Contains(75);
            case FeatureIds.SetNoiseReductionStrengthNoE2e: // = 88

                    return uiGetFeatureIdCapabilities.Contains(88);
            case FeatureIds.SetWindReductionStrengthNoE2e: // = 97

                    return uiGetFeatureIdCapabilities.Contains(97);
            // The Unmute set features use 132 to 135, separate from SetUpVolume at 94 and
            // SetDownVolume at 80, so support for one says nothing about the other.
            case FeatureIds.UnmuteSetUpVolume: // = 135

                    return uiGetFeatureIdCapabilities.Contains(135);
            case FeatureIds.UnmuteSetDownVolume: // = 133

                    return uiGetFeatureIdCapabilities.Contains(133);
            case FeatureIds.UnmuteSetUpTinnitusVolume: // = 134

                    return uiGetFeatureIdCapabilities.Contains(134);
            case FeatureIds.UnmuteSetDownTinnitusVolume: // = 132

                    return uiGetFeatureIdCapabilities.Contains(132);
            case FeatureIds.AcceptLeaPhoneCallNoE2e: // = 161

                    return uiGetFeatureIdCapabilities.Contains(161);
            case FeatureIds.RejectLeaPhoneCallNoE2e: // = 162

                    return uiGetFeatureIdCapabilities.Contains(162);
            case FeatureIds.TerminateLeaPhoneCallNoE2e: // = 163

                    return uiGetFeatureIdCapabilities.Contains(163);
            case FeatureIds.RequestUnlockDtmfKeysNoE2e: // = 167

                    return uiGetFeatureIdCapabilities.Contains(167);
            case FeatureIds.ToggleMuteOutputNoE2e: // = 166

                    return uiGetFeatureIdCapabilities.Contains(166);
            case FeatureIds.SetMicMute: // = 138

                    return uiGetFeatureIdCapabilities.Contains(138);
            case FeatureIds.PowerOnRadio: // = 139

                    return uiGetFeatureIdCapabilities.Contains(139);
            case FeatureIds.PowerOnRadioNoE2e: // = 140

                    return uiGetFeatureIdCapabilities.Contains(140);
            case FeatureIds.SetPowerRadioOn: // = 141

                    return uiGetFeatureIdCapabilities.Contains(141);
            case FeatureIds.DemoMemory: // = 142

                    return uiGetFeatureIdCapabilities.Contains(142);
            case FeatureIds.SetStreamingEqualizerBassNoE2e: // = 143

                    return uiGetFeatureIdCapabilities.Contains(143);
            case FeatureIds.SetStreamingEqualizerMiddleNoE2e: // = 144

                    return uiGetFeatureIdCapabilities.Contains(144);
            case FeatureIds.SetStreamingEqualizerTrebleNoE2e: // = 145

                    return uiGetFeatureIdCapabilities.Contains(145);
            case FeatureIds.SaveEqualizerGainsNoE2e: // = 146

                    return uiGetFeatureIdCapabilities.Contains(146);
            case FeatureIds.IncrementIsoStreamingVolumeNoE2e: // = 148

                    return uiGetFeatureIdCapabilities.Contains(148);
            case FeatureIds.DecrementIsoStreamingVolumeNoE2e: // = 150

                    return uiGetFeatureIdCapabilities.Contains(150);
            case FeatureIds.SprinklerDownIsoStreamingVolumeNoE2e: // = 156

                    return uiGetFeatureIdCapabilities.Contains(156);
            case FeatureIds.SprinklerUpIsoStreamingVolumeNoE2e: // = 158

                    return uiGetFeatureIdCapabilities.Contains(158);
            case FeatureIds.IncrementIsoStreamingVolume: // = 147

                    return uiGetFeatureIdCapabilities.Contains(147);
            case FeatureIds.DecrementIsoStreamingVolume: // = 149

                    return uiGetFeatureIdCapabilities.Contains(149);
            case FeatureIds.SprinklerDownIsoStreamingVolume: // = 155

                    return uiGetFeatureIdCapabilities.Contains(155);
            case FeatureIds.SprinklerUpIsoStreamingVolume: // = 157

                    return uiGetFeatureIdCapabilities.Contains(157);
            case FeatureIds.SetUpIsoStreamingVolume: // = 152

                    return uiGetFeatureIdCapabilities.Contains(152);
            case FeatureIds.SetDownIsoStreamingVolume: // = 153

                    return uiGetFeatureIdCapabilities.Contains(153);
            case FeatureIds.IsoStreamingVolumeSyncOnly: // = 151

                    return uiGetFeatureIdCapabilities.Contains(151);
            case FeatureIds.SetIsoStreamingVolumeNoIndicator: // = 154

                    return uiGetFeatureIdCapabilities.Contains(154);
            case FeatureIds.AcceptIsoPhoneCallNoE2e: // = 164

                    return uiGetFeatureIdCapabilities.Contains(164);
            case FeatureIds.RejectTerminateIsoPhoneCallNoE2e: // = 165

                    return uiGetFeatureIdCapabilities.Contains(165);
            case FeatureIds.StartBroadcastStreamingNoE2e: // = 166

                    return uiGetFeatureIdCapabilities.Contains(166);
            case FeatureIds.StopBroadcastStreamingNoE2e: // = 167

                    return uiGetFeatureIdCapabilities.Contains(167);
            case FeatureIds.ToggleBroadcastStreamingNoE2e: // = 168

                    return uiGetFeatureIdCapabilities.Contains(168);
            // The LE Audio streaming volume features take a continuous run from 169 to 183 in
            // listed order; with a set of {173, 174}, only IncrementLeAudioStreamingVolume and
            // DecrementLeAudioStreamingVolume are true.
            case FeatureIds.IncrementLeAudioStreamingVolumeNoE2e: // = 169

                    return uiGetFeatureIdCapabilities.Contains(169);
            case FeatureIds.DecrementLeAudioStreamingVolumeNoE2e: // = 170

                    return uiGetFeatureIdCapabilities.Contains(170);
            case FeatureIds.SprinklerDownLeAudioStreamingVolumeNoE2e: // = 171

                    return uiGetFeatureIdCapabilities.Contains(171);
            case FeatureIds.SprinklerUpLeAudioStreamingVolumeNoE2e: // = 172

                    return uiGetFeatureIdCapabilities.Contains(172);
            case FeatureIds.IncrementLeAudioStreamingVolume: // = 173

                    return uiGetFeatureIdCapabilities.Contains(173);
            case FeatureIds.DecrementLeAudioStreamingVolume: // = 174

                    return uiGetFeatureIdCapabilities.Contains(174);
            case FeatureIds.SprinklerDownLeAudioStreamingVolume: // = 175

                    return uiGetFeatureIdCapabilities.Contains(175);
            case FeatureIds.SprinklerUpLeAudioStreamingVolume: // = 176

                    return uiGetFeatureIdCapabilities.Contains(176);
            case FeatureIds.LeAudioStreamingVolumeSyncOnly: // = 177

                    return uiGetFeatureIdCapabilities.Contains(177);
            case FeatureIds.SetLeAudioStreamingVolumeNoIndicator: // = 178

                    return uiGetFeatureIdCapabilities.Contains(178);
            case FeatureIds.SetUpLeAudioStreamingVolume: // = 179

                    return uiGetFeatureIdCapabilities.Contains(179);
            case FeatureIds.SetDownLeAudioStreamingVolume: // = 180

                    return uiGetFeatureIdCapabilities.Contains(180);
            case FeatureIds.AcceptLeAudioPhoneCallNoE2e: // = 181

                    return uiGetFeatureIdCapabilities.Contains(181);
            case FeatureIds.RejectTerminateLeAudioPhoneCallNoE2e: // = 182

                    return uiGetFeatureIdCapabilities.Contains(182);
            case FeatureIds.MuteLeAudioAndSetUnmuteVolume: // = 183

                    return uiGetFeatureIdCapabilities.Contains(183);
            case FeatureIds.ToggleBroadcastStreaming: // = 184

                    return uiGetFeatureIdCapabilities.Contains(184);
            // HomeMemoryNoE2eV2 tests 185 while HomeMemoryNoE2e tests 27; the V2 entry is a
            // distinct code and neither implies the other.
            case FeatureIds.HomeMemoryNoE2eV2: // = 185

                    return uiGetFeatureIdCapabilities.Contains(185);
            case FeatureIds.SetMicVolume: // = 186

                    return uiGetFeatureIdCapabilities.Contains(186);
            case FeatureIds.MediaControlTmiPlayMediaNoE2e: // = 186

                    return uiGetFeatureIdCapabilities.Contains(186);
            case FeatureIds.MediaControlTmiPauseMediaNoE2e: // = 187

                    return uiGetFeatureIdCapabilities.Contains(187);
            case FeatureIds.MediaControlTmiStopMediaNoE2e: // = 188

                    return uiGetFeatureIdCapabilities.Contains(188);
            case FeatureIds.MediaControlTmiPreviousTrackMediaNoE2e: // = 189

                    return uiGetFeatureIdCapabilities.Contains(189);
            case FeatureIds.MediaControlTmiNextTrackMediaNoE2e: // = 190

                    return uiGetFeatureIdCapabilities.Contains(190);
            // SetBisSyncSuspended, ToggleBisSyncSuspended and ToggleBisSyncSuspendedNoE2e test
            // 191, 192 and 193 respectively, each on its own.
            case FeatureIds.SetBisSyncSuspended: // = 191

                    return uiGetFeatureIdCapabilities.Contains(191);
            case FeatureIds.ToggleBisSyncSuspended: // = 192

                    return uiGetFeatureIdCapabilities.Contains(192);
            case FeatureIds.ToggleBisSyncSuspendedNoE2e: // = 193

                    return uiGetFeatureIdCapabilities.Contains(193);
            case FeatureIds.ActivateMuteNoE2e: // = 194

                    return uiGetFeatureIdCapabilities.Contains(194);
            case FeatureIds.DeactivateMuteNoE2e: // = 195

                    return uiGetFeatureIdCapabilities.Contains(195);
            case FeatureIds.ActivateAdaptiveTuningModeNoE2e: // = 196

                    return uiGetFeatureIdCapabilities.Contains(196);
            case FeatureIds.DeactivateAdaptiveTuningModeNoE2e: // = 197

                    return uiGetFeatureIdCapabilities.Contains(197);
            // SetAdaptiveTuningModeNoE2eV2 tests 198, the highest code in this table.
            case FeatureIds.SetAdaptiveTuningModeNoE2eV2: // = 198

                    return uiGetFeatureIdCapabilities.Contains(198);

            }
            // Reached only by feature values with no case; returns false without reading the set.
            return false;
        }

        /// <summary>
        /// Fetches the feature ID set and tests the value. Unlike most wrappers here it passes
        /// false to the capability method; what that argument selects is decided by the command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this FeatureIds e, IUiGetFeatureIdCapabilitiesV1Command capsCommand)
        {
            // Exceptions from GetFeatureIdCapabilitiesAsync propagate through the returned task;
            // ConfigureAwait(false) keeps the continuation off the caller's context.
            var capabilities = await capsCommand.GetFeatureIdCapabilitiesAsync(false).ConfigureAwait(false);
            // The large feature table is searched by the switch, then a single Contains call
            // decides the answer.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given force exception type is supported on the current device based on
        /// past communications with the device.  The supported force exception types are only valid after a successful call to 
        /// IDevGetForceExceptionCapabilitiesV1Command.GetForceExceptionCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="devGetForceExceptionCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given force exception type is supported on the current device.</returns>

        public static bool IsSupported(this ForceExceptionTypes e, ISet<int> devGetForceExceptionCapabilities)
        {
            // Maps ForcedException and BleRadioAssert to codes 0 and 1 of the force exception set.
            // The method only reports whether a type is listed by the device; it triggers nothing
            // itself.
            switch (e)
            {
            case ForceExceptionTypes.ForcedException: // = 0

                    return devGetForceExceptionCapabilities.Contains(0);
            // With a set of {0}, ForcedException is true and BleRadioAssert is false.
            case ForceExceptionTypes.BleRadioAssert: // = 1

                    return devGetForceExceptionCapabilities.Contains(1);

            }
            // Any value outside the two labels is reported unsupported without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the force exception set and checks the type; calling this has no effect beyond
        /// awaiting the capability command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this ForceExceptionTypes e, IDevGetForceExceptionCapabilitiesV1Command capsCommand)
        {
            // A failure in the command surfaces at the caller's await; the lookup does not run.
            var capabilities = await capsCommand.GetForceExceptionCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for either listed type.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given derivable imu stream is supported on the current device based on
        /// past communications with the device.  The supported derivable imu streams are only valid after a successful call to 
        /// IIssGetStreamCapabilitiesV1Command.GetStreamCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="issGetStreamCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given derivable imu stream is supported on the current device.</returns>

        public static bool IsSupported(this ImuStreamIds e, ISet<int> issGetStreamCapabilities)
        {
            // Has one labelled member, ImuAccelerometerAndGyroscope26Hz, testing code 1 of the
            // stream set; IssStreamableStreamIds and IssStreamIds test the same code for their
            // member of that name, so all three agree.
            switch (e)
            {
            // A set of {2} makes this false even though the sound level meter stream is available.
            case ImuStreamIds.ImuAccelerometerAndGyroscope26Hz: // = 1

                    return issGetStreamCapabilities.Contains(1);

            }
            // All other ImuStreamIds values return false here without the set being read.
            return false;
        }

        /// <summary>
        /// Awaits the stream capability command and tests the IMU stream against the result; each
        /// call repeats the command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this ImuStreamIds e, IIssGetStreamCapabilitiesV1Command capsCommand)
        {
            // Exceptions from the command reach the caller through the task; the continuation is
            // not posted back to the caller's context.
            var capabilities = await capsCommand.GetStreamCapabilitiesAsync().ConfigureAwait(false);
            // The single listed member throws if the command returned a null set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given streamable stream type is supported on the current device based on
        /// past communications with the device.  The supported streamable stream types are only valid after a successful call to 
        /// IIssGetStreamCapabilitiesV1Command.GetStreamCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="issGetStreamCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given streamable stream type is supported on the current device.</returns>

        public static bool IsSupported(this IssStreamableStreamIds e, ISet<int> issGetStreamCapabilities)
        {
            // Combines the IMU and sound level meter streams at codes 1 and 2 of the stream set,
            // matching ImuStreamIds and AudStreamIds for those members; it has no member for code
            // 0.
            switch (e)
            {
            case IssStreamableStreamIds.ImuAccelerometerAndGyroscope26Hz: // = 1

                    return issGetStreamCapabilities.Contains(1);
            // With a set of {1, 2}, both members are true; with {1}, only the IMU stream is.
            case IssStreamableStreamIds.AudSoundLevelMeter: // = 2

                    return issGetStreamCapabilities.Contains(2);

            }
            // Unlisted values come here and are reported unsupported; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the stream set through the same command as the other stream wrappers and checks
        /// the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this IssStreamableStreamIds e, IIssGetStreamCapabilitiesV1Command capsCommand)
        {
            // A faulted command faults this task; ConfigureAwait(false) avoids the caller's
            // context.
            var capabilities = await capsCommand.GetStreamCapabilitiesAsync().ConfigureAwait(false);
            // The answer is membership of the member's code in the fetched set and nothing more.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given stream id is supported on the current device based on
        /// past communications with the device.  The supported stream ids are only valid after a successful call to 
        /// IIssGetStreamCapabilitiesV1Command.GetStreamCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="issGetStreamCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given stream id is supported on the current device.</returns>

        public static bool IsSupported(this IssStreamIds e, ISet<int> issGetStreamCapabilities)
        {
            // Every case, including ImuAccelerometerAndGyroscope26Hz, consults the set.
            switch (e)
            {
            // Unspecified tests code 0, so unlike IssStreamableStreamIds this enum has a member
            // that reacts to 0; with a set of {1, 2} Unspecified is false.
            case IssStreamIds.Unspecified: // = 0

                    return issGetStreamCapabilities.Contains(0);
            case IssStreamIds.ImuAccelerometerAndGyroscope26Hz: // = 1

                    // This case returns true only when the set holds code 1.
                    return issGetStreamCapabilities.Contains(1);
            // AudSoundLevelMeter tests 2 against the same set AudStreamIds reads, so both report
            // alike for one set.
            case IssStreamIds.AudSoundLevelMeter: // = 2

                    return issGetStreamCapabilities.Contains(2);

            }
            // Values without a case reach this return and are reported unsupported without the set
            // being read.
            return false;
        }

        /// <summary>
        /// Fetches the stream set and tests the stream ID; the IMU, audio and streamable stream
        /// wrappers await the same command, so one fetched set can serve all four enums.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this IssStreamIds e, IIssGetStreamCapabilitiesV1Command capsCommand)
        {
            // If the command throws, the exception is rethrown at the caller's await.
            var capabilities = await capsCommand.GetStreamCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the three listed members.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given LED function is supported on the current device based on
        /// past communications with the device.  The supported LED functions are only valid after a successful call to 
        /// ISysGetLedFunctionCapabilitiesV1Command.GetLedFunctionCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetLedFunctionCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given LED function is supported on the current device.</returns>

        public static bool IsSupported(this LedFunctions e, ISet<int> sysGetLedFunctionCapabilities)
        {
            // Maps Off, SolidOn, Blink and Alternate to codes 0 through 3 of the LED function set,
            // each used once.
            switch (e)
            {
            // Off is not assumed available; it tests 0 and is false for an empty set.
            case LedFunctions.Off: // = 0

                    return sysGetLedFunctionCapabilities.Contains(0);
            case LedFunctions.SolidOn: // = 1

                    return sysGetLedFunctionCapabilities.Contains(1);
            case LedFunctions.Blink: // = 2

                    return sysGetLedFunctionCapabilities.Contains(2);
            case LedFunctions.Alternate: // = 3

                    return sysGetLedFunctionCapabilities.Contains(3);

            }
            // LED function values with no case are reported unsupported here without the set being
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the LED function set and checks the value; nothing is kept for later calls.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this LedFunctions e, ISysGetLedFunctionCapabilitiesV1Command capsCommand)
        {
            // A fault in the command propagates through the task; ConfigureAwait(false) keeps the
            // continuation off the caller's context.
            var capabilities = await capsCommand.GetLedFunctionCapabilitiesAsync().ConfigureAwait(false);
            // The result is the membership of this function's code in the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given LED pattern is supported on the current device based on
        /// past communications with the device.  The supported LED patterns are only valid after a successful call to 
        /// ISysGetLedPatternCapabilitiesV1Command.GetLedPatternCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetLedPatternCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given LED pattern is supported on the current device.</returns>

        public static bool IsSupported(this LedPatterns e, ISet<int> sysGetLedPatternCapabilities)
        {
            // Only the Steady pattern is listed. Every other value returns false.
            switch (e)
            {
            // With a set of {0, 1}, Steady tests 0 and is true; any further code the device
            // reports has no member here to match it.
            case LedPatterns.Steady: // = 0

                    return sysGetLedPatternCapabilities.Contains(0);

            }
            // Since the set is not read on this path, a null set throws only when the value is
            // Steady.
            return false;
        }

        /// <summary>
        /// Fetches the LED pattern set and tests the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this LedPatterns e, ISysGetLedPatternCapabilitiesV1Command capsCommand)
        {
            // An exception from GetLedPatternCapabilitiesAsync surfaces at the caller's await.
            var capabilities = await capsCommand.GetLedPatternCapabilitiesAsync().ConfigureAwait(false);
            // For this enum the answer can only be true for Steady, and only when 0 is in the
            // fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given LED type is supported on the current device based on
        /// past communications with the device.  The supported LED types are only valid after a successful call to 
        /// ISysGetLedTypeCapabilitiesV1Command.GetLedTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetLedTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given LED type is supported on the current device.</returns>

        public static bool IsSupported(this LedTypes e, ISet<int> sysGetLedTypeCapabilities)
        {
            // Maps None, Green, Red and Blinky to codes 0 through 3 of the LED type set.
            // PrimaryLedTypes and SecondaryLedTypes read the same set with the same code per
            // colour, so Red is 2 in all three.
            switch (e)
            {
            // None tests 0 and is treated as a reported capability, not as an always-true default.
            case LedTypes.None: // = 0

                    return sysGetLedTypeCapabilities.Contains(0);
            case LedTypes.Green: // = 1

                    return sysGetLedTypeCapabilities.Contains(1);
            case LedTypes.Red: // = 2

                    return sysGetLedTypeCapabilities.Contains(2);
            case LedTypes.Blinky: // = 3

                    return sysGetLedTypeCapabilities.Contains(3);

            }
            // Unlisted LED type values return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the LED type set and checks the value. The primary and secondary LED type
        /// wrappers await the same command, so one fetched set can answer all three enums.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this LedTypes e, ISysGetLedTypeCapabilitiesV1Command capsCommand)
        {
            // Command failures are rethrown at the caller's await; no lookup runs after a failure.
            var capabilities = await capsCommand.GetLedTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the four listed LED types.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given local ui event is supported on the current device based on
        /// past communications with the device.  The supported local ui events are only valid after a successful call to 
        /// IUiGetLocalUiEventCapabilitiesV1Command.GetLocalUiEventCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetLocalUiEventCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given local ui event is supported on the current device.</returns>

        public static bool IsSupported(this LocalUiEvents e, ISet<int> uiGetLocalUiEventCapabilities)
        {
            // Maps local UI events to codes of the local UI event set. Codes 0 through 26 are each
            // used once, with the rotary and GMR events at 0 to 5 and the push button events from
            // 6 upward, though the cases are grouped by button rather than by code.
            switch (e)
            {
            // For each of the first three buttons the extended press, hold and release take three
            // consecutive codes and the short press release takes the next; PushButton1 uses 6, 7,
            // 8 and 9, so a set of {6, 7, 8} supports its extended press events but not its short
            // press release.
            case LocalUiEvents.PushButton1ShortPressRelease: // = 9

                    return uiGetLocalUiEventCapabilities.Contains(9);
            case LocalUiEvents.PushButton1ExtendedPress: // = 6

                    return uiGetLocalUiEventCapabilities.Contains(6);
            case LocalUiEvents.PushButton1ExtendedPressHold: // = 7

                    return uiGetLocalUiEventCapabilities.Contains(7);
            case LocalUiEvents.PushButton1ExtendedPressRelease: // = 8

                    return uiGetLocalUiEventCapabilities.Contains(8);
            case LocalUiEvents.PushButton2ShortPressRelease: // = 13

                    return uiGetLocalUiEventCapabilities.Contains(13);
            case LocalUiEvents.PushButton2ExtendedPress: // = 10

                    return uiGetLocalUiEventCapabilities.Contains(10);
            case LocalUiEvents.PushButton2ExtendedPressHold: // = 11

                    return uiGetLocalUiEventCapabilities.Contains(11);
            case LocalUiEvents.PushButton2ExtendedPressRelease: // = 12

                    return uiGetLocalUiEventCapabilities.Contains(12);
            case LocalUiEvents.PushButton3ShortPressRelease: // = 17

                    return uiGetLocalUiEventCapabilities.Contains(17);
            case LocalUiEvents.PushButton3ExtendedPress: // = 14

                    return uiGetLocalUiEventCapabilities.Contains(14);
            case LocalUiEvents.PushButton3ExtendedPressHold: // = 15

                    return uiGetLocalUiEventCapabilities.Contains(15);
            case LocalUiEvents.PushButton3ExtendedPressRelease: // = 16

                    return uiGetLocalUiEventCapabilities.Contains(16);
            case LocalUiEvents.DigitalRotarySwitch1Rotate: // = 1

                    return uiGetLocalUiEventCapabilities.Contains(1);
            case LocalUiEvents.DigitalRotarySwitch2Rotate: // = 2

                    return uiGetLocalUiEventCapabilities.Contains(2);
            case LocalUiEvents.GmrGmrActive: // = 4

                    return uiGetLocalUiEventCapabilities.Contains(4);
            case LocalUiEvents.GmrExtendedGmr: // = 3

                    return uiGetLocalUiEventCapabilities.Contains(3);
            case LocalUiEvents.GmrGmrInactive: // = 5

                    return uiGetLocalUiEventCapabilities.Contains(5);
            case LocalUiEvents.AnalogRotarySwitchRotate: // = 0

                    return uiGetLocalUiEventCapabilities.Contains(0);
            // TapDoubleTap tests 18, and the medium and long press events follow from 19 to 26,
            // alternating press and release per button: PushButton1MediumPress is 19 and its
            // release is 20.
            case LocalUiEvents.TapDoubleTap: // = 18

                    return uiGetLocalUiEventCapabilities.Contains(18);
            case LocalUiEvents.PushButton1MediumPress: // = 19

                    return uiGetLocalUiEventCapabilities.Contains(19);
            case LocalUiEvents.PushButton1MediumPressRelease: // = 20

                    return uiGetLocalUiEventCapabilities.Contains(20);
            case LocalUiEvents.PushButton2MediumPress: // = 21

                    return uiGetLocalUiEventCapabilities.Contains(21);
            case LocalUiEvents.PushButton2MediumPressRelease: // = 22

                    return uiGetLocalUiEventCapabilities.Contains(22);
            case LocalUiEvents.PushButton1LongPress: // = 23

                    return uiGetLocalUiEventCapabilities.Contains(23);
            case LocalUiEvents.PushButton1LongPressRelease: // = 24

                    return uiGetLocalUiEventCapabilities.Contains(24);
            case LocalUiEvents.PushButton2LongPress: // = 25

                    return uiGetLocalUiEventCapabilities.Contains(25);
            case LocalUiEvents.PushButton2LongPressRelease: // = 26

                    return uiGetLocalUiEventCapabilities.Contains(26);

            }
            // Values with no case land here and are reported unsupported without the set being
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the local UI event set and tests the value; each call awaits the command again.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this LocalUiEvents e, IUiGetLocalUiEventCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) avoids resuming on the caller's context; any exception from
            // the command faults the returned task.
            var capabilities = await capsCommand.GetLocalUiEventCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for any listed event.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given local ui object id is supported on the current device based on
        /// past communications with the device.  The supported local ui object ids are only valid after a successful call to 
        /// IUiGetLocalUiObjectIdCapabilitiesV1Command.GetLocalUiObjectIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetLocalUiObjectIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given local ui object id is supported on the current device.</returns>

        public static bool IsSupported(this LocalUiObjectIds e, ISet<int> uiGetLocalUiObjectIdCapabilities)
        {
            // Maps the UI objects to codes 0 through 6 of the local UI object set: Gmr takes 0,
            // the push buttons 1 to 3, Tap 4 and the digital rotary switches 5 and 6.
            switch (e)
            {
            // With a set of {0, 1}, Gmr and PushButton1 are true and the other objects are false;
            // object support is looked up in its own set, apart from event support in
            // LocalUiEvents.
            case LocalUiObjectIds.PushButton1: // = 1

                    return uiGetLocalUiObjectIdCapabilities.Contains(1);
            case LocalUiObjectIds.PushButton2: // = 2

                    return uiGetLocalUiObjectIdCapabilities.Contains(2);
            case LocalUiObjectIds.PushButton3: // = 3

                    return uiGetLocalUiObjectIdCapabilities.Contains(3);
            case LocalUiObjectIds.Gmr: // = 0

                    return uiGetLocalUiObjectIdCapabilities.Contains(0);
            case LocalUiObjectIds.Tap: // = 4

                    return uiGetLocalUiObjectIdCapabilities.Contains(4);
            case LocalUiObjectIds.DigitalRotarySwitch1: // = 5

                    return uiGetLocalUiObjectIdCapabilities.Contains(5);
            case LocalUiObjectIds.DigitalRotarySwitch2: // = 6

                    return uiGetLocalUiObjectIdCapabilities.Contains(6);

            }
            // Values outside the seven labels return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the local UI object set and tests the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this LocalUiObjectIds e, IUiGetLocalUiObjectIdCapabilitiesV1Command capsCommand)
        {
            // An exception from GetLocalUiObjectIdCapabilitiesAsync is rethrown at the caller's
            // await.
            var capabilities = await capsCommand.GetLocalUiObjectIdCapabilitiesAsync().ConfigureAwait(false);
            // The answer depends only on whether the object's code is in the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given memory target id is supported on the current device based on
        /// past communications with the device.  The supported memory target ids are only valid after a successful call to 
        /// ISysGetPpsMemoryTargetIdCapabilitiesV1Command.GetPpsMemoryTargetIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPpsMemoryTargetIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given memory target id is supported on the current device.</returns>

        public static bool IsSupported(this MemoryTargetIdsV1 e, ISet<int> sysGetPpsMemoryTargetIdCapabilities)
        {
            // Lists the widest range of PPS memory targets, codes 0 through 8 plus 10 and 11. No
            // member tests 9, so that code in the set affects nothing here.
            switch (e)
            {
            // The three Ezairo RAM targets test 0, 1 and 2; with a set of {0, 3}, EzairoCfxXRam
            // and EzairoEeprom are true and the other RAM targets false.
            case MemoryTargetIdsV1.EzairoCfxXRam: // = 0

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(0);
            case MemoryTargetIdsV1.EzairoCfxYRam: // = 1

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(1);
            case MemoryTargetIdsV1.EzairoCfxPRam: // = 2

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(2);
            case MemoryTargetIdsV1.EzairoEeprom: // = 3

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(3);
            case MemoryTargetIdsV1.EzairoFlash: // = 4

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(4);
            case MemoryTargetIdsV1.EzairoCm3Ram: // = 5

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(5);
            case MemoryTargetIdsV1.BleNvm: // = 6

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(6);
            case MemoryTargetIdsV1.BleRam: // = 7

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(7);
            case MemoryTargetIdsV1.NfmiNvm: // = 8

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(8);
            case MemoryTargetIdsV1.RicNvm: // = 10

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(10);
            // WearLevel tests 11, the same code as EraseMemoryTargetIdsV1.WearLevel against the
            // same set.
            case MemoryTargetIdsV1.WearLevel: // = 11

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(11);

            }
            // Memory target values without a case are reported unsupported here without the set
            // being read.
            return false;
        }

        /// <summary>
        /// Fetches the PPS memory target set and checks the value; this is the same command the
        /// copy, DFU, erase and NVM error target wrappers await.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this MemoryTargetIdsV1 e, ISysGetPpsMemoryTargetIdCapabilitiesV1Command capsCommand)
        {
            // A failing command faults the task; the continuation does not capture the caller's
            // context.
            var capabilities = await capsCommand.GetPpsMemoryTargetIdCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the eleven listed targets.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given modality identifier is supported on the current device based on
        /// past communications with the device.  The supported modality identifiers are only valid after a successful call to 
        /// IMmGetModalityIdentifierCapabilitiesV1Command.GetModalityIdentifierCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="mmGetModalityIdentifierCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given modality identifier is supported on the current device.</returns>

        public static bool IsSupported(this ModalityIdentifiers e, ISet<int> mmGetModalityIdentifierCapabilities)
        {
            // Maps modality identifiers to codes of the modality set. The health modalities take 1
            // to 12, the monitoring periods 13 to 51, and BleStreamStatistics and SleepMonitor 52
            // and 53; the periods are not listed in code order, as InputLevelsLongPeriod at 17 and
            // InputLevelsUponTrigger at 18 appear after AdaptiveTuningUponTrigger at 45.
            switch (e)
            {
            // Base tests 0 and is reported only when 0 is in the set, not as a default.
            case ModalityIdentifiers.Base: // = 0

                    return mmGetModalityIdentifierCapabilities.Contains(0);
            case ModalityIdentifiers.ActivitySteps: // = 1

                    return mmGetModalityIdentifierCapabilities.Contains(1);
            case ModalityIdentifiers.ActivityClassification: // = 2

                    return mmGetModalityIdentifierCapabilities.Contains(2);
            case ModalityIdentifiers.ContinuousHeartRate: // = 3

                    return mmGetModalityIdentifierCapabilities.Contains(3);
            case ModalityIdentifiers.OnDemandHeartRate: // = 4

                    return mmGetModalityIdentifierCapabilities.Contains(4);
            case ModalityIdentifiers.PeriodicHeartRate: // = 5

                    return mmGetModalityIdentifierCapabilities.Contains(5);
            case ModalityIdentifiers.OnDemandSpO2: // = 6

                    return mmGetModalityIdentifierCapabilities.Contains(6);
            case ModalityIdentifiers.PeriodicSpO2: // = 7

                    return mmGetModalityIdentifierCapabilities.Contains(7);
            case ModalityIdentifiers.OnDemandTemperature: // = 8

                    return mmGetModalityIdentifierCapabilities.Contains(8);
            case ModalityIdentifiers.PeriodicTemperature: // = 9

                    return mmGetModalityIdentifierCapabilities.Contains(9);
            case ModalityIdentifiers.FallAccelerometer: // = 10

                    return mmGetModalityIdentifierCapabilities.Contains(10);
            case ModalityIdentifiers.OnDemandRespiratoryRate: // = 11

                    return mmGetModalityIdentifierCapabilities.Contains(11);
            case ModalityIdentifiers.PeriodicRespiratoryRate: // = 12

                    return mmGetModalityIdentifierCapabilities.Contains(12);
            // BleStreamStatistics and SleepMonitor are listed among the health modalities but test
            // 52 and 53, after every period code.
            case ModalityIdentifiers.BleStreamStatistics: // = 52

                    return mmGetModalityIdentifierCapabilities.Contains(52);
            case ModalityIdentifiers.SleepMonitor: // = 53

                    return mmGetModalityIdentifierCapabilities.Contains(53);
            case ModalityIdentifiers.ActiveMemoryShortPeriod: // = 13

                    return mmGetModalityIdentifierCapabilities.Contains(13);
            case ModalityIdentifiers.ActiveMemoryLongPeriod: // = 14

                    return mmGetModalityIdentifierCapabilities.Contains(14);
            case ModalityIdentifiers.ActiveMemoryUponTrigger: // = 15

                    return mmGetModalityIdentifierCapabilities.Contains(15);
            case ModalityIdentifiers.InputLevelsShortPeriod: // = 16

                    return mmGetModalityIdentifierCapabilities.Contains(16);
            // AdvancedEnvironmentClassificationsShortPeriod tests 19; with a set of {16, 19}, it
            // and InputLevelsShortPeriod are true while InputLevelsLongPeriod, testing 17, is
            // false.
            case ModalityIdentifiers.AdvancedEnvironmentClassificationsShortPeriod: // = 19

                    return mmGetModalityIdentifierCapabilities.Contains(19);
            case ModalityIdentifiers.AdvancedEnvironmentClassificationsLongPeriod: // = 20

                    return mmGetModalityIdentifierCapabilities.Contains(20);
            case ModalityIdentifiers.NoiseFloorLevelsShortPeriod: // = 21

                    return mmGetModalityIdentifierCapabilities.Contains(21);
            case ModalityIdentifiers.NoiseFloorLevelsLongPeriod: // = 22

                    return mmGetModalityIdentifierCapabilities.Contains(22);
            case ModalityIdentifiers.NoiseFloorLevelsUponTrigger: // = 23

                    return mmGetModalityIdentifierCapabilities.Contains(23);
            case ModalityIdentifiers.EnvelopeDynamicsShortPeriod: // = 24

                    return mmGetModalityIdentifierCapabilities.Contains(24);
            case ModalityIdentifiers.EnvelopeDynamicsLongPeriod: // = 25

                    return mmGetModalityIdentifierCapabilities.Contains(25);
            case ModalityIdentifiers.EnvelopeDynamicsUponTrigger: // = 26

                    return mmGetModalityIdentifierCapabilities.Contains(26);
            case ModalityIdentifiers.AdjustmentsShortPeriod: // = 27

                    return mmGetModalityIdentifierCapabilities.Contains(27);
            case ModalityIdentifiers.AdjustmentsLongPeriod: // = 28

                    return mmGetModalityIdentifierCapabilities.Contains(28);
            case ModalityIdentifiers.ImuShortPeriod: // = 29

                    return mmGetModalityIdentifierCapabilities.Contains(29);
            case ModalityIdentifiers.ImuLongPeriod: // = 30

                    return mmGetModalityIdentifierCapabilities.Contains(30);
            case ModalityIdentifiers.ImuUponTrigger: // = 31

                    return mmGetModalityIdentifierCapabilities.Contains(31);
            case ModalityIdentifiers.TinnitusShortPeriod: // = 32

                    return mmGetModalityIdentifierCapabilities.Contains(32);
            case ModalityIdentifiers.TinnitusLongPeriod: // = 33

                    return mmGetModalityIdentifierCapabilities.Contains(33);
            case ModalityIdentifiers.FeedbackCancellerShortPeriod: // = 34

                    return mmGetModalityIdentifierCapabilities.Contains(34);
            case ModalityIdentifiers.FeedbackCancellerLongPeriod: // = 35

                    return mmGetModalityIdentifierCapabilities.Contains(35);
            case ModalityIdentifiers.FeedbackCancellerUponTrigger: // = 36

                    return mmGetModalityIdentifierCapabilities.Contains(36);
            case ModalityIdentifiers.NoiseReductionShortPeriod: // = 37

                    return mmGetModalityIdentifierCapabilities.Contains(37);
            case ModalityIdentifiers.NoiseReductionLongPeriod: // = 38

                    return mmGetModalityIdentifierCapabilities.Contains(38);
            case ModalityIdentifiers.NoiseReductionUponTrigger: // = 39

                    return mmGetModalityIdentifierCapabilities.Contains(39);
            case ModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainShortPeriod: // = 40

                    return mmGetModalityIdentifierCapabilities.Contains(40);
            case ModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod: // = 41

                    return mmGetModalityIdentifierCapabilities.Contains(41);
            case ModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger: // = 42

                    return mmGetModalityIdentifierCapabilities.Contains(42);
            case ModalityIdentifiers.BatteryVoltageShortPeriod: // = 43

                    return mmGetModalityIdentifierCapabilities.Contains(43);
            case ModalityIdentifiers.BatteryVoltageLongPeriod: // = 44

                    return mmGetModalityIdentifierCapabilities.Contains(44);
            case ModalityIdentifiers.AdaptiveTuningUponTrigger: // = 45

                    return mmGetModalityIdentifierCapabilities.Contains(45);
            case ModalityIdentifiers.InputLevelsLongPeriod: // = 17

                    return mmGetModalityIdentifierCapabilities.Contains(17);
            case ModalityIdentifiers.InputLevelsUponTrigger: // = 18

                    return mmGetModalityIdentifierCapabilities.Contains(18);
            case ModalityIdentifiers.AdaptiveTuningAccumulatedShortPeriod: // = 46

                    return mmGetModalityIdentifierCapabilities.Contains(46);
            case ModalityIdentifiers.AdaptiveTuningAccumulatedLongPeriod: // = 47

                    return mmGetModalityIdentifierCapabilities.Contains(47);
            case ModalityIdentifiers.OwnVoiceDetectionShortPeriod: // = 48

                    return mmGetModalityIdentifierCapabilities.Contains(48);
            case ModalityIdentifiers.OwnVoiceDetectionLongPeriod: // = 49

                    return mmGetModalityIdentifierCapabilities.Contains(49);
            case ModalityIdentifiers.SystemShortPeriod: // = 50

                    return mmGetModalityIdentifierCapabilities.Contains(50);
            case ModalityIdentifiers.SystemLongPeriod: // = 51

                    return mmGetModalityIdentifierCapabilities.Contains(51);
            case ModalityIdentifiers.Test: // = 0

                    return mmGetModalityIdentifierCapabilities.Contains(0);

            }
            // Only modality values without a case reach this line; they are reported unsupported
            // and the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the modality set and tests the value. Like the feature and operable modality
        /// wrappers it passes false to the capability method, whose meaning is set by the command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this ModalityIdentifiers e, IMmGetModalityIdentifierCapabilitiesV1Command capsCommand)
        {
            // An exception from GetModalityIdentifierCapabilitiesAsync surfaces through the
            // returned task; ConfigureAwait(false) keeps the continuation off the caller's
            // context.
            var capabilities = await capsCommand.GetModalityIdentifierCapabilitiesAsync(false).ConfigureAwait(false);
            // OperableModalityIdentifiers.IsSupportedAsync awaits the same command, so both enums
            // can be answered from one fetched set through their synchronous overloads.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given nvm error target id is supported on the current device based on
        /// past communications with the device.  The supported nvm error target ids are only valid after a successful call to 
        /// ISysGetPpsMemoryTargetIdCapabilitiesV1Command.GetPpsMemoryTargetIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPpsMemoryTargetIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given nvm error target id is supported on the current device.</returns>

        public static bool IsSupported(this NvmErrorTargetIdsV1 e, ISet<int> sysGetPpsMemoryTargetIdCapabilities)
        {
            // Uses the same four targets and codes as CopyMemoryTargetIdsV1, namely 3, 4, 6 and 8,
            // against the same PPS memory target set, so for one set the two enums answer alike
            // member by member.
            switch (e)
            {
            case NvmErrorTargetIdsV1.EzairoEeprom: // = 3

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(3);
            case NvmErrorTargetIdsV1.EzairoFlash: // = 4

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(4);
            // BleNvm tests 6; with a set of {3, 4} it is false while both Ezairo targets are true.
            case NvmErrorTargetIdsV1.BleNvm: // = 6

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(6);
            case NvmErrorTargetIdsV1.NfmiNvm: // = 8

                    return sysGetPpsMemoryTargetIdCapabilities.Contains(8);

            }
            // Values with no case return false here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the PPS memory target set and tests the NVM error target; each call awaits the
        /// command again.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this NvmErrorTargetIdsV1 e, ISysGetPpsMemoryTargetIdCapabilitiesV1Command capsCommand)
        {
            // Command failures propagate to the caller's await; no answer is produced after a
            // failure.
            var capabilities = await capsCommand.GetPpsMemoryTargetIdCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for any of the four listed targets.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given operable modality identifier is supported on the current device based on
        /// past communications with the device.  The supported operable modality identifiers are only valid after a successful call to 
        /// IMmGetModalityIdentifierCapabilitiesV1Command.GetModalityIdentifierCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="mmGetModalityIdentifierCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given operable modality identifier is supported on the current device.</returns>

        public static bool IsSupported(this OperableModalityIdentifiers e, ISet<int> mmGetModalityIdentifierCapabilities)
        {
            // Repeats the modality table for the operable identifiers against the same modality
            // set and with the same codes, but has no Base member; Test is its only member that
            // tests code 0.
            switch (e)
            {
            case OperableModalityIdentifiers.ActivitySteps: // = 1

                    return mmGetModalityIdentifierCapabilities.Contains(1);
            case OperableModalityIdentifiers.ActivityClassification: // = 2

                    return mmGetModalityIdentifierCapabilities.Contains(2);
            case OperableModalityIdentifiers.ContinuousHeartRate: // = 3

                    return mmGetModalityIdentifierCapabilities.Contains(3);
            case OperableModalityIdentifiers.OnDemandHeartRate: // = 4

                    return mmGetModalityIdentifierCapabilities.Contains(4);
            case OperableModalityIdentifiers.PeriodicHeartRate: // = 5

                    return mmGetModalityIdentifierCapabilities.Contains(5);
            case OperableModalityIdentifiers.OnDemandSpO2: // = 6

                    return mmGetModalityIdentifierCapabilities.Contains(6);
            case OperableModalityIdentifiers.PeriodicSpO2: // = 7

                    return mmGetModalityIdentifierCapabilities.Contains(7);
            case OperableModalityIdentifiers.OnDemandTemperature: // = 8

                    return mmGetModalityIdentifierCapabilities.Contains(8);
            case OperableModalityIdentifiers.PeriodicTemperature: // = 9

                    return mmGetModalityIdentifierCapabilities.Contains(9);
            case OperableModalityIdentifiers.FallAccelerometer: // = 10

                    return mmGetModalityIdentifierCapabilities.Contains(10);
            case OperableModalityIdentifiers.OnDemandRespiratoryRate: // = 11

                    return mmGetModalityIdentifierCapabilities.Contains(11);
            case OperableModalityIdentifiers.PeriodicRespiratoryRate: // = 12

                    return mmGetModalityIdentifierCapabilities.Contains(12);
            // BleStreamStatistics tests 52 here as it does in ModalityIdentifiers, so both enums
            // give the same answer for one set.
            case OperableModalityIdentifiers.BleStreamStatistics: // = 52

                    return mmGetModalityIdentifierCapabilities.Contains(52);
            case OperableModalityIdentifiers.SleepMonitor: // = 53

                    return mmGetModalityIdentifierCapabilities.Contains(53);
            case OperableModalityIdentifiers.ActiveMemoryShortPeriod: // = 13

                    return mmGetModalityIdentifierCapabilities.Contains(13);
            case OperableModalityIdentifiers.ActiveMemoryLongPeriod: // = 14

                    return mmGetModalityIdentifierCapabilities.Contains(14);
            case OperableModalityIdentifiers.ActiveMemoryUponTrigger: // = 15

                    return mmGetModalityIdentifierCapabilities.Contains(15);
            case OperableModalityIdentifiers.InputLevelsShortPeriod: // = 16

                    return mmGetModalityIdentifierCapabilities.Contains(16);
            case OperableModalityIdentifiers.AdvancedEnvironmentClassificationsShortPeriod: // = 19

                    return mmGetModalityIdentifierCapabilities.Contains(19);
            case OperableModalityIdentifiers.AdvancedEnvironmentClassificationsLongPeriod: // = 20

                    return mmGetModalityIdentifierCapabilities.Contains(20);
            case OperableModalityIdentifiers.NoiseFloorLevelsShortPeriod: // = 21

                    return mmGetModalityIdentifierCapabilities.Contains(21);
            case OperableModalityIdentifiers.NoiseFloorLevelsLongPeriod: // = 22

                    return mmGetModalityIdentifierCapabilities.Contains(22);
            case OperableModalityIdentifiers.NoiseFloorLevelsUponTrigger: // = 23

                    return mmGetModalityIdentifierCapabilities.Contains(23);
            case OperableModalityIdentifiers.EnvelopeDynamicsShortPeriod: // = 24

                    return mmGetModalityIdentifierCapabilities.Contains(24);
            case OperableModalityIdentifiers.EnvelopeDynamicsLongPeriod: // = 25

                    return mmGetModalityIdentifierCapabilities.Contains(25);
            case OperableModalityIdentifiers.EnvelopeDynamicsUponTrigger: // = 26

                    return mmGetModalityIdentifierCapabilities.Contains(26);
            case OperableModalityIdentifiers.AdjustmentsShortPeriod: // = 27

                    return mmGetModalityIdentifierCapabilities.Contains(27);
            case OperableModalityIdentifiers.AdjustmentsLongPeriod: // = 28

                    return mmGetModalityIdentifierCapabilities.Contains(28);
            case OperableModalityIdentifiers.ImuShortPeriod: // = 29

                    return mmGetModalityIdentifierCapabilities.Contains(29);
            case OperableModalityIdentifiers.ImuLongPeriod: // = 30

                    return mmGetModalityIdentifierCapabilities.Contains(30);
            case OperableModalityIdentifiers.ImuUponTrigger: // = 31

                    return mmGetModalityIdentifierCapabilities.Contains(31);
            case OperableModalityIdentifiers.TinnitusShortPeriod: // = 32

                    return mmGetModalityIdentifierCapabilities.Contains(32);
            case OperableModalityIdentifiers.TinnitusLongPeriod: // = 33

                    return mmGetModalityIdentifierCapabilities.Contains(33);
            case OperableModalityIdentifiers.FeedbackCancellerShortPeriod: // = 34

                    return mmGetModalityIdentifierCapabilities.Contains(34);
            case OperableModalityIdentifiers.FeedbackCancellerLongPeriod: // = 35

                    return mmGetModalityIdentifierCapabilities.Contains(35);
            case OperableModalityIdentifiers.FeedbackCancellerUponTrigger: // = 36

                    return mmGetModalityIdentifierCapabilities.Contains(36);
            case OperableModalityIdentifiers.NoiseReductionShortPeriod: // = 37

                    return mmGetModalityIdentifierCapabilities.Contains(37);
            case OperableModalityIdentifiers.NoiseReductionLongPeriod: // = 38

                    return mmGetModalityIdentifierCapabilities.Contains(38);
            case OperableModalityIdentifiers.NoiseReductionUponTrigger: // = 39

                    return mmGetModalityIdentifierCapabilities.Contains(39);
            case OperableModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainShortPeriod: // = 40

                    return mmGetModalityIdentifierCapabilities.Contains(40);
            case OperableModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod: // = 41

                    return mmGetModalityIdentifierCapabilities.Contains(41);
            case OperableModalityIdentifiers.MultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger: // = 42

                    return mmGetModalityIdentifierCapabilities.Contains(42);
            case OperableModalityIdentifiers.BatteryVoltageShortPeriod: // = 43

                    return mmGetModalityIdentifierCapabilities.Contains(43);
            case OperableModalityIdentifiers.BatteryVoltageLongPeriod: // = 44

                    return mmGetModalityIdentifierCapabilities.Contains(44);
            case OperableModalityIdentifiers.AdaptiveTuningUponTrigger: // = 45

                    return mmGetModalityIdentifierCapabilities.Contains(45);
            // InputLevelsLongPeriod tests 17 although it is listed after codes in the forties;
            // position in the list does not follow code order.
            case OperableModalityIdentifiers.InputLevelsLongPeriod: // = 17

                    return mmGetModalityIdentifierCapabilities.Contains(17);
            case OperableModalityIdentifiers.InputLevelsUponTrigger: // = 18

                    return mmGetModalityIdentifierCapabilities.Contains(18);
            case OperableModalityIdentifiers.AdaptiveTuningAccumulatedShortPeriod: // = 46

                    return mmGetModalityIdentifierCapabilities.Contains(46);
            case OperableModalityIdentifiers.AdaptiveTuningAccumulatedLongPeriod: // = 47

                    return mmGetModalityIdentifierCapabilities.Contains(47);
            case OperableModalityIdentifiers.OwnVoiceDetectionShortPeriod: // = 48

                    return mmGetModalityIdentifierCapabilities.Contains(48);
            case OperableModalityIdentifiers.OwnVoiceDetectionLongPeriod: // = 49

                    return mmGetModalityIdentifierCapabilities.Contains(49);
            case OperableModalityIdentifiers.SystemShortPeriod: // = 50

                    return mmGetModalityIdentifierCapabilities.Contains(50);
            case OperableModalityIdentifiers.SystemLongPeriod: // = 51

                    return mmGetModalityIdentifierCapabilities.Contains(51);
            // Test tests 0; with an empty set it is false like every other modality.
            case OperableModalityIdentifiers.Test: // = 0

                    return mmGetModalityIdentifierCapabilities.Contains(0);

            }
            // Operable modality values without a case are reported unsupported here; the set is
            // not read.
            return false;
        }

        /// <summary>
        /// Fetches the modality set, passing false to the capability method as
        /// ModalityIdentifiers.IsSupportedAsync does, and tests the value.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this OperableModalityIdentifiers e, IMmGetModalityIdentifierCapabilitiesV1Command capsCommand)
        {
            // A faulted command faults this task; the continuation does not return to the caller's
            // context.
            var capabilities = await capsCommand.GetModalityIdentifierCapabilitiesAsync(false).ConfigureAwait(false);
            // A null set throws for each listed operable modality.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given primary LED type is supported on the current device based on
        /// past communications with the device.  The supported primary LED types are only valid after a successful call to 
        /// ISysGetLedTypeCapabilitiesV1Command.GetLedTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetLedTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given primary LED type is supported on the current device.</returns>

        public static bool IsSupported(this PrimaryLedTypes e, ISet<int> sysGetLedTypeCapabilities)
        {
            // Covers only Green, Red and Blinky at codes 1, 2 and 3 of the LED type set; there is
            // no None member, so code 0 in the set does not affect this enum.
            switch (e)
            {
            // With a set of {0, 1}, Green is true and Red and Blinky are false.
            case PrimaryLedTypes.Green: // = 1

                    return sysGetLedTypeCapabilities.Contains(1);
            case PrimaryLedTypes.Red: // = 2

                    return sysGetLedTypeCapabilities.Contains(2);
            case PrimaryLedTypes.Blinky: // = 3

                    return sysGetLedTypeCapabilities.Contains(3);

            }
            // Primary LED values without a case return false here, and the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the LED type set and tests the primary type; the same command serves the LED
        /// type and secondary LED type wrappers.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this PrimaryLedTypes e, ISysGetLedTypeCapabilitiesV1Command capsCommand)
        {
            // An exception from the command is rethrown at the caller's await.
            var capabilities = await capsCommand.GetLedTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the three listed colours.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given q-spy object id is supported on the current device based on
        /// past communications with the device.  The supported q-spy object ids are only valid after a successful call to 
        /// IDebugGetQSpyObjectIdCapabilitiesV1Command.GetQSpyObjectIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="debugGetQSpyObjectIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given q-spy object id is supported on the current device.</returns>

        public static bool IsSupported(this QSpyObjectIds e, ISet<int> debugGetQSpyObjectIdCapabilities)
        {
            // Maps Q-Spy object identifiers to codes of the Q-Spy object set. The table is long
            // and not in code order, so the trailing number on each label is the only guide to
            // which code a member tests; All is an ordinary entry at 19 and does not make other
            // members true.
            switch (e)
            {
            // With a set of {19}, All is true and every other member, such as Apm at 20, is false;
            // the lookup never expands one code into others.
            case QSpyObjectIds.All: // = 19

                    return debugGetQSpyObjectIdCapabilities.Contains(19);
            case QSpyObjectIds.Apm: // = 20

                    return debugGetQSpyObjectIdCapabilities.Contains(20);
            case QSpyObjectIds.BleRadio: // = 25

                    return debugGetQSpyObjectIdCapabilities.Contains(25);
            case QSpyObjectIds.Icc: // = 45

                    return debugGetQSpyObjectIdCapabilities.Contains(45);
            case QSpyObjectIds.Imu: // = 46

                    return debugGetQSpyObjectIdCapabilities.Contains(46);
            case QSpyObjectIds.Ipc: // = 47

                    return debugGetQSpyObjectIdCapabilities.Contains(47);
            case QSpyObjectIds.NfmiRadio: // = 70

                    return debugGetQSpyObjectIdCapabilities.Contains(70);
            case QSpyObjectIds.NvmIf: // = 73

                    return debugGetQSpyObjectIdCapabilities.Contains(73);
            case QSpyObjectIds.Pam: // = 74

                    return debugGetQSpyObjectIdCapabilities.Contains(74);
            case QSpyObjectIds.PdlCentral: // = 75

                    return debugGetQSpyObjectIdCapabilities.Contains(75);
            case QSpyObjectIds.Piccolo: // = 76

                    return debugGetQSpyObjectIdCapabilities.Contains(76);
            case QSpyObjectIds.PiccoloEns: // = 77

                    return debugGetQSpyObjectIdCapabilities.Contains(77);
            case QSpyObjectIds.Pti: // = 80

                    return debugGetQSpyObjectIdCapabilities.Contains(80);
            case QSpyObjectIds.Ric: // = 82

                    return debugGetQSpyObjectIdCapabilities.Contains(82);
            case QSpyObjectIds.StreamingManager: // = 88

                    return debugGetQSpyObjectIdCapabilities.Contains(88);
            case QSpyObjectIds.SystemControl: // = 90

                    return debugGetQSpyObjectIdCapabilities.Contains(90);
            case QSpyObjectIds.UiCentral: // = 96

                    return debugGetQSpyObjectIdCapabilities.Contains(96);
            case QSpyObjectIds.LocalUi: // = 49

                    return debugGetQSpyObjectIdCapabilities.Contains(49);
            case QSpyObjectIds.Blinky: // = 26

                    return debugGetQSpyObjectIdCapabilities.Contains(26);
            case QSpyObjectIds.WiCros: // = 99

                    return debugGetQSpyObjectIdCapabilities.Contains(99);
            case QSpyObjectIds.VUart: // = 98

                    return debugGetQSpyObjectIdCapabilities.Contains(98);
            // Afs tests 2, AfsFailsafe 3 and AfsLog 18; the AFS file members are spread over 4 to
            // 17 and over several codes from 101 upward, so related objects do not share one code.
            case QSpyObjectIds.Afs: // = 2

                    return debugGetQSpyObjectIdCapabilities.Contains(2);
            case QSpyObjectIds.EmergencyManagement: // = 39

                    return debugGetQSpyObjectIdCapabilities.Contains(39);
            case QSpyObjectIds.DfuAgent: // = 30

                    return debugGetQSpyObjectIdCapabilities.Contains(30);
            case QSpyObjectIds.E2eSigProc: // = 34

                    return debugGetQSpyObjectIdCapabilities.Contains(34);
            case QSpyObjectIds.MultimodalHsmOnDemandRespiratoryRateModality: // = 117

                    return debugGetQSpyObjectIdCapabilities.Contains(117);
            case QSpyObjectIds.MultimodalHsmPeriodicRespiratoryRateModality: // = 116

                    return debugGetQSpyObjectIdCapabilities.Contains(116);
            case QSpyObjectIds.RespiratoryRate: // = 115

                    return debugGetQSpyObjectIdCapabilities.Contains(115);
            case QSpyObjectIds.Sociability: // = 184

                    return debugGetQSpyObjectIdCapabilities.Contains(184);
            case QSpyObjectIds.Led: // = 195

                    return debugGetQSpyObjectIdCapabilities.Contains(195);
            case QSpyObjectIds.LoadableDnn: // = 196

                    return debugGetQSpyObjectIdCapabilities.Contains(196);
            case QSpyObjectIds.SystemPower: // = 208

                    return debugGetQSpyObjectIdCapabilities.Contains(208);
            case QSpyObjectIds.ProximitySensor: // = 212

                    return debugGetQSpyObjectIdCapabilities.Contains(212);
            case QSpyObjectIds.DnnManager: // = 217

                    return debugGetQSpyObjectIdCapabilities.Contains(217);
            case QSpyObjectIds.SmartReminders: // = 192

                    return debugGetQSpyObjectIdCapabilities.Contains(192);
            case QSpyObjectIds.AfsFailsafe: // = 3

                    return debugGetQSpyObjectIdCapabilities.Contains(3);
            case QSpyObjectIds.AfsLog: // = 18

                    return debugGetQSpyObjectIdCapabilities.Contains(18);
            case QSpyObjectIds.AfsFileInternalSource: // = 8

                    return debugGetQSpyObjectIdCapabilities.Contains(8);
            case QSpyObjectIds.AfsFileInternalTarget: // = 9

                    return debugGetQSpyObjectIdCapabilities.Contains(9);
            case QSpyObjectIds.AfsFileProgrammingService: // = 15

                    return debugGetQSpyObjectIdCapabilities.Contains(15);
            case QSpyObjectIds.AfsFilePam: // = 11

                    return debugGetQSpyObjectIdCapabilities.Contains(11);
            case QSpyObjectIds.AfsFileVoiceData: // = 17

                    return debugGetQSpyObjectIdCapabilities.Contains(17);
            case QSpyObjectIds.AfsFileMda: // = 10

                    return debugGetQSpyObjectIdCapabilities.Contains(10);
            case QSpyObjectIds.AfsFileBatteryLog: // = 6

                    return debugGetQSpyObjectIdCapabilities.Contains(6);
            case QSpyObjectIds.BatteryMonitor: // = 24

                    return debugGetQSpyObjectIdCapabilities.Contains(24);
            case QSpyObjectIds.SystemMonitor: // = 92

                    return debugGetQSpyObjectIdCapabilities.Contains(92);
            case QSpyObjectIds.SystemData: // = 91

                    return debugGetQSpyObjectIdCapabilities.Contains(91);
            case QSpyObjectIds.AutoAcclimatization: // = 21

                    return debugGetQSpyObjectIdCapabilities.Contains(21);
            case QSpyObjectIds.MemoryChange: // = 50

                    return debugGetQSpyObjectIdCapabilities.Contains(50);
            case QSpyObjectIds.RealTimeData: // = 81

                    return debugGetQSpyObjectIdCapabilities.Contains(81);
            case QSpyObjectIds.IpcRequest: // = 48

                    return debugGetQSpyObjectIdCapabilities.Contains(48);
            case QSpyObjectIds.MemoryControl: // = 51

                    return debugGetQSpyObjectIdCapabilities.Contains(51);
            case QSpyObjectIds.PowerControl: // = 79

                    return debugGetQSpyObjectIdCapabilities.Contains(79);
            case QSpyObjectIds.StreamingControl: // = 87

                    return debugGetQSpyObjectIdCapabilities.Contains(87);
            case QSpyObjectIds.MicVolumeControl: // = 52

                    return debugGetQSpyObjectIdCapabilities.Contains(52);
            case QSpyObjectIds.TinnitusVolumeControl: // = 95

                    return debugGetQSpyObjectIdCapabilities.Contains(95);
            case QSpyObjectIds.StreamingVolumeControl: // = 89

                    return debugGetQSpyObjectIdCapabilities.Contains(89);
            // AccessoryVolumeControl tests 0 as a plain entry; no member acts as a wildcard.
            case QSpyObjectIds.AccessoryVolumeControl: // = 0

                    return debugGetQSpyObjectIdCapabilities.Contains(0);
            case QSpyObjectIds.BalanceControl: // = 23

                    return debugGetQSpyObjectIdCapabilities.Contains(23);
            case QSpyObjectIds.ButtonClassifier1: // = 27

                    return debugGetQSpyObjectIdCapabilities.Contains(27);
            case QSpyObjectIds.ButtonClassifier2: // = 28

                    return debugGetQSpyObjectIdCapabilities.Contains(28);
            case QSpyObjectIds.ButtonClassifier3: // = 29

                    return debugGetQSpyObjectIdCapabilities.Contains(29);
            case QSpyObjectIds.GmrClassifier: // = 44

                    return debugGetQSpyObjectIdCapabilities.Contains(44);
            case QSpyObjectIds.TapClassifier: // = 93

                    return debugGetQSpyObjectIdCapabilities.Contains(93);
            case QSpyObjectIds.NfmiApplication: // = 65

                    return debugGetQSpyObjectIdCapabilities.Contains(65);
            case QSpyObjectIds.NfmiCalibration: // = 66

                    return debugGetQSpyObjectIdCapabilities.Contains(66);
            case QSpyObjectIds.NfmiChainData: // = 69

                    return debugGetQSpyObjectIdCapabilities.Contains(69);
            case QSpyObjectIds.NfmiChainAudioRx: // = 67

                    return debugGetQSpyObjectIdCapabilities.Contains(67);
            case QSpyObjectIds.NfmiChainAudioTx: // = 68

                    return debugGetQSpyObjectIdCapabilities.Contains(68);
            case QSpyObjectIds.NfmiStreaming: // = 71

                    return debugGetQSpyObjectIdCapabilities.Contains(71);
            case QSpyObjectIds.SelfCheckAudio: // = 84

                    return debugGetQSpyObjectIdCapabilities.Contains(84);
            case QSpyObjectIds.SelfCheckControl: // = 85

                    return debugGetQSpyObjectIdCapabilities.Contains(85);
            case QSpyObjectIds.FallDetect: // = 43

                    return debugGetQSpyObjectIdCapabilities.Contains(43);
            case QSpyObjectIds.AutoSleep: // = 22

                    return debugGetQSpyObjectIdCapabilities.Contains(22);
            case QSpyObjectIds.AdaptiveTuningControl: // = 1

                    return debugGetQSpyObjectIdCapabilities.Contains(1);
            case QSpyObjectIds.E2eSigProcBnr: // = 36

                    return debugGetQSpyObjectIdCapabilities.Contains(36);
            case QSpyObjectIds.E2eSigProcAdaptTuning: // = 35

                    return debugGetQSpyObjectIdCapabilities.Contains(35);
            case QSpyObjectIds.EqualizerBassControl: // = 40

                    return debugGetQSpyObjectIdCapabilities.Contains(40);
            case QSpyObjectIds.EqualizerMiddleControl: // = 41

                    return debugGetQSpyObjectIdCapabilities.Contains(41);
            case QSpyObjectIds.EqualizerTrebleControl: // = 42

                    return debugGetQSpyObjectIdCapabilities.Contains(42);
            case QSpyObjectIds.DfuSequencer: // = 33

                    return debugGetQSpyObjectIdCapabilities.Contains(33);
            case QSpyObjectIds.AfsFileTestModalityLog: // = 16

                    return debugGetQSpyObjectIdCapabilities.Contains(16);
            case QSpyObjectIds.Multimodal: // = 53

                    return debugGetQSpyObjectIdCapabilities.Contains(53);
            case QSpyObjectIds.MultimodalHsmTestModality: // = 64

                    return debugGetQSpyObjectIdCapabilities.Contains(64);
            case QSpyObjectIds.TestModality: // = 94

                    return debugGetQSpyObjectIdCapabilities.Contains(94);
            case QSpyObjectIds.E2eSigProcContextualUi: // = 37

                    return debugGetQSpyObjectIdCapabilities.Contains(37);
            case QSpyObjectIds.PiccoloMms: // = 78

                    return debugGetQSpyObjectIdCapabilities.Contains(78);
            case QSpyObjectIds.DfuInterpreter: // = 32

                    return debugGetQSpyObjectIdCapabilities.Contains(32);
            case QSpyObjectIds.DfuFile: // = 31

                    return debugGetQSpyObjectIdCapabilities.Contains(31);
            case QSpyObjectIds.ScriptIf: // = 83

                    return debugGetQSpyObjectIdCapabilities.Contains(83);
            case QSpyObjectIds.SensorDataStreaming: // = 86

                    return debugGetQSpyObjectIdCapabilities.Contains(86);
            case QSpyObjectIds.AfsFileActivityStepsModalityLog: // = 5

                    return debugGetQSpyObjectIdCapabilities.Contains(5);
            case QSpyObjectIds.MultimodalHsmActivityStepsModality: // = 55

                    return debugGetQSpyObjectIdCapabilities.Contains(55);
            case QSpyObjectIds.AfsFileContinuousHeartRateModalityLog: // = 7

                    return debugGetQSpyObjectIdCapabilities.Contains(7);
            case QSpyObjectIds.AfsFilePeriodicHeartRateModalityLog: // = 12

                    return debugGetQSpyObjectIdCapabilities.Contains(12);
            case QSpyObjectIds.AfsFilePeriodicSpO2ModalityLog: // = 13

                    return debugGetQSpyObjectIdCapabilities.Contains(13);
            case QSpyObjectIds.AfsFilePeriodicTemperatureModalityLog: // = 14

                    return debugGetQSpyObjectIdCapabilities.Contains(14);
            case QSpyObjectIds.MultimodalHsmContinuousHeartRateModality: // = 56

                    return debugGetQSpyObjectIdCapabilities.Contains(56);
            case QSpyObjectIds.MultimodalHsmOnDemandHeartRateModality: // = 58

                    return debugGetQSpyObjectIdCapabilities.Contains(58);
            case QSpyObjectIds.MultimodalHsmOnDemandSpO2Modality: // = 59

                    return debugGetQSpyObjectIdCapabilities.Contains(59);
            case QSpyObjectIds.MultimodalHsmOnDemandTemperatureModality: // = 60

                    return debugGetQSpyObjectIdCapabilities.Contains(60);
            case QSpyObjectIds.MultimodalHsmPeriodicHeartRateModality: // = 61

                    return debugGetQSpyObjectIdCapabilities.Contains(61);
            case QSpyObjectIds.MultimodalHsmPeriodicSpO2Modality: // = 62

                    return debugGetQSpyObjectIdCapabilities.Contains(62);
            case QSpyObjectIds.MultimodalHsmPeriodicTemperatureModality: // = 63

                    return debugGetQSpyObjectIdCapabilities.Contains(63);
            case QSpyObjectIds.NoiseReductionControl: // = 72

                    return debugGetQSpyObjectIdCapabilities.Contains(72);
            case QSpyObjectIds.WindReductionControl: // = 100

                    return debugGetQSpyObjectIdCapabilities.Contains(100);
            case QSpyObjectIds.MultimodalHsmFallAccelerometerModality: // = 57

                    return debugGetQSpyObjectIdCapabilities.Contains(57);
            case QSpyObjectIds.E2eSigProcDirectionality: // = 38

                    return debugGetQSpyObjectIdCapabilities.Contains(38);
            case QSpyObjectIds.AfsFileActivityClassificationModalityLog: // = 4

                    return debugGetQSpyObjectIdCapabilities.Contains(4);
            case QSpyObjectIds.MultimodalHsmActivityClassificationModality: // = 54

                    return debugGetQSpyObjectIdCapabilities.Contains(54);
            case QSpyObjectIds.CircuitHealth: // = 102

                    return debugGetQSpyObjectIdCapabilities.Contains(102);
            case QSpyObjectIds.AfsFileMultimodal: // = 110

                    return debugGetQSpyObjectIdCapabilities.Contains(110);
            case QSpyObjectIds.AfsFileBatteryUsageLog: // = 101

                    return debugGetQSpyObjectIdCapabilities.Contains(101);
            case QSpyObjectIds.SleepMonitor: // = 216

                    return debugGetQSpyObjectIdCapabilities.Contains(216);
            case QSpyObjectIds.PiccoloEnsWired: // = 103

                    return debugGetQSpyObjectIdCapabilities.Contains(103);
            case QSpyObjectIds.PiccoloEnsWireless: // = 104

                    return debugGetQSpyObjectIdCapabilities.Contains(104);
            case QSpyObjectIds.PiccoloServiceSupervisor: // = 105

                    return debugGetQSpyObjectIdCapabilities.Contains(105);
            case QSpyObjectIds.PiccoloServiceProgramming: // = 106

                    return debugGetQSpyObjectIdCapabilities.Contains(106);
            case QSpyObjectIds.PiccoloServiceRealTime: // = 107

                    return debugGetQSpyObjectIdCapabilities.Contains(107);
            case QSpyObjectIds.PiccoloServiceEventNotification: // = 108

                    return debugGetQSpyObjectIdCapabilities.Contains(108);
            case QSpyObjectIds.PiccoloServiceMultimodal: // = 109

                    return debugGetQSpyObjectIdCapabilities.Contains(109);
            case QSpyObjectIds.PiccoloMmsWired: // = 111

                    return debugGetQSpyObjectIdCapabilities.Contains(111);
            case QSpyObjectIds.PiccoloMmsWireless: // = 112

                    return debugGetQSpyObjectIdCapabilities.Contains(112);
            case QSpyObjectIds.RotaryClassifier1: // = 111

                    return debugGetQSpyObjectIdCapabilities.Contains(111);
            case QSpyObjectIds.RotaryClassifier2: // = 111

                    return debugGetQSpyObjectIdCapabilities.Contains(111);
            case QSpyObjectIds.BatteryLog: // = 112

                    return debugGetQSpyObjectIdCapabilities.Contains(112);
            case QSpyObjectIds.Ddl: // = 154

                    return debugGetQSpyObjectIdCapabilities.Contains(154);
            // The AFS modality log members for the monitoring periods run from 118 to 153 in
            // listed order, so a set of {118, 119, 120} supports the three active memory logs and
            // nothing else in that run.
            case QSpyObjectIds.AfsFileActiveMemoryShortPeriodModalityLog: // = 118

                    return debugGetQSpyObjectIdCapabilities.Contains(118);
            case QSpyObjectIds.AfsFileActiveMemoryLongPeriodModalityLog: // = 119

                    return debugGetQSpyObjectIdCapabilities.Contains(119);
            case QSpyObjectIds.AfsFileActiveMemoryUponTriggerModalityLog: // = 120

                    return debugGetQSpyObjectIdCapabilities.Contains(120);
            case QSpyObjectIds.MultimodalHsmDdlActiveMemoryShortPeriodModality: // = 121

                    return debugGetQSpyObjectIdCapabilities.Contains(121);
            case QSpyObjectIds.MultimodalHsmDdlActiveMemoryLongPeriodModality: // = 122

                    return debugGetQSpyObjectIdCapabilities.Contains(122);
            case QSpyObjectIds.MultimodalHsmDdlActiveMemoryTriggerModality: // = 123

                    return debugGetQSpyObjectIdCapabilities.Contains(123);
            case QSpyObjectIds.AfsFileInputLevelsShortPeriodModalityLog: // = 124

                    return debugGetQSpyObjectIdCapabilities.Contains(124);
            case QSpyObjectIds.AfsFileInputLevelsLongPeriodModalityLog: // = 125

                    return debugGetQSpyObjectIdCapabilities.Contains(125);
            case QSpyObjectIds.AfsFileInputLevelsUponTriggerModalityLog: // = 126

                    return debugGetQSpyObjectIdCapabilities.Contains(126);
            case QSpyObjectIds.AfsFileAdvancedEnvironmentClassificationsShortPeriodModalityLog: // = 127

                    return debugGetQSpyObjectIdCapabilities.Contains(127);
            case QSpyObjectIds.AfsFileAdvancedEnvironmentClassificationsLongPeriodModalityLog: // = 128

                    return debugGetQSpyObjectIdCapabilities.Contains(128);
            case QSpyObjectIds.AfsFileNoiseFloorLevelsShortPeriodModalityLog: // = 129

                    return debugGetQSpyObjectIdCapabilities.Contains(129);
            case QSpyObjectIds.AfsFileNoiseFloorLevelsLongPeriodModalityLog: // = 130

                    return debugGetQSpyObjectIdCapabilities.Contains(130);
            case QSpyObjectIds.AfsFileNoiseFloorLevelsUponTriggerModalityLog: // = 131

                    return debugGetQSpyObjectIdCapabilities.Contains(131);
            case QSpyObjectIds.AfsFileEnvelopeDynamicsShortPeriodModalityLog: // = 132

                    return debugGetQSpyObjectIdCapabilities.Contains(132);
            case QSpyObjectIds.AfsFileEnvelopeDynamicsLongPeriodModalityLog: // = 133

                    return debugGetQSpyObjectIdCapabilities.Contains(133);
            case QSpyObjectIds.AfsFileEnvelopeDynamicsUponTriggerModalityLog: // = 134

                    return debugGetQSpyObjectIdCapabilities.Contains(134);
            case QSpyObjectIds.AfsFileAdjustmentsShortPeriodModalityLog: // = 135

                    return debugGetQSpyObjectIdCapabilities.Contains(135);
            case QSpyObjectIds.AfsFileAdjustmentsLongPeriodModalityLog: // = 136

                    return debugGetQSpyObjectIdCapabilities.Contains(136);
            case QSpyObjectIds.AfsFileImuShortPeriodModalityLog: // = 137

                    return debugGetQSpyObjectIdCapabilities.Contains(137);
            case QSpyObjectIds.AfsFileImuLongPeriodModalityLog: // = 138

                    return debugGetQSpyObjectIdCapabilities.Contains(138);
            case QSpyObjectIds.AfsFileImuUponTriggerModalityLog: // = 139

                    return debugGetQSpyObjectIdCapabilities.Contains(139);
            case QSpyObjectIds.AfsFileTinnitusShortPeriodModalityLog: // = 140

                    return debugGetQSpyObjectIdCapabilities.Contains(140);
            case QSpyObjectIds.AfsFileTinnitusLongPeriodModalityLog: // = 141

                    return debugGetQSpyObjectIdCapabilities.Contains(141);
            case QSpyObjectIds.AfsFileFeedbackCancellerShortPeriodModalityLog: // = 142

                    return debugGetQSpyObjectIdCapabilities.Contains(142);
            case QSpyObjectIds.AfsFileFeedbackCancellerLongPeriodModalityLog: // = 143

                    return debugGetQSpyObjectIdCapabilities.Contains(143);
            case QSpyObjectIds.AfsFileFeedbackCancellerUponTriggerModalityLog: // = 144

                    return debugGetQSpyObjectIdCapabilities.Contains(144);
            case QSpyObjectIds.AfsFileNoiseReductionShortPeriodModalityLog: // = 145

                    return debugGetQSpyObjectIdCapabilities.Contains(145);
            case QSpyObjectIds.AfsFileNoiseReductionLongPeriodModalityLog: // = 146

                    return debugGetQSpyObjectIdCapabilities.Contains(146);
            case QSpyObjectIds.AfsFileNoiseReductionUponTriggerModalityLog: // = 147

                    return debugGetQSpyObjectIdCapabilities.Contains(147);
            case QSpyObjectIds.AfsFileMultiChannelExpansionAndCompressionOutputLimitingGainShortPeriodModalityLog: // = 148

                    return debugGetQSpyObjectIdCapabilities.Contains(148);
            case QSpyObjectIds.AfsFileMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityLog: // = 149

                    return debugGetQSpyObjectIdCapabilities.Contains(149);
            case QSpyObjectIds.AfsFileMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityLog: // = 150

                    return debugGetQSpyObjectIdCapabilities.Contains(150);
            case QSpyObjectIds.AfsFileBatteryVoltageShortPeriodLog: // = 151

                    return debugGetQSpyObjectIdCapabilities.Contains(151);
            case QSpyObjectIds.AfsFileBatteryVoltageLongPeriodLog: // = 152

                    return debugGetQSpyObjectIdCapabilities.Contains(152);
            case QSpyObjectIds.AfsFileAdaptiveTuningUponTriggerModalityLog: // = 153

                    return debugGetQSpyObjectIdCapabilities.Contains(153);
            // The Multimodal HSM DDL members run from 154 to 183 in listed order and resume at 185
            // and 186; Sociability, listed much earlier, tests 184.
            case QSpyObjectIds.MultimodalHsmDdlInputLevelsShortPeriodModality: // = 154

                    return debugGetQSpyObjectIdCapabilities.Contains(154);
            case QSpyObjectIds.MultimodalHsmDdlInputLevelsLongPeriodModality: // = 155

                    return debugGetQSpyObjectIdCapabilities.Contains(155);
            case QSpyObjectIds.MultimodalHsmDdlInputLevelsTriggerModality: // = 156

                    return debugGetQSpyObjectIdCapabilities.Contains(156);
            case QSpyObjectIds.MultimodalHsmDdlAdvancedEnvironmentClassificationsShortPeriodModality: // = 157

                    return debugGetQSpyObjectIdCapabilities.Contains(157);
            case QSpyObjectIds.MultimodalHsmDdlAdvancedEnvironmentClassificationsLongPeriodModality: // = 158

                    return debugGetQSpyObjectIdCapabilities.Contains(158);
            case QSpyObjectIds.MultimodalHsmDdlNoiseFloorLevelsShortPeriodModality: // = 159

                    return debugGetQSpyObjectIdCapabilities.Contains(159);
            case QSpyObjectIds.MultimodalHsmDdlNoiseFloorLevelsLongPeriodModality: // = 160

                    return debugGetQSpyObjectIdCapabilities.Contains(160);
            case QSpyObjectIds.MultimodalHsmDdlNoiseFloorLevelsTriggerModality: // = 161

                    return debugGetQSpyObjectIdCapabilities.Contains(161);
            case QSpyObjectIds.MultimodalHsmDdlEnvelopeDynamicsShortPeriodModality: // = 162

                    return debugGetQSpyObjectIdCapabilities.Contains(162);
            case QSpyObjectIds.MultimodalHsmDdlEnvelopeDynamicsLongPeriodModality: // = 163

                    return debugGetQSpyObjectIdCapabilities.Contains(163);
            case QSpyObjectIds.MultimodalHsmDdlEnvelopeDynamicsTriggerModality: // = 164

                    return debugGetQSpyObjectIdCapabilities.Contains(164);
            case QSpyObjectIds.MultimodalHsmDdlAdjustmentsShortPeriodModality: // = 165

                    return debugGetQSpyObjectIdCapabilities.Contains(165);
            case QSpyObjectIds.MultimodalHsmDdlAdjustmentsLongPeriodModality: // = 166

                    return debugGetQSpyObjectIdCapabilities.Contains(166);
            case QSpyObjectIds.MultimodalHsmDdlImuShortPeriodModality: // = 167

                    return debugGetQSpyObjectIdCapabilities.Contains(167);
            case QSpyObjectIds.MultimodalHsmDdlImuLongPeriodModality: // = 168

                    return debugGetQSpyObjectIdCapabilities.Contains(168);
            case QSpyObjectIds.MultimodalHsmDdlImuTriggerModality: // = 169

                    return debugGetQSpyObjectIdCapabilities.Contains(169);
            case QSpyObjectIds.MultimodalHsmDdlTinnitusShortPeriodModality: // = 170

                    return debugGetQSpyObjectIdCapabilities.Contains(170);
            case QSpyObjectIds.MultimodalHsmDdlTinnitusLongPeriodModality: // = 171

                    return debugGetQSpyObjectIdCapabilities.Contains(171);
            case QSpyObjectIds.MultimodalHsmDdlFeedbackCancellerShortPeriodModality: // = 172

                    return debugGetQSpyObjectIdCapabilities.Contains(172);
            case QSpyObjectIds.MultimodalHsmDdlFeedbackCancellerLongPeriodModality: // = 173

                    return debugGetQSpyObjectIdCapabilities.Contains(173);
            case QSpyObjectIds.MultimodalHsmDdlFeedbackCancellerTriggerModality: // = 174

                    return debugGetQSpyObjectIdCapabilities.Contains(174);
            case QSpyObjectIds.MultimodalHsmDdlNoiseReductionShortPeriodModality: // = 175

                    return debugGetQSpyObjectIdCapabilities.Contains(175);
            case QSpyObjectIds.MultimodalHsmDdlNoiseReductionLongPeriodModality: // = 176

                    return debugGetQSpyObjectIdCapabilities.Contains(176);
            case QSpyObjectIds.MultimodalHsmDdlNoiseReductionTriggerModality: // = 177

                    return debugGetQSpyObjectIdCapabilities.Contains(177);
            case QSpyObjectIds.MultimodalHsmDdlMultiChannelExpansionAndCompressionOutputLimitingGainShortPeriodModality: // = 178

                    return debugGetQSpyObjectIdCapabilities.Contains(178);
            case QSpyObjectIds.MultimodalHsmDdlMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModality: // = 179

                    return debugGetQSpyObjectIdCapabilities.Contains(179);
            case QSpyObjectIds.MultimodalHsmDdlMultiChannelExpansionAndCompressionOutputLimitingGainTriggerModality: // = 180

                    return debugGetQSpyObjectIdCapabilities.Contains(180);
            case QSpyObjectIds.MultimodalHsmDdlBatteryVoltageShortPeriodModality: // = 181

                    return debugGetQSpyObjectIdCapabilities.Contains(181);
            case QSpyObjectIds.MultimodalHsmDdlBatteryVoltageLongPeriodModality: // = 182

                    return debugGetQSpyObjectIdCapabilities.Contains(182);
            case QSpyObjectIds.MultimodalHsmDdlAdaptiveTuningTriggerModality: // = 183

                    return debugGetQSpyObjectIdCapabilities.Contains(183);
            case QSpyObjectIds.MultimodalHsmDdlAdaptiveTuningAccumulatedShortPeriodModality: // = 185

                    return debugGetQSpyObjectIdCapabilities.Contains(185);
            case QSpyObjectIds.MultimodalHsmDdlAdaptiveTuningAccumulatedLongPeriodModality: // = 186

                    return debugGetQSpyObjectIdCapabilities.Contains(186);
            case QSpyObjectIds.AfsFileAdaptiveTuningAccumulatedShortPeriodLog: // = 193

                    return debugGetQSpyObjectIdCapabilities.Contains(193);
            case QSpyObjectIds.AfsFileAdaptiveTuningAccumulatedLongPeriodLog: // = 194

                    return debugGetQSpyObjectIdCapabilities.Contains(194);
            case QSpyObjectIds.EqualizerStreamingBassControl: // = 197

                    return debugGetQSpyObjectIdCapabilities.Contains(197);
            case QSpyObjectIds.EqualizerStreamingMiddleControl: // = 198

                    return debugGetQSpyObjectIdCapabilities.Contains(198);
            case QSpyObjectIds.EqualizerStreamingTrebleControl: // = 199

                    return debugGetQSpyObjectIdCapabilities.Contains(199);
            case QSpyObjectIds.LeaStreamingVolumeControl: // = 200

                    return debugGetQSpyObjectIdCapabilities.Contains(200);
            case QSpyObjectIds.LeAudioStreamingVolumeControl: // = 201

                    return debugGetQSpyObjectIdCapabilities.Contains(201);
            case QSpyObjectIds.MultimodalHsmDdlOwnVoiceDetectionShortPeriodModality: // = 187

                    return debugGetQSpyObjectIdCapabilities.Contains(187);
            case QSpyObjectIds.MultimodalHsmDdlOwnVoiceDetectionLongPeriodModality: // = 188

                    return debugGetQSpyObjectIdCapabilities.Contains(188);
            case QSpyObjectIds.AfsFileOwnVoiceDetectionShortPeriodModalityLog: // = 202

                    return debugGetQSpyObjectIdCapabilities.Contains(202);
            case QSpyObjectIds.AfsFileOwnVoiceDetectionLongPeriodModalityLog: // = 203

                    return debugGetQSpyObjectIdCapabilities.Contains(203);
            case QSpyObjectIds.MultimodalHsmDdlSystemShortPeriodModality: // = 204

                    return debugGetQSpyObjectIdCapabilities.Contains(204);
            case QSpyObjectIds.MultimodalHsmDdlSystemLongPeriodModality: // = 205

                    return debugGetQSpyObjectIdCapabilities.Contains(205);
            case QSpyObjectIds.AfsFileSystemShortPeriodModalityLog: // = 206

                    return debugGetQSpyObjectIdCapabilities.Contains(206);
            case QSpyObjectIds.AfsFileSystemLongPeriodModalityLog: // = 207

                    return debugGetQSpyObjectIdCapabilities.Contains(207);
            // BatteryCharge, PmicPushButton, SoundLevelMeter and PmicAnalog test 209, 210, 211 and
            // 213; ProximitySensor, listed earlier, takes 212.
            case QSpyObjectIds.BatteryCharge: // = 209

                    return debugGetQSpyObjectIdCapabilities.Contains(209);
            case QSpyObjectIds.PmicPushButton: // = 210

                    return debugGetQSpyObjectIdCapabilities.Contains(210);
            case QSpyObjectIds.SoundLevelMeter: // = 211

                    return debugGetQSpyObjectIdCapabilities.Contains(211);
            case QSpyObjectIds.PmicAnalog: // = 213

                    return debugGetQSpyObjectIdCapabilities.Contains(213);
            case QSpyObjectIds.AfsFileWirelessPerformanceLog: // = 214

                    return debugGetQSpyObjectIdCapabilities.Contains(214);
            case QSpyObjectIds.MultimodalHsmBleStreamStatisticsModality: // = 215

                    return debugGetQSpyObjectIdCapabilities.Contains(215);
            case QSpyObjectIds.MultimodalHsmSleepMonitorModality: // = 216

                    return debugGetQSpyObjectIdCapabilities.Contains(216);

            }
            // Q-Spy object values with no case are reported unsupported here without the set being
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the Q-Spy object set and tests the value; each call awaits the command again, so
        /// checking many objects is cheaper through one fetched set and the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this QSpyObjectIds e, IDebugGetQSpyObjectIdCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) avoids resuming on the caller's context; a command fault ends
            // the task with that exception.
            var capabilities = await capsCommand.GetQSpyObjectIdCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for any listed object, which covers every named member of this
            // enum that has a case.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given q-spy record id is supported on the current device based on
        /// past communications with the device.  The supported q-spy record ids are only valid after a successful call to 
        /// IDebugGetQSpyRecordIdCapabilitiesV1Command.GetQSpyRecordIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="debugGetQSpyRecordIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given q-spy record id is supported on the current device.</returns>

        public static bool IsSupported(this QSpyRecordIds e, ISet<int> debugGetQSpyRecordIdCapabilities)
        {
            // Maps Q-Spy record identifiers to codes of the Q-Spy record set. All tests code 0
            // and, despite its name, only reports whether 0 was listed; it has no effect on the
            // other members.
            switch (e)
            {
            case QSpyRecordIds.Reset: // = 51

                    return debugGetQSpyRecordIdCapabilities.Contains(51);
            // The QEP state and transition records use 4 to 12, the QF records 13 to 47 and the QK
            // records 48 to 50; with a set of {8, 9}, only QepStateEntry and QepStateExit are
            // true.
            case QSpyRecordIds.QepStateEntry: // = 8

                    return debugGetQSpyRecordIdCapabilities.Contains(8);
            case QSpyRecordIds.QepStateExit: // = 9

                    return debugGetQSpyRecordIdCapabilities.Contains(9);
            case QSpyRecordIds.QepStateInit: // = 10

                    return debugGetQSpyRecordIdCapabilities.Contains(10);
            case QSpyRecordIds.QepInitialTransition: // = 6

                    return debugGetQSpyRecordIdCapabilities.Contains(6);
            case QSpyRecordIds.QepInternalTransition: // = 7

                    return debugGetQSpyRecordIdCapabilities.Contains(7);
            case QSpyRecordIds.QepTransition: // = 11

                    return debugGetQSpyRecordIdCapabilities.Contains(11);
            case QSpyRecordIds.QepIgnored: // = 5

                    return debugGetQSpyRecordIdCapabilities.Contains(5);
            case QSpyRecordIds.QepDispatch: // = 4

                    return debugGetQSpyRecordIdCapabilities.Contains(4);
            case QSpyRecordIds.QepUnhandled: // = 12

                    return debugGetQSpyRecordIdCapabilities.Contains(12);
            case QSpyRecordIds.QfActiveAdd: // = 13

                    return debugGetQSpyRecordIdCapabilities.Contains(13);
            case QSpyRecordIds.QfActiveRemove: // = 18

                    return debugGetQSpyRecordIdCapabilities.Contains(18);
            case QSpyRecordIds.QfActiveSubscribe: // = 19

                    return debugGetQSpyRecordIdCapabilities.Contains(19);
            case QSpyRecordIds.QfActiveUnsubscribe: // = 20

                    return debugGetQSpyRecordIdCapabilities.Contains(20);
            case QSpyRecordIds.QfActivePostFifo: // = 16

                    return debugGetQSpyRecordIdCapabilities.Contains(16);
            case QSpyRecordIds.QfActivePostLifo: // = 17

                    return debugGetQSpyRecordIdCapabilities.Contains(17);
            case QSpyRecordIds.QfActiveGet: // = 14

                    return debugGetQSpyRecordIdCapabilities.Contains(14);
            case QSpyRecordIds.QfActiveGetLast: // = 15

                    return debugGetQSpyRecordIdCapabilities.Contains(15);
            case QSpyRecordIds.QfEventQueueInit: // = 25

                    return debugGetQSpyRecordIdCapabilities.Contains(25);
            case QSpyRecordIds.QfEventQueuePostFifo: // = 26

                    return debugGetQSpyRecordIdCapabilities.Contains(26);
            case QSpyRecordIds.QfEventQueuePostLifo: // = 27

                    return debugGetQSpyRecordIdCapabilities.Contains(27);
            case QSpyRecordIds.QfEventQueueGet: // = 23

                    return debugGetQSpyRecordIdCapabilities.Contains(23);
            case QSpyRecordIds.QfEventQueueGetLast: // = 24

                    return debugGetQSpyRecordIdCapabilities.Contains(24);
            case QSpyRecordIds.QfMemoryPoolInit: // = 35

                    return debugGetQSpyRecordIdCapabilities.Contains(35);
            case QSpyRecordIds.QfMemoryPoolGet: // = 34

                    return debugGetQSpyRecordIdCapabilities.Contains(34);
            case QSpyRecordIds.QfMemoryPoolPut: // = 36

                    return debugGetQSpyRecordIdCapabilities.Contains(36);
            case QSpyRecordIds.QfPublish: // = 38

                    return debugGetQSpyRecordIdCapabilities.Contains(38);
            case QSpyRecordIds.QfReserved8: // = 39

                    return debugGetQSpyRecordIdCapabilities.Contains(39);
            case QSpyRecordIds.QfNew: // = 37

                    return debugGetQSpyRecordIdCapabilities.Contains(37);
            case QSpyRecordIds.QfGarbageCollectAttempt: // = 29

                    return debugGetQSpyRecordIdCapabilities.Contains(29);
            case QSpyRecordIds.QfGarbageCollect: // = 28

                    return debugGetQSpyRecordIdCapabilities.Contains(28);
            case QSpyRecordIds.QfTick: // = 40

                    return debugGetQSpyRecordIdCapabilities.Contains(40);
            case QSpyRecordIds.QfTimerEventArm: // = 41

                    return debugGetQSpyRecordIdCapabilities.Contains(41);
            case QSpyRecordIds.QfTimerEventAutoDisarm: // = 42

                    return debugGetQSpyRecordIdCapabilities.Contains(42);
            case QSpyRecordIds.QfTimerEventDisarmAttempt: // = 45

                    return debugGetQSpyRecordIdCapabilities.Contains(45);
            case QSpyRecordIds.QfTimerEventDisarm: // = 44

                    return debugGetQSpyRecordIdCapabilities.Contains(44);
            case QSpyRecordIds.QfTimerEventRearm: // = 47

                    return debugGetQSpyRecordIdCapabilities.Contains(47);
            case QSpyRecordIds.QfTimerEventPost: // = 46

                    return debugGetQSpyRecordIdCapabilities.Contains(46);
            case QSpyRecordIds.QfTimerEventCounter: // = 43

                    return debugGetQSpyRecordIdCapabilities.Contains(43);
            case QSpyRecordIds.QfCriticalEntry: // = 21

                    return debugGetQSpyRecordIdCapabilities.Contains(21);
            case QSpyRecordIds.QfCriticalExit: // = 22

                    return debugGetQSpyRecordIdCapabilities.Contains(22);
            case QSpyRecordIds.QfIsrEntry: // = 32

                    return debugGetQSpyRecordIdCapabilities.Contains(32);
            case QSpyRecordIds.QfIsrExit: // = 33

                    return debugGetQSpyRecordIdCapabilities.Contains(33);
            case QSpyRecordIds.QfIntDisable: // = 30

                    return debugGetQSpyRecordIdCapabilities.Contains(30);
            case QSpyRecordIds.QfIntEnable: // = 31

                    return debugGetQSpyRecordIdCapabilities.Contains(31);
            case QSpyRecordIds.QkMutexLock: // = 48

                    return debugGetQSpyRecordIdCapabilities.Contains(48);
            case QSpyRecordIds.QkMutexUnlock: // = 49

                    return debugGetQSpyRecordIdCapabilities.Contains(49);
            case QSpyRecordIds.QkSchedule: // = 50

                    return debugGetQSpyRecordIdCapabilities.Contains(50);
            // The dictionary records use 2, 3, 52 and 58 and Assert uses 1, all outside the QEP,
            // QF and QK ranges.
            case QSpyRecordIds.SignalDictionary: // = 52

                    return debugGetQSpyRecordIdCapabilities.Contains(52);
            case QSpyRecordIds.ObjectDictionary: // = 3

                    return debugGetQSpyRecordIdCapabilities.Contains(3);
            case QSpyRecordIds.FunctionDictionary: // = 2

                    return debugGetQSpyRecordIdCapabilities.Contains(2);
            case QSpyRecordIds.UserDictionary: // = 58

                    return debugGetQSpyRecordIdCapabilities.Contains(58);
            case QSpyRecordIds.Assert: // = 1

                    return debugGetQSpyRecordIdCapabilities.Contains(1);
            // The per-component user records use codes from 53 to 84; each is a separate code, so
            // UserNfmiRadio at 66 and UserBleRadio at 55 are reported independently.
            case QSpyRecordIds.UserNfmiRadio: // = 66

                    return debugGetQSpyRecordIdCapabilities.Contains(66);
            case QSpyRecordIds.UserBleRadio: // = 55

                    return debugGetQSpyRecordIdCapabilities.Contains(55);
            case QSpyRecordIds.UserAfs: // = 53

                    return debugGetQSpyRecordIdCapabilities.Contains(53);
            case QSpyRecordIds.UserImu: // = 62

                    return debugGetQSpyRecordIdCapabilities.Contains(62);
            case QSpyRecordIds.UserLocalUi: // = 64

                    return debugGetQSpyRecordIdCapabilities.Contains(64);
            case QSpyRecordIds.UserUiCentral: // = 77

                    return debugGetQSpyRecordIdCapabilities.Contains(77);
            case QSpyRecordIds.UserIpc: // = 63

                    return debugGetQSpyRecordIdCapabilities.Contains(63);
            case QSpyRecordIds.UserPiccolo: // = 70

                    return debugGetQSpyRecordIdCapabilities.Contains(70);
            case QSpyRecordIds.UserPam: // = 68

                    return debugGetQSpyRecordIdCapabilities.Contains(68);
            case QSpyRecordIds.UserPti: // = 73

                    return debugGetQSpyRecordIdCapabilities.Contains(73);
            case QSpyRecordIds.UserIcc: // = 61

                    return debugGetQSpyRecordIdCapabilities.Contains(61);
            case QSpyRecordIds.UserVUart: // = 78

                    return debugGetQSpyRecordIdCapabilities.Contains(78);
            case QSpyRecordIds.UserSystemControl: // = 76

                    return debugGetQSpyRecordIdCapabilities.Contains(76);
            case QSpyRecordIds.UserNvmIf: // = 67

                    return debugGetQSpyRecordIdCapabilities.Contains(67);
            case QSpyRecordIds.UserBlinky: // = 56

                    return debugGetQSpyRecordIdCapabilities.Contains(56);
            case QSpyRecordIds.UserApm: // = 54

                    return debugGetQSpyRecordIdCapabilities.Contains(54);
            case QSpyRecordIds.UserPdlCentral: // = 69

                    return debugGetQSpyRecordIdCapabilities.Contains(69);
            case QSpyRecordIds.UserStreamingManager: // = 75

                    return debugGetQSpyRecordIdCapabilities.Contains(75);
            case QSpyRecordIds.UserWiCros: // = 79

                    return debugGetQSpyRecordIdCapabilities.Contains(79);
            case QSpyRecordIds.UserPiccoloEns: // = 71

                    return debugGetQSpyRecordIdCapabilities.Contains(71);
            case QSpyRecordIds.UserRic: // = 74

                    return debugGetQSpyRecordIdCapabilities.Contains(74);
            case QSpyRecordIds.UserEmergencyManagement: // = 60

                    return debugGetQSpyRecordIdCapabilities.Contains(60);
            case QSpyRecordIds.UserE2eSigProc: // = 59

                    return debugGetQSpyRecordIdCapabilities.Contains(59);
            case QSpyRecordIds.UserDfuAgent: // = 57

                    return debugGetQSpyRecordIdCapabilities.Contains(57);
            case QSpyRecordIds.UserMultimodal: // = 65

                    return debugGetQSpyRecordIdCapabilities.Contains(65);
            case QSpyRecordIds.UserPiccoloMms: // = 72

                    return debugGetQSpyRecordIdCapabilities.Contains(72);
            case QSpyRecordIds.UserDdl: // = 81

                    return debugGetQSpyRecordIdCapabilities.Contains(81);
            case QSpyRecordIds.UserLed: // = 82

                    return debugGetQSpyRecordIdCapabilities.Contains(82);
            case QSpyRecordIds.UserSystemPower: // = 83

                    return debugGetQSpyRecordIdCapabilities.Contains(83);
            case QSpyRecordIds.UserProximitySensor: // = 84

                    return debugGetQSpyRecordIdCapabilities.Contains(84);
            // All tests 0; an empty set reports it false.
            case QSpyRecordIds.All: // = 0

                    return debugGetQSpyRecordIdCapabilities.Contains(0);

            }
            // Record values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the Q-Spy record set and tests the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this QSpyRecordIds e, IDebugGetQSpyRecordIdCapabilitiesV1Command capsCommand)
        {
            // An exception from GetQSpyRecordIdCapabilitiesAsync surfaces at the caller's await.
            var capabilities = await capsCommand.GetQSpyRecordIdCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each listed record, including All.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given queryable enumeration definition id is supported on the current device based on
        /// past communications with the device.  The supported queryable enumeration definition ids are only valid after a successful call to 
        /// IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command.GetQueryableEnumerationDefinitionsCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="devGetQueryableEnumerationDefinitionsCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given queryable enumeration definition id is supported on the current device.</returns>

        public static bool IsSupported(this QueryableEnumerationDefinitionIds e, ISet<int> devGetQueryableEnumerationDefinitionsCapabilities)
        {
            // Maps each queryable enumeration definition to a code of the queryable definitions
            // set. The member QueryableEnumerationDefinitions itself tests 0 and is checked like
            // any other, so the set can report other definitions without listing 0.
            switch (e)
            {
            case QueryableEnumerationDefinitionIds.AccessoryStreamingSourceType: // = 11

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(11);
            case QueryableEnumerationDefinitionIds.StreamType: // = 16

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(16);
            case QueryableEnumerationDefinitionIds.UiControlObjectId: // = 17

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(17);
            // FeatureId tests 8; whether this definition is queryable is separate from which
            // FeatureIds values are supported, which the FeatureIds overload answers from its own
            // set.
            case QueryableEnumerationDefinitionIds.FeatureId: // = 8

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(8);
            case QueryableEnumerationDefinitionIds.LocalUiEvent: // = 9

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(9);
            case QueryableEnumerationDefinitionIds.LocalUiObjectId: // = 10

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(10);
            case QueryableEnumerationDefinitionIds.AudioApplet: // = 12

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(12);
            case QueryableEnumerationDefinitionIds.RemoteControlButton: // = 18

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(18);
            case QueryableEnumerationDefinitionIds.AccessPoint: // = 21

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(21);
            case QueryableEnumerationDefinitionIds.ConnectedDeviceId: // = 22

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(22);
            case QueryableEnumerationDefinitionIds.QSpyObjectId: // = 14

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(14);
            case QueryableEnumerationDefinitionIds.QSpyRecordId: // = 15

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(15);
            case QueryableEnumerationDefinitionIds.BleStreamType: // = 13

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(13);
            case QueryableEnumerationDefinitionIds.E2eCommandId: // = 20

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(20);
            // ForceExceptionType tests 30, the highest code here; codes 26 and 27 are not tested
            // by any member, so reporting them changes nothing.
            case QueryableEnumerationDefinitionIds.ForceExceptionType: // = 30

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(30);
            case QueryableEnumerationDefinitionIds.QueryableEnumerationDefinitions: // = 0

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(0);
            case QueryableEnumerationDefinitionIds.PpsMemoryTargetId: // = 1

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(1);
            case QueryableEnumerationDefinitionIds.ReinitTargetMemory: // = 4

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(4);
            case QueryableEnumerationDefinitionIds.RebootBootType: // = 5

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(5);
            case QueryableEnumerationDefinitionIds.RebootPartition: // = 6

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(6);
            // DeviceManufacturingDataId tests 7 and DeviceManufacturingDataIdV2 tests 19; the two
            // are reported independently.
            case QueryableEnumerationDefinitionIds.DeviceManufacturingDataId: // = 7

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(7);
            case QueryableEnumerationDefinitionIds.DeviceManufacturingDataIdV2: // = 19

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(19);
            case QueryableEnumerationDefinitionIds.DfuRequest: // = 2

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(2);
            case QueryableEnumerationDefinitionIds.DfuControlParcel: // = 3

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(3);
            case QueryableEnumerationDefinitionIds.LedFunction: // = 23

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(23);
            case QueryableEnumerationDefinitionIds.LedType: // = 24

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(24);
            case QueryableEnumerationDefinitionIds.LedPattern: // = 25

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(25);
            case QueryableEnumerationDefinitionIds.IssStreamId: // = 28

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(28);
            case QueryableEnumerationDefinitionIds.VisibleIndicatorFeature: // = 29

                    return devGetQueryableEnumerationDefinitionsCapabilities.Contains(29);

            }
            // Definition values with no case are reported unsupported here without the set being
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the queryable definitions set and tests the value; nothing is cached between
        /// calls.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this QueryableEnumerationDefinitionIds e, IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command capsCommand)
        {
            // A failing command faults the returned task; the continuation does not capture the
            // caller's context.
            var capabilities = await capsCommand.GetQueryableEnumerationDefinitionsCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each listed definition.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given reboot boot type test is supported on the current device based on
        /// past communications with the device.  The supported reboot boot type tests are only valid after a successful call to 
        /// ISysGetRebootBootTypeCapabilitiesV1Command.GetRebootBootTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetRebootBootTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given reboot boot type test is supported on the current device.</returns>

        public static bool IsSupported(this RebootBootTestTypes e, ISet<int> sysGetRebootBootTypeCapabilities)
        {
            // Maps Reset, FactoryMode, DfuMode and DfuTestMode to codes 0 to 3 of the reboot boot
            // type set, which RebootBootTypesV1 also reads; the three members with shared names
            // test the same codes in both enums.
            switch (e)
            {
            case RebootBootTestTypes.Reset: // = 0

                    return sysGetRebootBootTypeCapabilities.Contains(0);
            case RebootBootTestTypes.FactoryMode: // = 1

                    return sysGetRebootBootTypeCapabilities.Contains(1);
            case RebootBootTestTypes.DfuMode: // = 2

                    return sysGetRebootBootTypeCapabilities.Contains(2);
            // DfuTestMode tests 3, a code RebootBootTypesV1 has no member for; with a set of {0,
            // 1, 2} it is false here while every RebootBootTypesV1 member is true.
            case RebootBootTestTypes.DfuTestMode: // = 3

                    return sysGetRebootBootTypeCapabilities.Contains(3);

            }
            // Values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the reboot boot type set and tests the value; the same command serves
        /// RebootBootTypesV1.IsSupportedAsync.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this RebootBootTestTypes e, ISysGetRebootBootTypeCapabilitiesV1Command capsCommand)
        {
            // An exception from the command is rethrown at the caller's await; no lookup follows.
            var capabilities = await capsCommand.GetRebootBootTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the four listed boot types.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given reboot boot type is supported on the current device based on
        /// past communications with the device.  The supported reboot boot types are only valid after a successful call to 
        /// ISysGetRebootBootTypeCapabilitiesV1Command.GetRebootBootTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetRebootBootTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given reboot boot type is supported on the current device.</returns>

        public static bool IsSupported(this RebootBootTypesV1 e, ISet<int> sysGetRebootBootTypeCapabilities)
        {
            // Maps Reset, FactoryMode and DfuMode to codes 0, 1 and 2 of the reboot boot type set.
            switch (e)
            {
            // Reset tests 0 and is not assumed available; an empty set reports it false.
            case RebootBootTypesV1.Reset: // = 0

                    return sysGetRebootBootTypeCapabilities.Contains(0);
            case RebootBootTypesV1.FactoryMode: // = 1

                    return sysGetRebootBootTypeCapabilities.Contains(1);
            case RebootBootTypesV1.DfuMode: // = 2

                    return sysGetRebootBootTypeCapabilities.Contains(2);

            }
            // Boot type values with no case are reported unsupported here without the set being
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the reboot boot type set and checks the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this RebootBootTypesV1 e, ISysGetRebootBootTypeCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) avoids resuming on the caller's context; command faults
            // propagate through the task.
            var capabilities = await capsCommand.GetRebootBootTypeCapabilitiesAsync().ConfigureAwait(false);
            // The answer is the membership of this boot type's code in the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given reboot partition is supported on the current device based on
        /// past communications with the device.  The supported reboot partitions are only valid after a successful call to 
        /// ISysGetPartitionCapabilitiesV1Command.GetPartitionCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPartitionCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given reboot partition is supported on the current device.</returns>

        public static bool IsSupported(this RebootPartitionsV1 e, ISet<int> sysGetPartitionCapabilities)
        {
            // Maps CurrentBoot, Partition1 and Partition2 to codes 0, 1 and 2 of the partition set
            // shared with AfsMountPartitionsV1 and SetBootPartitionV1.
            switch (e)
            {
            case RebootPartitionsV1.CurrentBoot: // = 0

                    return sysGetPartitionCapabilities.Contains(0);
            // Partition1 tests 1, the same code as SetBootPartitionV1.Partition1, so both report
            // the same for one set.
            case RebootPartitionsV1.Partition1: // = 1

                    return sysGetPartitionCapabilities.Contains(1);
            case RebootPartitionsV1.Partition2: // = 2

                    return sysGetPartitionCapabilities.Contains(2);

            }
            // Partition values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the partition set and tests the reboot partition; each partition wrapper awaits
        /// the command separately.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this RebootPartitionsV1 e, ISysGetPartitionCapabilitiesV1Command capsCommand)
        {
            // A failing command faults the task; the lookup does not run.
            var capabilities = await capsCommand.GetPartitionCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the three listed partitions.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given reinit target memory is supported on the current device based on
        /// past communications with the device.  The supported reinit target memories are only valid after a successful call to 
        /// ISysGetReinitTargetMemoryCapabilitiesV1Command.GetReinitTargetMemoryCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetReinitTargetMemoryCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given reinit target memory is supported on the current device.</returns>

        public static bool IsSupported(this ReinitTargetMemoriesV1 e, ISet<int> sysGetReinitTargetMemoryCapabilities)
        {
            // Maps Memory1 to Memory5 to codes 0 to 4 and Current to 5 of the reinit target memory
            // set; each memory's code is one less than its number, so Memory3 tests 2.
            switch (e)
            {
            case ReinitTargetMemoriesV1.Memory1: // = 0

                    return sysGetReinitTargetMemoryCapabilities.Contains(0);
            case ReinitTargetMemoriesV1.Memory2: // = 1

                    return sysGetReinitTargetMemoryCapabilities.Contains(1);
            case ReinitTargetMemoriesV1.Memory3: // = 2

                    return sysGetReinitTargetMemoryCapabilities.Contains(2);
            case ReinitTargetMemoriesV1.Memory4: // = 3

                    return sysGetReinitTargetMemoryCapabilities.Contains(3);
            case ReinitTargetMemoriesV1.Memory5: // = 4

                    return sysGetReinitTargetMemoryCapabilities.Contains(4);
            // Current tests 5, the same code as ReinitTestMemories.Current against the same set.
            case ReinitTargetMemoriesV1.Current: // = 5

                    return sysGetReinitTargetMemoryCapabilities.Contains(5);

            }
            // Values with no case are reported unsupported here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the reinit target memory set and tests the value;
        /// ReinitTestMemories.IsSupportedAsync awaits the same command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this ReinitTargetMemoriesV1 e, ISysGetReinitTargetMemoryCapabilitiesV1Command capsCommand)
        {
            // An exception from GetReinitTargetMemoryCapabilitiesAsync is rethrown at the caller's
            // await.
            var capabilities = await capsCommand.GetReinitTargetMemoryCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the six listed memories.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given reinit test memory is supported on the current device based on
        /// past communications with the device.  The supported reinit test memories are only valid after a successful call to 
        /// ISysGetReinitTargetMemoryCapabilitiesV1Command.GetReinitTargetMemoryCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetReinitTargetMemoryCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given reinit test memory is supported on the current device.</returns>

        public static bool IsSupported(this ReinitTestMemories e, ISet<int> sysGetReinitTargetMemoryCapabilities)
        {
            // Has the five memories and Current at the same codes as ReinitTargetMemoriesV1, plus
            // Virtual, Illegal and DfuTestReinit at 6, 7 and 8, all against the reinit target
            // memory set.
            switch (e)
            {
            case ReinitTestMemories.Memory1: // = 0

                    return sysGetReinitTargetMemoryCapabilities.Contains(0);
            case ReinitTestMemories.Memory2: // = 1

                    return sysGetReinitTargetMemoryCapabilities.Contains(1);
            case ReinitTestMemories.Memory3: // = 2

                    return sysGetReinitTargetMemoryCapabilities.Contains(2);
            case ReinitTestMemories.Memory4: // = 3

                    return sysGetReinitTargetMemoryCapabilities.Contains(3);
            case ReinitTestMemories.Memory5: // = 4

                    return sysGetReinitTargetMemoryCapabilities.Contains(4);
            case ReinitTestMemories.Virtual: // = 6

                    return sysGetReinitTargetMemoryCapabilities.Contains(6);
            // Illegal tests 7 and is answered from the set like any other member; the method only
            // reports what the device listed and does not judge the value.
            case ReinitTestMemories.Illegal: // = 7

                    return sysGetReinitTargetMemoryCapabilities.Contains(7);
            case ReinitTestMemories.DfuTestReinit: // = 8

                    return sysGetReinitTargetMemoryCapabilities.Contains(8);
            case ReinitTestMemories.Current: // = 5

                    return sysGetReinitTargetMemoryCapabilities.Contains(5);

            }
            // Reinit test values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the reinit target memory set and tests the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this ReinitTestMemories e, ISysGetReinitTargetMemoryCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context; a command
            // fault faults the task.
            var capabilities = await capsCommand.GetReinitTargetMemoryCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the nine listed members.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given requestable remote control button is supported on the current device based on
        /// past communications with the device.  The supported requestable remote control buttons are only valid after a successful call to 
        /// IUiGetRemoteControlButtonCapabilitiesV1Command.GetRemoteControlButtonCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetRemoteControlButtonCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given requestable remote control button is supported on the current device.</returns>

        public static bool IsSupported(this RemoteControlButtons e, ISet<int> uiGetRemoteControlButtonCapabilities)
        {
            // Maps each remote control button and press length to a code of the remote control
            // button set, codes 0 through 31. For every button the long press code is one below
            // the short press code, so Button1 is 14 long and 15 short, but button numbers and
            // codes are not in the same order.
            switch (e)
            {
            case RemoteControlButtons.Button0ShortPress: // = 1

                    return uiGetRemoteControlButtonCapabilities.Contains(1);
            case RemoteControlButtons.Button1ShortPress: // = 15

                    return uiGetRemoteControlButtonCapabilities.Contains(15);
            case RemoteControlButtons.Button2ShortPress: // = 17

                    return uiGetRemoteControlButtonCapabilities.Contains(17);
            case RemoteControlButtons.Button3ShortPress: // = 19

                    return uiGetRemoteControlButtonCapabilities.Contains(19);
            case RemoteControlButtons.Button4ShortPress: // = 21

                    return uiGetRemoteControlButtonCapabilities.Contains(21);
            case RemoteControlButtons.Button5ShortPress: // = 23

                    return uiGetRemoteControlButtonCapabilities.Contains(23);
            case RemoteControlButtons.Button6ShortPress: // = 25

                    return uiGetRemoteControlButtonCapabilities.Contains(25);
            case RemoteControlButtons.Button7ShortPress: // = 27

                    return uiGetRemoteControlButtonCapabilities.Contains(27);
            case RemoteControlButtons.Button8ShortPress: // = 29

                    return uiGetRemoteControlButtonCapabilities.Contains(29);
            case RemoteControlButtons.Button9ShortPress: // = 31

                    return uiGetRemoteControlButtonCapabilities.Contains(31);
            // Button10ShortPress tests 3, well below Button1ShortPress at 15; buttons 10 to 15
            // take codes 2 to 13 and buttons 1 to 9 take 14 to 31, so read the code from each case
            // rather than computing it from the button number.
            case RemoteControlButtons.Button10ShortPress: // = 3

                    return uiGetRemoteControlButtonCapabilities.Contains(3);
            case RemoteControlButtons.Button11ShortPress: // = 5

                    return uiGetRemoteControlButtonCapabilities.Contains(5);
            case RemoteControlButtons.Button12ShortPress: // = 7

                    return uiGetRemoteControlButtonCapabilities.Contains(7);
            case RemoteControlButtons.Button13ShortPress: // = 9

                    return uiGetRemoteControlButtonCapabilities.Contains(9);
            case RemoteControlButtons.Button14ShortPress: // = 11

                    return uiGetRemoteControlButtonCapabilities.Contains(11);
            case RemoteControlButtons.Button15ShortPress: // = 13

                    return uiGetRemoteControlButtonCapabilities.Contains(13);
            // With a set of {0, 1}, Button0LongPress and Button0ShortPress are true and every
            // other button is false.
            case RemoteControlButtons.Button0LongPress: // = 0

                    return uiGetRemoteControlButtonCapabilities.Contains(0);
            case RemoteControlButtons.Button1LongPress: // = 14

                    return uiGetRemoteControlButtonCapabilities.Contains(14);
            case RemoteControlButtons.Button2LongPress: // = 16

                    return uiGetRemoteControlButtonCapabilities.Contains(16);
            case RemoteControlButtons.Button3LongPress: // = 18

                    return uiGetRemoteControlButtonCapabilities.Contains(18);
            case RemoteControlButtons.Button4LongPress: // = 20

                    return uiGetRemoteControlButtonCapabilities.Contains(20);
            case RemoteControlButtons.Button5LongPress: // = 22

                    return uiGetRemoteControlButtonCapabilities.Contains(22);
            case RemoteControlButtons.Button6LongPress: // = 24

                    return uiGetRemoteControlButtonCapabilities.Contains(24);
            case RemoteControlButtons.Button7LongPress: // = 26

                    return uiGetRemoteControlButtonCapabilities.Contains(26);
            case RemoteControlButtons.Button8LongPress: // = 28

                    return uiGetRemoteControlButtonCapabilities.Contains(28);
            case RemoteControlButtons.Button9LongPress: // = 30

                    return uiGetRemoteControlButtonCapabilities.Contains(30);
            case RemoteControlButtons.Button10LongPress: // = 2

                    return uiGetRemoteControlButtonCapabilities.Contains(2);
            case RemoteControlButtons.Button11LongPress: // = 4

                    return uiGetRemoteControlButtonCapabilities.Contains(4);
            case RemoteControlButtons.Button12LongPress: // = 6

                    return uiGetRemoteControlButtonCapabilities.Contains(6);
            case RemoteControlButtons.Button13LongPress: // = 8

                    return uiGetRemoteControlButtonCapabilities.Contains(8);
            case RemoteControlButtons.Button14LongPress: // = 10

                    return uiGetRemoteControlButtonCapabilities.Contains(10);
            case RemoteControlButtons.Button15LongPress: // = 12

                    return uiGetRemoteControlButtonCapabilities.Contains(12);

            }
            // Button values with no case are reported unsupported here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the remote control button set and tests the value; each call awaits the command
        /// again.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this RemoteControlButtons e, IUiGetRemoteControlButtonCapabilitiesV1Command capsCommand)
        {
            // An exception from the command surfaces at the caller's await; no default answer is
            // produced.
            var capabilities = await capsCommand.GetRemoteControlButtonCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the thirty-two listed button presses.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given requestable access point is supported on the current device based on
        /// past communications with the device.  The supported requestable access points are only valid after a successful call to 
        /// IDevGetAccessPointCapabilitiesV1Command.GetAccessPointCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="devGetAccessPointCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given requestable access point is supported on the current device.</returns>

        public static bool IsSupported(this RequestableAccessPoints e, ISet<int> devGetAccessPointCapabilities)
        {
            // Has the seven access points at the same codes as AccessPoints plus
            // CurrentAccessPoint at 0, all against the access point set.
            switch (e)
            {
            case RequestableAccessPoints.AccessPoint1: // = 1

                    return devGetAccessPointCapabilities.Contains(1);
            case RequestableAccessPoints.AccessPoint2: // = 2

                    return devGetAccessPointCapabilities.Contains(2);
            case RequestableAccessPoints.AccessPoint3: // = 3

                    return devGetAccessPointCapabilities.Contains(3);
            case RequestableAccessPoints.AccessPoint4: // = 4

                    return devGetAccessPointCapabilities.Contains(4);
            case RequestableAccessPoints.AccessPoint5: // = 5

                    return devGetAccessPointCapabilities.Contains(5);
            case RequestableAccessPoints.AccessPoint6: // = 6

                    return devGetAccessPointCapabilities.Contains(6);
            case RequestableAccessPoints.AccessPoint7: // = 7

                    return devGetAccessPointCapabilities.Contains(7);
            // CurrentAccessPoint tests 0; a set of {1, 2} reports it false even though two access
            // points are available.
            case RequestableAccessPoints.CurrentAccessPoint: // = 0

                    return devGetAccessPointCapabilities.Contains(0);

            }
            // Values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the access point set through the same command as AccessPoints.IsSupportedAsync
        /// and tests the value.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this RequestableAccessPoints e, IDevGetAccessPointCapabilitiesV1Command capsCommand)
        {
            // A failing command faults this task; ConfigureAwait(false) avoids the caller's
            // context.
            var capabilities = await capsCommand.GetAccessPointCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the eight listed members.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given requestable connected device id is supported on the current device based on
        /// past communications with the device.  The supported requestable connected device ids are only valid after a successful call to 
        /// IDevGetConnectedDeviceIdCapabilitiesV1Command.GetConnectedDeviceIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="devGetConnectedDeviceIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given requestable connected device id is supported on the current device.</returns>

        public static bool IsSupported(this RequestableConnectedDeviceIds e, ISet<int> devGetConnectedDeviceIdCapabilities)
        {
            // Uses the connected device set with the same grouping as ConnectedDeviceIds: the
            // wireless device members share 3 and the wireless programmer members share 4. It has
            // CurrentClient at 0 and WiredProgrammer at 2 but no member for code 1.
            switch (e)
            {
            case RequestableConnectedDeviceIds.WirelessDevice1: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice2: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice3: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice4: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice5: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice6: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice7: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice8: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice9: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessDevice10: // = 3

                    return devGetConnectedDeviceIdCapabilities.Contains(3);
            case RequestableConnectedDeviceIds.WirelessProgrammer1: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case RequestableConnectedDeviceIds.WirelessProgrammer2: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case RequestableConnectedDeviceIds.WirelessProgrammer3: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case RequestableConnectedDeviceIds.WirelessProgrammer4: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            case RequestableConnectedDeviceIds.WirelessProgrammer5: // = 4

                    return devGetConnectedDeviceIdCapabilities.Contains(4);
            // CurrentClient tests 0; with a set of {3, 4} it is false while all wireless members
            // are true.
            case RequestableConnectedDeviceIds.CurrentClient: // = 0

                    return devGetConnectedDeviceIdCapabilities.Contains(0);
            // WiredProgrammer tests 2, as ConnectedDeviceIds.WiredProgrammer does against the same
            // set.
            case RequestableConnectedDeviceIds.WiredProgrammer: // = 2

                    return devGetConnectedDeviceIdCapabilities.Contains(2);

            }
            // Values with no case are reported unsupported here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the connected device set and tests the value with the synchronous overload; the
        /// same command serves ConnectedDeviceIds.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this RequestableConnectedDeviceIds e, IDevGetConnectedDeviceIdCapabilitiesV1Command capsCommand)
        {
            // An exception from GetConnectedDeviceIdCapabilitiesAsync is rethrown at the caller's
            // await.
            var capabilities = await capsCommand.GetConnectedDeviceIdCapabilitiesAsync().ConfigureAwait(false);
            // The answer is the membership of this member's category code in the fetched set.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given secondary LED type is supported on the current device based on
        /// past communications with the device.  The supported secondary LED types are only valid after a successful call to 
        /// ISysGetLedTypeCapabilitiesV1Command.GetLedTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetLedTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given secondary LED type is supported on the current device.</returns>

        public static bool IsSupported(this SecondaryLedTypes e, ISet<int> sysGetLedTypeCapabilities)
        {
            // Unlike PrimaryLedTypes this enum has a None member, testing code 0 of the LED type
            // set, alongside Green, Red and Blinky at 1 to 3.
            switch (e)
            {
            // With a set of {1, 2}, SecondaryLedTypes.None is false while Green and Red are true.
            case SecondaryLedTypes.None: // = 0

                    return sysGetLedTypeCapabilities.Contains(0);
            case SecondaryLedTypes.Green: // = 1

                    return sysGetLedTypeCapabilities.Contains(1);
            case SecondaryLedTypes.Red: // = 2

                    return sysGetLedTypeCapabilities.Contains(2);
            case SecondaryLedTypes.Blinky: // = 3

                    return sysGetLedTypeCapabilities.Contains(3);

            }
            // Secondary LED values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the LED type set and tests the secondary type; the LED type and primary LED type
        /// wrappers await the same command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this SecondaryLedTypes e, ISysGetLedTypeCapabilitiesV1Command capsCommand)
        {
            // A command fault propagates through the task; the continuation does not capture the
            // caller's context.
            var capabilities = await capsCommand.GetLedTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the four listed types.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given set boot partition is supported on the current device based on
        /// past communications with the device.  The supported set boot partitions are only valid after a successful call to 
        /// ISysGetPartitionCapabilitiesV1Command.GetPartitionCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetPartitionCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given set boot partition is supported on the current device.</returns>

        public static bool IsSupported(this SetBootPartitionV1 e, ISet<int> sysGetPartitionCapabilities)
        {
            // Maps Partition1, Partition2, Inactive and Active to codes 1 to 4 of the partition
            // set; there is no member for code 0, which RebootPartitionsV1.CurrentBoot tests.
            switch (e)
            {
            case SetBootPartitionV1.Partition1: // = 1

                    return sysGetPartitionCapabilities.Contains(1);
            case SetBootPartitionV1.Partition2: // = 2

                    return sysGetPartitionCapabilities.Contains(2);
            case SetBootPartitionV1.Inactive: // = 3

                    return sysGetPartitionCapabilities.Contains(3);
            // Active tests 4, the one code in the partition set that no other partition enum here
            // tests.
            case SetBootPartitionV1.Active: // = 4

                    return sysGetPartitionCapabilities.Contains(4);

            }
            // Values with no case are reported unsupported here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the partition set and tests the boot partition value; each partition wrapper
        /// awaits the command separately.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this SetBootPartitionV1 e, ISysGetPartitionCapabilitiesV1Command capsCommand)
        {
            // An exception from GetPartitionCapabilitiesAsync is rethrown at the caller's await.
            var capabilities = await capsCommand.GetPartitionCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the four listed partitions.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given requestable and streamable stream type is supported on the current device based on
        /// past communications with the device.  The supported requestable and streamable stream types are only valid after a successful call to 
        /// IUiGetStreamTypeCapabilitiesV1Command.GetStreamTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetStreamTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given requestable and streamable stream type is supported on the current device.</returns>

        public static bool IsSupported(this StreamTypes e, ISet<int> uiGetStreamTypeCapabilities)
        {
            // Maps stream types to codes 0 through 15 of the stream type set, each used once; None
            // tests 9 rather than 0, and Accessory takes 0.
            switch (e)
            {
            // None is answered from the set like any other member; with a set of {0}, Accessory is
            // true and None is false.
            case StreamTypes.None: // = 9

                    return uiGetStreamTypeCapabilities.Contains(9);
            case StreamTypes.NullStreamer: // = 10

                    return uiGetStreamTypeCapabilities.Contains(10);
            case StreamTypes.Lea: // = 7

                    return uiGetStreamTypeCapabilities.Contains(7);
            case StreamTypes.Accessory: // = 0

                    return uiGetStreamTypeCapabilities.Contains(0);
            case StreamTypes.E2ePhoneMaster: // = 4

                    return uiGetStreamTypeCapabilities.Contains(4);
            case StreamTypes.E2ePhoneSlave: // = 5

                    return uiGetStreamTypeCapabilities.Contains(5);
            // Master and slave roles are separate entries: WiCrosMaster tests 13 and WiCrosSlave
            // 14, so a device can report one role without the other.
            case StreamTypes.WiCrosMaster: // = 13

                    return uiGetStreamTypeCapabilities.Contains(13);
            case StreamTypes.WiCrosSlave: // = 14

                    return uiGetStreamTypeCapabilities.Contains(14);
            case StreamTypes.BnrMaster: // = 2

                    return uiGetStreamTypeCapabilities.Contains(2);
            case StreamTypes.BnrSlave: // = 3

                    return uiGetStreamTypeCapabilities.Contains(3);
            case StreamTypes.TestStreamMaster: // = 11

                    return uiGetStreamTypeCapabilities.Contains(11);
            case StreamTypes.TestStreamSlave: // = 12

                    return uiGetStreamTypeCapabilities.Contains(12);
            case StreamTypes.Asha: // = 1

                    return uiGetStreamTypeCapabilities.Contains(1);
            case StreamTypes.Gass: // = 6

                    return uiGetStreamTypeCapabilities.Contains(6);
            case StreamTypes.MicUpstream: // = 8

                    return uiGetStreamTypeCapabilities.Contains(8);
            case StreamTypes.Iso: // = 15

                    return uiGetStreamTypeCapabilities.Contains(15);

            }
            // Stream type values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the stream type set and tests the value; StreamTypesV2.IsSupportedAsync awaits
        /// the same command.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this StreamTypes e, IUiGetStreamTypeCapabilitiesV1Command capsCommand)
        {
            // ConfigureAwait(false) avoids resuming on the caller's context; a command fault
            // faults the task.
            var capabilities = await capsCommand.GetStreamTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the sixteen listed stream types.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given requestable and streamable stream type is supported on the current device based on
        /// past communications with the device.  The supported requestable and streamable stream types are only valid after a successful call to 
        /// IUiGetStreamTypeCapabilitiesV1Command.GetStreamTypeCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetStreamTypeCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given requestable and streamable stream type is supported on the current device.</returns>

        public static bool IsSupported(this StreamTypesV2 e, ISet<int> uiGetStreamTypeCapabilities)
        {
            // Reads the same stream type set as StreamTypes with the same codes for shared
            // members, but has no Accessory, Gass or Iso members and adds LeAudio at 16, so codes
            // 0, 6 and 15 have no effect here.
            switch (e)
            {
            case StreamTypesV2.None: // = 9

                    return uiGetStreamTypeCapabilities.Contains(9);
            case StreamTypesV2.NullStreamer: // = 10

                    return uiGetStreamTypeCapabilities.Contains(10);
            case StreamTypesV2.Lea: // = 7

                    return uiGetStreamTypeCapabilities.Contains(7);
            case StreamTypesV2.E2ePhoneMaster: // = 4

                    return uiGetStreamTypeCapabilities.Contains(4);
            case StreamTypesV2.E2ePhoneSlave: // = 5

                    return uiGetStreamTypeCapabilities.Contains(5);
            case StreamTypesV2.WiCrosMaster: // = 13

                    return uiGetStreamTypeCapabilities.Contains(13);
            case StreamTypesV2.WiCrosSlave: // = 14

                    return uiGetStreamTypeCapabilities.Contains(14);
            case StreamTypesV2.BnrMaster: // = 2

                    return uiGetStreamTypeCapabilities.Contains(2);
            case StreamTypesV2.BnrSlave: // = 3

                    return uiGetStreamTypeCapabilities.Contains(3);
            case StreamTypesV2.TestStreamMaster: // = 11

                    return uiGetStreamTypeCapabilities.Contains(11);
            case StreamTypesV2.TestStreamSlave: // = 12

                    return uiGetStreamTypeCapabilities.Contains(12);
            case StreamTypesV2.Asha: // = 1

                    return uiGetStreamTypeCapabilities.Contains(1);
            case StreamTypesV2.MicUpstream: // = 8

                    return uiGetStreamTypeCapabilities.Contains(8);
            // LeAudio tests 16, a code no StreamTypes member uses; with a set of {7, 16}, both Lea
            // and LeAudio are true.
            case StreamTypesV2.LeAudio: // = 16

                    return uiGetStreamTypeCapabilities.Contains(16);

            }
            // Values with no case are reported unsupported here without the set being read.
            return false;
        }

        /// <summary>
        /// Fetches the stream type set and tests the value with the synchronous overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this StreamTypesV2 e, IUiGetStreamTypeCapabilitiesV1Command capsCommand)
        {
            // An exception from GetStreamTypeCapabilitiesAsync surfaces at the caller's await.
            var capabilities = await capsCommand.GetStreamTypeCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the fourteen listed stream types.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given ui control object id is supported on the current device based on
        /// past communications with the device.  The supported ui control object ids are only valid after a successful call to 
        /// IUiGetUiControlObjectIdCapabilitiesV1Command.GetUiControlObjectIdCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="uiGetUiControlObjectIdCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given ui control object id is supported on the current device.</returns>

        public static bool IsSupported(this UiControlObjectIds e, ISet<int> uiGetUiControlObjectIdCapabilities)
        {
            // Maps UI control objects to codes 0 through 23 of the UI control object set, each
            // used once, with AccessoryStreamingVolume at 0 and Streaming2Control at 23.
            switch (e)
            {
            case UiControlObjectIds.MemoryControl: // = 9

                    return uiGetUiControlObjectIdCapabilities.Contains(9);
            case UiControlObjectIds.MicrophoneVolume: // = 10

                    return uiGetUiControlObjectIdCapabilities.Contains(10);
            case UiControlObjectIds.TinnitusVolume: // = 16

                    return uiGetUiControlObjectIdCapabilities.Contains(16);
            case UiControlObjectIds.AccessoryStreamingVolume: // = 0

                    return uiGetUiControlObjectIdCapabilities.Contains(0);
            case UiControlObjectIds.Balance: // = 3

                    return uiGetUiControlObjectIdCapabilities.Contains(3);
            case UiControlObjectIds.StreamingControl: // = 15

                    return uiGetUiControlObjectIdCapabilities.Contains(15);
            case UiControlObjectIds.PowerControl: // = 12

                    return uiGetUiControlObjectIdCapabilities.Contains(12);
            case UiControlObjectIds.SelfCheckControl: // = 14

                    return uiGetUiControlObjectIdCapabilities.Contains(14);
            case UiControlObjectIds.PvaControl: // = 13

                    return uiGetUiControlObjectIdCapabilities.Contains(13);
            case UiControlObjectIds.GassVolume: // = 7

                    return uiGetUiControlObjectIdCapabilities.Contains(7);
            case UiControlObjectIds.AdaptiveTuningControl: // = 1

                    return uiGetUiControlObjectIdCapabilities.Contains(1);
            // The equalizer controls test 4, 5 and 6 and the streaming equalizer controls 18, 19
            // and 20; with a set of {4, 5, 6}, only the first three are true.
            case UiControlObjectIds.EqualizerBassControl: // = 4

                    return uiGetUiControlObjectIdCapabilities.Contains(4);
            case UiControlObjectIds.EqualizerMiddleControl: // = 5

                    return uiGetUiControlObjectIdCapabilities.Contains(5);
            case UiControlObjectIds.EqualizerTrebleControl: // = 6

                    return uiGetUiControlObjectIdCapabilities.Contains(6);
            case UiControlObjectIds.AshaStreamingVolume: // = 2

                    return uiGetUiControlObjectIdCapabilities.Contains(2);
            case UiControlObjectIds.LeaStreamingVolume: // = 8

                    return uiGetUiControlObjectIdCapabilities.Contains(8);
            case UiControlObjectIds.NoiseReductionControl: // = 11

                    return uiGetUiControlObjectIdCapabilities.Contains(11);
            case UiControlObjectIds.WindReductionControl: // = 17

                    return uiGetUiControlObjectIdCapabilities.Contains(17);
            case UiControlObjectIds.StreamingEqualizerBassControl: // = 18

                    return uiGetUiControlObjectIdCapabilities.Contains(18);
            case UiControlObjectIds.StreamingEqualizerMiddleControl: // = 19

                    return uiGetUiControlObjectIdCapabilities.Contains(19);
            case UiControlObjectIds.StreamingEqualizerTrebleControl: // = 20

                    return uiGetUiControlObjectIdCapabilities.Contains(20);
            case UiControlObjectIds.IsoStreamingVolume: // = 21

                    return uiGetUiControlObjectIdCapabilities.Contains(21);
            case UiControlObjectIds.LeAudioStreamingVolume: // = 22

                    return uiGetUiControlObjectIdCapabilities.Contains(22);
            case UiControlObjectIds.Streaming2Control: // = 23

                    return uiGetUiControlObjectIdCapabilities.Contains(23);

            }
            // Control object values without a case return false here; the set is not read.
            return false;
        }

        /// <summary>
        /// Fetches the UI control object set and tests the value; each call awaits the command
        /// again.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this UiControlObjectIds e, IUiGetUiControlObjectIdCapabilitiesV1Command capsCommand)
        {
            // A failing command faults this task; the continuation does not return to the caller's
            // context.
            var capabilities = await capsCommand.GetUiControlObjectIdCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the twenty-four listed control objects.
            return e.IsSupported(capabilities);
        }

        /// <summary>
        /// Determines if a given visible indicator feature is supported on the current device based on
        /// past communications with the device.  The supported visible indicator features are only valid after a successful call to 
        /// ISysGetVisibleIndicatorFeatureCapabilitiesV1Command.GetVisibleIndicatorFeatureCapabilitiesAsync().
         /// </summary>
        /// <param name="e">The value to test.</param>
        /// <param name="sysGetVisibleIndicatorFeatureCapabilities">The set of capabilities obtained from the device.</param>
        /// <returns>True if the given visible indicator feature is supported on the current device.</returns>

        public static bool IsSupported(this VisibleIndicatorFeatures e, ISet<int> sysGetVisibleIndicatorFeatureCapabilities)
        {
            // Maps visible indicator features to codes 0 through 9 of the visible indicator
            // feature set, in code order.
            switch (e)
            {
            // None tests 0 and is false for an empty set; it is not a default that always passes.
            case VisibleIndicatorFeatures.None: // = 0

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(0);
            case VisibleIndicatorFeatures.PowerOff: // = 1

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(1);
            case VisibleIndicatorFeatures.FindMyHearingAid: // = 2

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(2);
            case VisibleIndicatorFeatures.DfuSuccess: // = 3

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(3);
            case VisibleIndicatorFeatures.BleBondSuccess: // = 4

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(4);
            case VisibleIndicatorFeatures.PowerOn: // = 5

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(5);
            case VisibleIndicatorFeatures.ChargingActive: // = 6

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(6);
            case VisibleIndicatorFeatures.ChargingCompleted: // = 7

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(7);
            // With a set of {6, 7}, ChargingActive and ChargingCompleted are true and
            // ChargingFault, testing 8, is false.
            case VisibleIndicatorFeatures.ChargingFault: // = 8

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(8);
            case VisibleIndicatorFeatures.DockSuccess: // = 9

                    return sysGetVisibleIndicatorFeatureCapabilities.Contains(9);

            }
            // Indicator values with no case are reported unsupported here without the set being
            // read.
            return false;
        }

        /// <summary>
        /// Fetches the visible indicator feature set and tests the value with the synchronous
        /// overload.
        /// </summary>
        public static async Task<bool> IsSupportedAsync(this VisibleIndicatorFeatures e, ISysGetVisibleIndicatorFeatureCapabilitiesV1Command capsCommand)
        {
            // An exception from GetVisibleIndicatorFeatureCapabilitiesAsync is rethrown at the
            // caller's await; ConfigureAwait(false) keeps the continuation off the caller's
            // context.
            var capabilities = await capsCommand.GetVisibleIndicatorFeatureCapabilitiesAsync().ConfigureAwait(false);
            // A null set throws for each of the ten listed indicator features.
            return e.IsSupported(capabilities);
        }

    }
}
