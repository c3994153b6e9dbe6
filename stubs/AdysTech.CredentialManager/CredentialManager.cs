// Stand-in for the outside AdysTech.CredentialManager package (not served): the members the cloud
// authentication service (part 023) calls to keep its refresh token. Written from its callers: it
// reads, writes and deletes generic credentials in the Windows credential store through advapi32's
// CredReadW, CredWriteW and CredDeleteW (a host on Windows; elsewhere the calls fail: nothing is
// read, and a write throws).
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace AdysTech.CredentialManager
{
    public enum CredentialType : uint
    {
        Generic = 1,
        Windows = 2,
    }

    public enum Persistance : uint
    {
        Session = 1,
        LocalMachine = 2,
        Enterprise = 3,
    }

    public interface ICredential
    {
        string TargetName { get; set; }
        string UserName { get; set; }
        string CredentialBlob { get; set; }
        CredentialType Type { get; set; }
        Persistance Persistance { get; set; }
        bool SaveCredential(bool AllowBlankPassword = false);
    }

    internal class Credential : ICredential
    {
        public string TargetName { get; set; }
        public string UserName { get; set; }
        public string CredentialBlob { get; set; }
        public CredentialType Type { get; set; } = CredentialType.Generic;
        public Persistance Persistance { get; set; } = Persistance.Session;

        public bool SaveCredential(bool AllowBlankPassword = false)
        {
            if (string.IsNullOrEmpty(CredentialBlob) && !AllowBlankPassword)
            {
                throw new ArgumentNullException(nameof(CredentialBlob), "Password can't be empty");
            }

            byte[] blob = Encoding.Unicode.GetBytes(CredentialBlob ?? string.Empty);
            IntPtr blobPointer = Marshal.AllocHGlobal(Math.Max(blob.Length, 1));
            try
            {
                Marshal.Copy(blob, 0, blobPointer, blob.Length);
                var native = new NativeMethods.CREDENTIAL
                {
                    Type = (uint)Type,
                    TargetName = TargetName,
                    UserName = UserName,
                    CredentialBlob = blobPointer,
                    CredentialBlobSize = (uint)blob.Length,
                    Persist = (uint)Persistance,
                };
                if (!NativeMethods.CredWrite(ref native, 0))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(blobPointer);
            }
        }
    }

    public static class CredentialManager
    {
        /// <summary>Reads a stored credential; null when none is stored under the target.</summary>
        public static NetworkCredential GetCredentials(string Target, CredentialType type = CredentialType.Generic)
        {
            IntPtr pointer;
            try
            {
                if (!NativeMethods.CredRead(Target, (uint)type, 0, out pointer))
                {
                    return null;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return null;
            }

            try
            {
                var native = Marshal.PtrToStructure<NativeMethods.CREDENTIAL>(pointer);
                string password = native.CredentialBlobSize == 0
                    ? string.Empty
                    : Marshal.PtrToStringUni(native.CredentialBlob, (int)native.CredentialBlobSize / 2);
                return new NetworkCredential(native.UserName, password);
            }
            finally
            {
                NativeMethods.CredFree(pointer);
            }
        }

        /// <summary>Deletes the credential stored under the target.</summary>
        public static bool RemoveCredentials(string Target, CredentialType type = CredentialType.Generic)
        {
            if (!NativeMethods.CredDelete(Target, (uint)type, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return true;
        }

        public static ICredential ToICredential(this NetworkCredential cred)
        {
            if (cred == null)
            {
                return null;
            }

            return new Credential { UserName = cred.UserName, CredentialBlob = cred.Password };
        }
    }

    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CREDENTIAL
        {
            public uint Flags;
            public uint Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredRead(string target, uint type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool CredDelete(string target, uint type, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern void CredFree([In] IntPtr cred);
    }
}
