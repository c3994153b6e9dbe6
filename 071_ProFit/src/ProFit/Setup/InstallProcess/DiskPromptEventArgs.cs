/*
 * Event data carrying a disk number and an executable string, set by the constructor and writable
 * afterwards.
 */
using System;


namespace ProFit.Setup.InstallProcess
{
    public class DiskPromptEventArgs : EventArgs
    {
        public int Disk { get; set; }
        public string Exec { get; set; }

        public DiskPromptEventArgs(int disk, string exec)
        {
            Disk = disk;
            Exec = exec;
        }
    }
}
