/*
 * Takes the application id from a vendor data dictionary's "Application ID" entry. The factory
 * throws on a null dictionary and returns null when the key is absent, so any instance it creates
 * has that key.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Commands.Implementations {
    public class VendorDataBlockIdentifyCommand : IIdentifyCommand {
        private readonly IDictionary<string, object> _vendorDataBlock;

        private VendorDataBlockIdentifyCommand(IDictionary<string, object> vendorDataBlock) {
            _vendorDataBlock = vendorDataBlock;
        }
        
        public int IdentifyApplicationId() {
            // The entry must be a boxed uint. It is unboxed as uint and then converted to int, and
            // any other boxed type throws InvalidCastException.
            return (int)(uint)_vendorDataBlock["Application ID"];
        }

        public Task<int> IdentifyApplicationIdAsync() {
            return Task.FromResult((int)(uint)_vendorDataBlock["Application ID"]);
        }

        public static VendorDataBlockIdentifyCommand CreateIfSupportedFor(IDictionary<string, object> vendorData) {
            vendorData.ThrowIfNull(nameof(vendorData));
            VendorDataBlockIdentifyCommand identifyCommand = null;
            if (vendorData.ContainsKey("Application ID"))
                identifyCommand = new VendorDataBlockIdentifyCommand(vendorData);

            return identifyCommand;
        }
    }
}
