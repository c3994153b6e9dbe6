using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Converts between Windows SID strings and account names through advapi32.
    /// </summary>
    public class SidTranslator
    {
        public const string SID_EVERYONE = "S-1-1-0";
        public const string SID_LOCALSYSTEM = "S-1-5-18";
        public const string SID_USERS = "S-1-5-32-545";

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool LookupAccountSid([MarshalAs(UnmanagedType.LPTStr)][In]  string systemName,
                                     IntPtr sid,
                                     [MarshalAs(UnmanagedType.LPTStr)][Out] StringBuilder name,
                                     ref int cbName,
                                     StringBuilder referencedDomainName,
                                     ref int cbReferencedDomainName,
                                     out int use);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LookupAccountName(
        [MarshalAs(UnmanagedType.LPTStr)][In]  string systemName,                //lpSystemName
        [MarshalAs(UnmanagedType.LPTStr)][In]  string accountName,               //lpAccountName
        IntPtr sid,                               //Sid
        ref int cbSid,                          //cbSid
        StringBuilder referencedDomainName,     //ReferencedDomainName
        ref int cbReferencedDomainName,          //cbReferencedDomainName
        out int use);                            //peUse

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool ConvertSidToStringSid(
            IntPtr sid,
            [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool ConvertStringSidToSid( //http://msdn.microsoft.com/en-us/library/aa376402(v=vs.85).aspx                
            [In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid,
            ref IntPtr sid);

        public static String EveryoneGroupName
        {
            get
            {
                return GetName(SidTranslator.SID_EVERYONE);
            }
        }

        public static String SystemGroupName
        {
            get
            {
                return GetName(SidTranslator.SID_LOCALSYSTEM);
            }
        }

        public static String UsersGroupName
        {
            get
            {
                return GetName(SidTranslator.SID_USERS);
            }
        }

        /// <summary>
        /// Returns the string SID for an account name. It throws if the name cannot be resolved.
        /// </summary>
        public static String GetSid(String name)
        {
            IntPtr pSID = IntPtr.Zero;      //pointer to binary SID
            String strSID = "";             //stringified SID

            // StringBuilder used when retrieving the name of a domain on which the account name is found. 
            var sbDomainName = new StringBuilder();

            //Holds the count of bytes in pSID.
            int cbSID = 0;
            //Holds the count of chars in strDomainName.
            int cchReferencedDomainName = 0;
            int IRetVal;
            int err;

            // the LookupAccountName may appear to be weird but this is how it is done.
            // http://msdn.microsoft.com/en-us/library/aa379601(VS.85).aspx
            LookupAccountName(null, name, pSID, ref cbSID, sbDomainName, ref cchReferencedDomainName, out IRetVal);
            //if the function fails then get error code
            err = Marshal.GetLastWin32Error();
            // The first call is only a size query: with empty buffers it is expected to fail with
            // 122 and report the sizes needed. Any other error is thrown at once.
            if (err == 122) //ERROR_INSUFFICIENT_BUFFER otherwise sb won't contain the strDomainName
            {
                sbDomainName = new StringBuilder(cchReferencedDomainName); //pre-allocate the buffer to be filled
            }
            else
            {
                throw new Exception(new Win32Exception(err).Message);
            }
            // The SID buffer is unmanaged memory and must be freed on every exit path below.
            pSID = Marshal.AllocHGlobal(cbSID); //pre-allocate the buffer to be filled
            if (!LookupAccountName(null,                 //system name is null
                                    name,      //account name
                                    pSID,                 //the pSID allocated
                                    ref cbSID,            //size of pSID buffer
                                    sbDomainName,  //buffer to hold domain name
                                    ref cchReferencedDomainName, //size of domain name buffer
                                    out IRetVal))         //the SID_NAME_USE we are looking for
            {
                //if the function fails then get error code
                err = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(pSID); //release GlobalALLOC'ed memory
                throw new Exception(new Win32Exception(err).Message);
            }

            //If the function succeeds, the return value is true.
            if (!ConvertSidToStringSid(pSID, ref strSID))
            {
                //if the function fails then get error code
                err = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(pSID); //release GlobalALLOC'ed memory
                throw new Exception(new Win32Exception(err).Message);
            }

            Marshal.FreeHGlobal(pSID); //release GlobalALLOC'ed memory
            return strSID;
            //http://msdn.microsoft.com/en-us/library/aa379179(VS.85).aspx
            //http://www.pinvoke.net/default.aspx/advapi32.convertsidtostringsidw
            //http://msdn.microsoft.com/en-us/library/aa379161(VS.85).aspx
        }
        /// <summary>
        /// Resolves a SID string to "account\domain" text. The well-known SIDs above give names in
        /// the system's language.
        /// </summary>
        public static String GetName(string sid)
        {
            IntPtr pSID = IntPtr.Zero;      //pointer to binary SID

            var sbAccountName = new StringBuilder();

            var sbDomainName = new StringBuilder();

            int cchAccountName = 0;

            int cchDomainName = 0;

            //Specifies the account type of the SID. 
            int IRetVal;

            int err;

            // ConvertStringSidToSid allocates the binary SID that pSID points to.
            if (!ConvertStringSidToSid(sid, ref pSID))
            {
                err = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(pSID); //release GlobalALLOC'ed memory
                throw new Exception(new Win32Exception(err).Message);
            }
            // Size query: its failure is ignored and only the returned character counts are used
            // to size the buffers.
            LookupAccountSid(null, pSID, sbDomainName, ref cchDomainName, sbAccountName, ref cchAccountName, out IRetVal);
            sbAccountName = new StringBuilder(cchAccountName);
            sbDomainName = new StringBuilder(cchDomainName);
            // The domain buffer is passed in the name slot and the account buffer in the domain
            // slot. The return line below therefore puts sbAccountName first.
            if (!LookupAccountSid(null, pSID, sbDomainName, ref cchDomainName, sbAccountName, ref cchAccountName, out IRetVal))
            {
                err = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(pSID); //release GlobalALLOC'ed memory
                throw new Exception(new Win32Exception(err).Message);
            }
            Marshal.FreeHGlobal(pSID); //release GlobalALLOC'ed memory

            return sbAccountName.ToString() + @"\" + sbDomainName.ToString();
        }
    }
}
