/*
 * Reads a section header at the given offset in an ELF image and copies that section's own bytes
 * into a separate array.
 */
namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Elf
{
    public class ElfSection
    {
        public ElfSection(byte[] data, int offset, bool isBigEndian)
        {
            Header = new SectionHeader(data, offset, isBigEndian);
            // NoBits sections and empty sections take no bytes from the image, so they get an
            // empty Data array.
            if (Header.Size > 0 && Header.SegmentType != SectionHeader.HeaderType.NoBits)
            {
                // Subtracting avoids overflow in Offset + Size; with a length of 100, offset 90
                // and size 20, 20 > 10 throws.
                if (Header.Offset < 0 || Header.Size > data.Length - Header.Offset)
                {
                    throw new System.ArgumentOutOfRangeException("data", data.Length,
                        "The section lies outside the data.");
                }

                Data = new byte[Header.Size];
                System.Buffer.BlockCopy(data, Header.Offset, Data, 0, Header.Size);
            }
            else
            {
                Data = new byte[0];
            }
        }

        public SectionHeader Header { get; }
        public byte[] Data { get; }
    }
}
