// Stand-in for the outside Simple MAPI wrapper (namespace Win32Mapi) that the log-file dialogs use
// to hand a mail with an attachment to the user's mail program. Written from its callers: it
// collects recipients and attachments and sends through MAPISendMail of the system's MAPI32.dll
// (a host on Windows; elsewhere the call fails and Send reports the failure).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Win32Mapi
{
    public class Mapi
    {
        private const int MAPI_DIALOG = 0x8;
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_TO = 1;
        private const int MAPI_CC = 2;

        private readonly List<MapiRecipDesc> _recipients = new List<MapiRecipDesc>();
        private readonly List<string> _attachments = new List<string>();

        public void Reset()
        {
            _recipients.Clear();
            _attachments.Clear();
        }

        public void AddRecip(string address, string name, bool cc)
        {
            _recipients.Add(new MapiRecipDesc
            {
                RecipClass = cc ? MAPI_CC : MAPI_TO,
                Name = name ?? address,
                Address = string.IsNullOrEmpty(address) ? null : "SMTP:" + address
            });
        }

        public void Attach(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>
        /// Shows the mail program's send dialog with the message; 0 on success, else the MAPI error
        /// (or -1 when MAPI can't be called).
        /// </summary>
        public int Send(string subject, string body)
        {
            var recipientSize = Marshal.SizeOf<MapiRecipDesc>();
            var fileSize = Marshal.SizeOf<MapiFileDesc>();
            var recipients = Marshal.AllocHGlobal(recipientSize * Math.Max(1, _recipients.Count));
            var files = Marshal.AllocHGlobal(fileSize * Math.Max(1, _attachments.Count));
            try
            {
                for (var i = 0; i < _recipients.Count; i++)
                {
                    Marshal.StructureToPtr(_recipients[i], recipients + i * recipientSize, false);
                }

                for (var i = 0; i < _attachments.Count; i++)
                {
                    Marshal.StructureToPtr(new MapiFileDesc { Position = -1, PathName = _attachments[i], FileName = Path.GetFileName(_attachments[i]) }, files + i * fileSize, false);
                }

                var message = new MapiMessage
                {
                    Subject = subject,
                    NoteText = body,
                    RecipCount = _recipients.Count,
                    Recips = _recipients.Count == 0 ? IntPtr.Zero : recipients,
                    FileCount = _attachments.Count,
                    Files = _attachments.Count == 0 ? IntPtr.Zero : files
                };
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG | MAPI_LOGON_UI, 0);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return -1;
            }
            finally
            {
                for (var i = 0; i < _recipients.Count; i++)
                {
                    Marshal.DestroyStructure<MapiRecipDesc>(recipients + i * recipientSize);
                }

                for (var i = 0; i < _attachments.Count; i++)
                {
                    Marshal.DestroyStructure<MapiFileDesc>(files + i * fileSize);
                }

                Marshal.FreeHGlobal(recipients);
                Marshal.FreeHGlobal(files);
            }
        }

        /// <summary>
        /// Simple MAPI sends without a session of its own, so there is nothing to end.
        /// </summary>
        public void Logoff()
        {
            Reset();
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int Reserved;
            public int RecipClass;
            public string Name;
            public string Address;
            public int EIDSize;
            public IntPtr EntryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position;
            public string PathName;
            public string FileName;
            public IntPtr FileType;
        }
    }
}
