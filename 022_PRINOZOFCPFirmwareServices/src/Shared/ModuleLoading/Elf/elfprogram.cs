/*
 * Holds one program header plus a copy of the segment bytes it points at in the file.
 */
namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    /// <summary>
    /// Defines a program header and program file loaded from an .elf file.
    /// </summary>
    public class ElfProgram
    {
        public ElfProgram(byte[] data, int offset, bool isBigEndian)
        {
            Header = new ProgramHeader(data, offset, isBigEndian);
            if (Header.FileSize > 0)
            {
                // Written as a subtraction so that a large Offset plus FileSize cannot overflow.
                // With 100 bytes of data, Offset 90 and FileSize 20 fail because 20 exceeds 10.
                if (Header.Offset < 0 || Header.FileSize > data.Length - Header.Offset)
                {
                    throw new System.ArgumentOutOfRangeException("data", data.Length,
                        "The program segment lies outside the data.");
                }

                Data = new byte[Header.FileSize];
                System.Buffer.BlockCopy(data, Header.Offset, Data, 0, Header.FileSize);
            }
            else
            {
                // A zero or negative FileSize gives empty Data without checking Offset.
                Data = new byte[0];
            }
        }

        public ProgramHeader Header { get; }
        public string MemoryName { get; set; } = string.Empty;
        public byte[] Data { get; }
    }
}
