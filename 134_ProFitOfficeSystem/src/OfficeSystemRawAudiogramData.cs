/*
 * Plain data holder pairing raw audiogram bytes with a format code and modification time.
 */
using System;

namespace ProFit.OfficeSystem
{
    public class OfficeSystemRawAudiogramData
    {
        public DateTime LastModifiedDate;
        public int AudiogramFormat;
        public Byte[] PublicAudiogramData;
    }
}
