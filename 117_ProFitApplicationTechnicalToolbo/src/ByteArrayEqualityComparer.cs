/*
 * Compares byte arrays by content: the same reference or two nulls are equal, a single null or a
 * length difference is not, and otherwise the bytes are compared one by one. The hash is the first
 * four bytes of the array's SHA-256 digest read as an Int32, so equal contents always hash the
 * same. A null array throws.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace ProFit.Application.TechnicalToolbox
{
    class ByteArrayEqualityComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            using (var sha = SHA256.Create())
            {
                // Each call creates and disposes its own SHA256 instance and hashes the whole
                // array.
                return BitConverter.ToInt32(sha.ComputeHash(obj), 0);
            }
        }
    }
}
