// Stand-in for the product's quick cipher of parameter names in the PSM export (outside code this
// source does not hold). A plain stand-in: every call refuses, so the pre-Piccolo parameter set
// provider compiles and its branch for exports of version 6200 or later fails at run time.
using System;

namespace PRINOZO.Common.Encryption
{
    public sealed class QuickCipher
    {
        public static QuickCipher Common { get; } = new QuickCipher();

        private QuickCipher()
        {
        }

        public string Decrypt(byte[] encryptedText)
        {
            throw new NotSupportedException("The quick cipher of PSM parameter names is not part of this source.");
        }

        public byte[] Encrypt(string plainText)
        {
            throw new NotSupportedException("The quick cipher of PSM parameter names is not part of this source.");
        }
    }
}
