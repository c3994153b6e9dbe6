namespace PRINOZO.FCP.Programmers.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers.Connection.Gatt;

    using static PRINOZO.FCP.Programmers.Connection.Gatt.Uuid;

    public static class ZenrovioBleUuids
    {
        /// <summary>
        /// Private mutable list exposed only as a read-only view, so callers cannot change the
        /// shared bytes.
        /// </summary>
        private static readonly List<byte> _zenrovioManufacturerDataAdvertisementValue = new List<byte>
        {
            (byte)0xBA, 0x00
        };

        public static readonly Uuid PiccoloServiceUuid = ParseFromHexString("be3a3f90-4993-7da3-824e-47ff717ff5a0", '-');

        /// <summary>
        /// This service is a 96-bit UUID subset of the BTLE 128-bit UUID.
        /// 896CXXXX-D4EA-11E1-AF3E-58B035FEA743
        /// </summary>
        public static readonly Uuid ShipServiceUuid = ParseFromHexString("896c9518-d4ea-11e1-af45-58b035fea743", '-');

        // This profile naming is very confusing. We'll treat this one as a discovery service and not the base.
        public static readonly Uuid HearingDeviceDiscoveryService = ShipServiceUuid;

        /// <summary>
        /// Named ACellScatternet_ServiceUuid in excel sheet.
        /// </summary>
        public static readonly Uuid ScatternetServiceUuid = ParseFromHexString("544709DA-D711-11E4-B9D6-1681E6B88EC1", '-');

        /// <summary>
        /// Short forms such as "1800" are passed to the same parser as full 128-bit strings; the
        /// '-' argument is the separator given for the dashed forms.
        /// </summary>
        public static readonly Uuid GenericAccessServiceUuid = ParseFromHexString("1800", '-');

        public static readonly Uuid DeviceInformationServiceUuid = ParseFromHexString("180A", '-');

        public static readonly Uuid PrimaryServiceDeclarationAttributeType = ParseFromHexString("2800", '-');

        public static readonly Uuid BluetoothBaseUuid = ParseFromHexString("00000000-0000-1000-8000-00805F9B34FB", '-');

        /// <summary>
        /// Maps to GATT profile service.
        ///  0x1801
        /// When running on a Pixel3A this service disappears once OTA is triggered.
        /// </summary>
        public static readonly Uuid GenericAttributeProfileService = ParseFromHexString("1801", '-');

        public static readonly Uuid ZenrovioRemoteControlServiceOneUuid = ParseFromHexString("5446E83A-D711-11E4-B9D6-1681E6B88EC1", '-');

        public static readonly Uuid ZenrovioRemoteControlServiceTwoUuid = ParseFromHexString("5446A83A-D711-11E4-B9D6-1681E6B88EC1", '-');

        public static readonly Uuid ZenrovioAudioStreamerAccessoryServiceUuid = ParseFromHexString("5446E254-D711-11E4-B9D6-1681E6B88EC1", '-');

        /// <summary>
        /// Named ACellStream_ServiceUuid in excel sheet.
        /// </summary>
        public static readonly Uuid ZenrovioAudioStreamServiceUuid = ParseFromHexString("d0b6dc42-03c8-457a-a347-ade8d1c4e98d", '-');

        // E2E = Ear to Ear
        // Named Ear_2_Ear in excel sheet.
        public static readonly Uuid ZenrovioE2eServiceUuid = ParseFromHexString("5446EC0E-D711-11E4-B9D6-1681E6B88EC1", '-');

        /// <summary>
        /// Named ASHA_ServiceUuid in excel sheet.
        /// Audio Streaming for Hearing Aids
        /// </summary>
        public static readonly Uuid AudioStreamingForHearingAidServiceUuid = ParseFromHexString("FDF0", '-');

        public static readonly Uuid AppleHearingAidServiceUuid = ParseFromHexString("7D74F4BD-C74A-4431-862C-CCE884371592", '-');

        public static readonly Uuid AppleAuthenticationServiceUuid = ParseFromHexString("8341F2B4-C013-4F04-8197-C4CDB42E26DC", '-');

        public static readonly Uuid PublishedAudioCapabilitiesServiceUuid = ParseFromHexString("1850", '-');

        public static readonly Uuid AudioStreamControlServiceUuid = ParseFromHexString("184E", '-');

        public static readonly Uuid BroadcastGallaViaServiceUuid = ParseFromHexString("184F", '-');

        public static readonly Uuid CoordinatedSetIdentificationServiceUuid = ParseFromHexString("1846", '-');

        public static readonly Uuid CommonAudioServiceUuid = ParseFromHexString("1853", '-');

        public static readonly Uuid VolumeControlServiceUuid = ParseFromHexString("1844", '-');

        public static readonly Uuid AudioInputControlServiceUuid = ParseFromHexString("1843", '-');

        public static readonly Uuid MicrophoneControlServiceUuid = ParseFromHexString("184D", '-');

        public static readonly Uuid ImmediateAlertServiceUuid = ParseFromHexString("1802", '-');

        public static readonly Uuid HearingAccessServiceUuid = ParseFromHexString("1854", '-');

        #region Characteristic UUIDs

        // Keep these in look-up order. If changing, double check other similar lists in this file.
        [GattCharacteristicName("Piccolo Access Point #1 (Primary)")]
        public static readonly Uuid PiccoloAccessPoint1CharacteristicUuid = ParseFromHexString("37a691f4-7686-4280-caca-fba8b44b9360", '-');

        [GattCharacteristicName("Piccolo Access Point #2 (Secondary)")]
        public static readonly Uuid PiccoloAccessPoint2CharacteristicUuid = ParseFromHexString("aeadb810-ef1f-0a9c-6648-90b7fec27341", '-');

        [GattCharacteristicName("Piccolo Access Point #3 (Engage)")]
        public static readonly Uuid PiccoloAccessPoint3CharacteristicUuid = ParseFromHexString("a287a5f9-0fa3-bc84-2a41-c9da6d85bd4e", '-');

        [GattCharacteristicName("Piccolo Access Point #4 (Balance Builder)")]
        public static readonly Uuid PiccoloAccessPoint4CharacteristicUuid = ParseFromHexString("74d72339-ac2e-2db5-b84f-ec01d65d70a4", '-');

        [GattCharacteristicName("Piccolo Access Point #5 (Brain Assist)")]
        public static readonly Uuid PiccoloAccessPoint5CharacteristicUuid = ParseFromHexString("595fbe14-720a-1bb0-654c-c6a8ef2ffdad", '-');

        [GattCharacteristicName("Piccolo Access Point #6 (Reserved)")]
        public static readonly Uuid PiccoloAccessPoint6CharacteristicUuid = ParseFromHexString("c287ead8-de5e-399b-7140-d0768b67613e", '-');

        [GattCharacteristicName("Piccolo Access Point #7 (Reserved)")]
        public static readonly Uuid PiccoloAccessPoint7CharacteristicUuid = ParseFromHexString("d6150c89-0b59-8b8e-6d40-e2f3f0f4febb", '-');

        [GattCharacteristicName("Hearing Aid Version")]
        public static readonly Uuid HearingAidVersionCharacteristicUuid = ParseFromHexString("896c96ee-d4ea-11e1-af46-58b035fea743", '-');

        [GattCharacteristicName("Hearing Aid Battery Level")]
        public static readonly Uuid HearingAidBatteryLevelCharacteristicUuid = ParseFromHexString("60fb6208-9b02-468e-aba8-b702dd6f543a", '-');

        [GattCharacteristicName("Hearing Aid Legacy Battery Level")]
        public static readonly Uuid HearingAidLegacyBatteryLevelCharacteristicUuid = ParseFromHexString("896c9720-d4ea-11e1-af47-58b035fea743", '-');

        [GattCharacteristicName("Hearing Aid Info")]
        public static readonly Uuid HearingAidInfoCharacteristicUuid = ParseFromHexString("896c98ba-d4ea-11e1-af52-58b035fea743", '-');

        [GattCharacteristicName("SSI Short Next")]
        public static readonly Uuid SsiShortNextCharacteristicUuid = ParseFromHexString("896C97B6-D4EA-11E1-AF4B-58B035FEA743", '-');

        [GattCharacteristicName("SSI Short Last")]
        public static readonly Uuid SsiShortLastCharacteristicUuid = ParseFromHexString("896C97DE-D4EA-11E1-AF4C-58B035FEA743", '-');

        [GattCharacteristicName("SSI Long Next")]
        public static readonly Uuid SsiLongNextCharacteristicUuid = ParseFromHexString("5446e255-d711-11e4-b9d6-1681e6b88ec1", '-');

        [GattCharacteristicName("SSI Long Last")]
        public static readonly Uuid SsiLongLastCharacteristicUuid = ParseFromHexString("5446e448-d711-11e4-b9d6-1681e6b88ec1", '-');

        /// <summary>
        /// From here to the end of the region the fields are not readonly, so they can be
        /// reassigned. The name map is built once from the values present at first lookup, and
        /// later changes are not reflected in it.
        /// </summary>
        [GattCharacteristicName("Scatternet Enable")]
        public static Uuid ScatternetEnableCharacteristicUuid = ParseFromHexString("54470ADB-D711-11E4-B9D6-1681E6B88EC1", '-');

        [GattCharacteristicName("Enhanced Scatternet Enable")]
        public static Uuid EnhancedScatternetEnableCharacteristicUuid = ParseFromHexString("4be345bd-b10c-4b5e-98f6-a662a89f1c54", '-');

        [GattCharacteristicName("Enhanced Scatternet Enable Version")]
        public static Uuid EnhancedScatternetEnableVersionCharacteristic = ParseFromHexString("4b9740d5-acac-466c-8413-e24b7f18a116", '-');

        [GattCharacteristicName("SSI Long Next Packet Length Descriptor")]
        public static Uuid SsiLongNextPacketLengthDescriptorUuid = ParseFromHexString("777C6825-6F3F-638C-E54E-C3AE6A39A141", '-');

        /// <summary>
        /// Written without dashes, unlike the other entries, and still parsed with the '-'
        /// separator.
        /// </summary>
        [GattCharacteristicName("Ezairo Version Numbers")]
        public static Uuid EzairoVersionNumbersUuid = ParseFromHexString("896c9824d4ea11e1af4e58b035fea743", '-');

        [GattCharacteristicName("Side")]
        public static Uuid SideGattCharacteristicUuid = ParseFromHexString("896c990a-d4ea-11e1-af54-58b035fea743", '-');

        /// <summary>
        /// Same identifier as HearingAidVersionCharacteristicUuid, so that identifier maps to both
        /// names, in field order.
        /// </summary>
        [GattCharacteristicName("Version Numbers")]
        public static Uuid VersionNumbersUuid = ParseFromHexString("896c96ee-d4ea-11e1-af46-58b035fea743", '-');

        [GattCharacteristicName("SHIP Available Memory Bitmask")]
        public static Uuid ShipAvailableMemoryBitmaskUuid = ParseFromHexString("896c9978-d4ea-11e1-af57-58b035fea743", '-');

        [GattCharacteristicName("Volume Level Command")]
        public static Uuid GattVolumeLevelCommandUuid = ParseFromHexString("896c9748-d4ea-11e1-af48-58b035fea743", '-');

        [GattCharacteristicName("Hearing Aid ID")]
        public static Uuid HearingAidIdGattCharacteristicUuid = ParseFromHexString("896c9932-d4ea-11e1-af55-58b035fea743", '-');

        [GattCharacteristicName("Other Hearing Aid ID")]
        public static Uuid OtherHearingAidIdGattCharacteristicUuid = ParseFromHexString("896c9950-d4ea-11e1-af56-58b035fea743", '-');

        [GattCharacteristicName("NFMI Device ID")]
        public static Uuid NfmiDeviceIdGattCharacteristicUuid = ParseFromHexString("AD99DA75-A7D9-4162-A4F0-6D54ADBEC7C5", '-');

        [GattCharacteristicName("Opposite Side NFMI Device ID")]
        public static Uuid OppositeSideNfmiDeviceIdGattCharacteristicUuid = ParseFromHexString("9F5DBC59-6FC9-438B-BA0D-C168FEA9C0ED", '-');

        [GattCharacteristicName("WiCROS Device Type")]
        public static Uuid WiCrosDeviceTypeGattCharacteristicUuid = ParseFromHexString("0B2BE3D9-BA60-429F-B61A-E9B564167C97", '-');

        [GattCharacteristicName("Device Configuration")]
        public static Uuid DeviceConfigurationGattCharacteristicUuid = ParseFromHexString("57d682ff-60e2-46e8-baf9-d963415ac3c3", '-');

        [GattCharacteristicName("Device Name")]
        public static Uuid DeviceNameGattCharacteristicUuid = ParseFromHexString("2A00", '-');

        [GattCharacteristicName("Hardware Revision")]
        public static Uuid HardwareRevisionGattCharacteristicUuid = ParseFromHexString("2A27", '-');
        #endregion Characteristic UUIDs

        /// <remarks>
        /// BTLE 2.0 defines a large set of descriptor UUIDs under GATT profile.
        /// See BTLE 2.0 spec.
        /// Keep in lookup order.
        /// </remarks>
        [GattCharacteristicName("Characteristic Declaration")]
        public static readonly Uuid CharacteristicDeclarationAttributeType = ParseFromHexString("2803", '-');

        [GattCharacteristicName("Client Characteristic Configuration Descriptor (CCCD)")]
        public static readonly Uuid ClientCharacteristicConfigurationDescriptorType = ParseFromHexString("2902", '-');

        /// <summary>
        /// Returns the backing list through a read-only interface; a caller could still cast it
        /// back to List&lt;byte&gt;.
        /// </summary>
        public static IReadOnlyList<byte> ZenrovioManufacturerDataAdvertisementValue => _zenrovioManufacturerDataAdvertisementValue;

        /// <summary>
        /// Filled on first use through CharacteristicUuidToNamesMap; do not read this field
        /// directly.
        /// </summary>
        private static IReadOnlyDictionary<Uuid, IReadOnlyList<string>> _characteristicUuidToNamesMap;

        /// <summary>
        /// Builds (once) a UUID to name map. Some Uuids have multiple names, so
        /// the dictionary values are lists.
        /// </summary>
        private static IReadOnlyDictionary<Uuid, IReadOnlyList<string>> CharacteristicUuidToNamesMap =>
            ThreadSafe.LazyInit(ref _characteristicUuidToNamesMap, BuildCharacteristicNameDictionary);

        /// <summary>
        /// Collects every public static Uuid field that carries a GattCharacteristicNameAttribute,
        /// including the non-readonly ones. Fields without the attribute, such as the service
        /// identifiers, never appear in the map.
        /// </summary>
        private static IReadOnlyDictionary<Uuid, IReadOnlyList<string>> BuildCharacteristicNameDictionary()
        {
            var map = new Dictionary<Uuid, List<string>>();

            // iterate over the Uuid fields of this class, finding ones with a characteristic name attribute
            foreach (var uuidField in typeof(ZenrovioBleUuids).GetFields(BindingFlags.Public|BindingFlags.Static)
                                                             .Where(x => x.FieldType == typeof(Uuid)))
            {
                // look for the attribute and add it to the map
                var charNameAttr = uuidField.GetCustomAttribute<GattCharacteristicNameAttribute>();
                if (charNameAttr != null)
                {
                    // Static fields are read with a null target. A null value is skipped, so an
                    // unset field adds no entry.
                    var uuid = (Uuid)uuidField.GetValue(null);
                    if (uuid != null)
                    {
                        // Identifiers that occur more than once build up one list, so a single
                        // lookup returns every name for that identifier instead of overwriting
                        // earlier ones.
                        if (!map.TryGetValue(uuid, out var names))
                        {
                            names = new List<string>();
                            map[uuid] = names;
                        }

                        // The order of the names follows the order in which reflection returns the
                        // fields. That order is not guaranteed to be declaration order, so the
                        // "lookup order" note at the top of the region cannot be relied on here.
                        names.Add(charNameAttr.Name);
                    }
                }
            }

            // take the map we have built and copy it to a read-only dictionary
            var dict = map.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<string>) kvp.Value.AsReadOnly());
            // Each list is wrapped with AsReadOnly, so callers cannot add names to the shared
            // cache.
            return dict;
        }

        /// <summary>
        /// Gets the names of the characteristic
        /// </summary>
        /// <param name="characteristicUuid">The UUID of the requested characteristic</param>
        /// <param name="characteristicNames">On return, the name, if found. Null otherwise.</param>
        /// <returns>True if name(s) were found.</returns>
        /// <remarks>
        /// Names are strings. Uuids frequently have multiple names. For example, the uuid
        /// "1802" is used by both Tsunami and Viterbi devices with one having the name "Flash DFU"
        /// and the other "Set Host Time". Thus the names will be zero or more strings returned in
        /// a list.
        /// </remarks>
        public static bool TryGetCharacteristicNames(Uuid characteristicUuid, out IReadOnlyList<string> characteristicNames)
        {
            // A null identifier returns false instead of throwing; only the Get methods throw on
            // null.
            if (characteristicUuid == null)
            {
                characteristicNames = null;
                return false;
            }

            // Every list in the map holds at least one name, so a true result never comes with an
            // empty list.
            return CharacteristicUuidToNamesMap.TryGetValue(characteristicUuid, out characteristicNames);
        }

        /// <summary>
        /// Gets the names of the characteristic
        /// </summary>
        /// <param name="uuidString">The UUID string of the requested characteristic</param>
        /// <param name="characteristicNames">On return, the name, if found. Null otherwise.</param>
        /// <returns>True if name(s) were found.</returns>
        /// <remarks>
        /// Names are strings. Uuids frequently have multiple names. For example, the uuid
        /// "1802" is used by both Tsunami and Viterbi devices with one having the name "Flash DFU"
        /// and the other "Set Host Time". Thus the names will be zero or more strings returned in
        /// a list.
        /// </remarks>
        public static bool TryGetCharacteristicNames(string uuidString, out IReadOnlyList<string> characteristicNames)
        {
            // Set up front so that every false return leaves the out value null.
            characteristicNames = null;
            if (string.IsNullOrWhiteSpace(uuidString))
            {
                return false;
            }

            // Text that cannot be parsed as a Uuid is treated the same as an identifier with no
            // names: false, not an exception.
            if (!TryParse(uuidString, out var uuid))
            {
                return false;
            }

            return TryGetCharacteristicNames(uuid, out characteristicNames);
        }

        /// <summary>
        /// Gets the names of the characteristic.
        /// </summary>
        /// <param name="characteristicUuid">The UUID of the requested characteristic.</param>
        /// <returns>The lookup names. If not found, empty.</returns>
        /// <remarks>
        /// Names are strings. Uuids frequently have multiple names. For example, the uuid
        /// "1802" is used by both Tsunami and Viterbi devices with one having the name "Flash DFU"
        /// and the other "Set Host Time". Thus the names will be zero or more strings returned in
        /// a list.
        /// </remarks>
        public static IReadOnlyList<string> GetCharacteristicNames(Uuid characteristicUuid)
        {
            // Unlike the Try overload, null throws here instead of quietly returning an empty
            // list.
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            if (TryGetCharacteristicNames(characteristicUuid, out var names))
            {
                return names;
            }

            // A miss returns one shared empty array instead of null, so callers can enumerate the
            // result without a null check.
            return Array.Empty<string>();
        }

        /// <summary>
        /// Gets the names of the characteristic.
        /// </summary>
        /// <param name="uuidString">The UUID of the requested characteristic.</param>
        /// <returns>The lookup names. If not found, empty.</returns>
        /// <remarks>
        /// Names are strings. Uuids frequently have multiple names. For example, the uuid
        /// "1802" is used by both Tsunami and Viterbi devices with one having the name "Flash DFU"
        /// and the other "Set Host Time". Thus the names will be zero or more strings returned in
        /// a list.
        /// </remarks>
        public static IReadOnlyList<string> GetCharacteristicNames(string uuidString)
        {
            // Null or empty text throws. Whitespace or unparsable text passes this check and comes
            // back as an empty list.
            uuidString.ThrowIfNullOrEmpty(nameof(uuidString));
            if (TryGetCharacteristicNames(uuidString, out var names))
            {
                return names;
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Gets the names of the characteristic, or if none registered, the UUID.
        /// </summary>
        /// <param name="characteristicUuid">The UUID of the requested characteristic.</param>
        /// <returns>The lookup names. If not found, contains only the uuid string.</returns>
        /// <remarks>
        /// Names are strings. Uuids frequently have multiple names. For example, the uuid
        /// "1802" is used by both Tsunami and Viterbi devices with one having the name "Flash DFU"
        /// and the other "Set Host Time". Thus the names will be zero or more strings returned in
        /// a list.
        /// </remarks>
        public static IReadOnlyList<string> GetCharacteristicNamesOrUuid(Uuid characteristicUuid)
        {
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            // The Count check guards against an empty list; the map as built never holds one, so
            // in practice a found identifier always returns its names.
            if (TryGetCharacteristicNames(characteristicUuid, out var nameList) && nameList.Count > 0)
            {
                return nameList;
            }

            // The fallback is the Uuid's own ToString form, which may be formatted differently
            // from the text a caller started with.
            return new List<string> { characteristicUuid.ToString() }.AsReadOnly();
        }

        /// <summary>
        /// Gets the names of the characteristic, or if none registered, the UUID.
        /// </summary>
        /// <param name="uuidString">The UUID of the requested characteristic.</param>
        /// <returns>The lookup names. If not found, contains only the provided string.</returns>
        /// <remarks>
        /// Names are strings. Uuids frequently have multiple names. For example, the uuid
        /// "1802" is used by both Tsunami and Viterbi devices with one having the name "Flash DFU"
        /// and the other "Set Host Time". Thus the names will be zero or more strings returned in
        /// a list.
        /// </remarks>
        public static IReadOnlyList<string> GetCharacteristicNamesOrUuid(string uuidString)
        {
            uuidString.ThrowIfNullOrEmpty(nameof(uuidString));
            if (TryGetCharacteristicNames(uuidString, out var nameList) && nameList.Count > 0)
            {
                return nameList;
            }

            // Returns the caller's text exactly as given, so unparsable or whitespace-only input
            // shows up as itself. For example, "xyz" returns a list holding only "xyz".
            return new List<string> { uuidString }.AsReadOnly();
        }
    }
}
