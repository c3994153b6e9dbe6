/*
 * Flattens a programmer's BLE identity into a storable row holding its address in SQLite form and
 * a copy of its identity resolving key, with a parameterless constructor for filling rows through
 * setters.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace ProFit.Framework.Communications.BleBondManagement.Data.SQLite
{
    public class SQLiteProgrammerDataRecord
    {
        /// <summary>
        /// 64 bit BlueTooth hardware address.
        /// </summary>
        public long IdentityAddress { get; set; }
        public byte[] IdentityResolvingKey { get; set; }

        public SQLiteProgrammerDataRecord() { }

        /// <summary>
        /// Throws when the identity or its address is missing; a missing identity resolving key
        /// passes through the null-conditional copy and is stored as null.
        /// </summary>
        public SQLiteProgrammerDataRecord(IBleDeviceIdentity programmerIdentity)
        {
            programmerIdentity.ThrowIfNull(nameof(programmerIdentity));
            programmerIdentity.IdentityAddress.ThrowIfHasNoValue(nameof(programmerIdentity.IdentityAddress));
            this.IdentityAddress = programmerIdentity.IdentityAddress.Value.ToSQLiteIdentityAddress();
            this.IdentityResolvingKey = programmerIdentity.IdentityResolvingKey?.ToArray();
        }
    }
}
