using System.Buffers.Binary;
using System.Security.Cryptography;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public static class AutoRealEarHash
{
    /// <summary>
    /// Computes the AutoRealEar v1 hash for a pair of spectra (modelError, reug).
    /// This is the canonical implementation of the AutoRealEar spec v1 hash algorithm.
    /// </summary>
    public static string ComputeHashV1(Spectrum modelError, Spectrum reug)
    {
        // Changing the field order, byte order or prefix changes every hash, so stored v1 values
        // would no longer match.
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        AppendSpectrum(sha, modelError);
        AppendSpectrum(sha, reug);

        // 4. Finalize
        var hash = Convert.ToHexString(sha.GetHashAndReset());
        // The prefix lets callers tell which algorithm produced a stored hash.
        return "v1:" + hash;
    }

    private static void AppendSpectrum(IncrementalHash sha, Spectrum spectrum)
    {
        // 1. For each input: append one byte to the hash input: 0x01 if the input was non-null, else 0x00.
        sha.AppendData(spectrum is not null ? new byte[] { 1 } : new byte[] { 0 });

        if (spectrum is null)
        {
            return;
        }

        // 2. For each Spectrum, sort its entries by frequency key (ascending).
        var sortedFreqs = spectrum.OrderBy(k => k.Key);

        // 3. Append each spectrum's count as a 4-byte big-endian uint32.
        Span<byte> tmpIntData = stackalloc byte[4];
        // Each entry writes 12 bytes, so a two-entry spectrum adds 1 + 4 + 24 = 29 bytes.
        BinaryPrimitives.WriteUInt32BigEndian(tmpIntData, (uint)sortedFreqs.Count());
        sha.AppendData(tmpIntData);


        // 3. Then for each pair in sorted order: append the frequency integer as a 4-byte big-endian int32,
        // then append the value as the 8 bytes from BitConverter.DoubleToUInt64Bits(canonicalizeDouble(value))
        // written big-endian.
        Span<byte> tmpData = stackalloc byte[8];
        foreach (var pair in sortedFreqs)
        {
            // The 4-byte buffer is reused for keys once the count has been appended.
            BinaryPrimitives.WriteInt32BigEndian(tmpIntData, pair.Key);
            sha.AppendData(tmpIntData);

            var bits = BitConverter.DoubleToUInt64Bits(CanonicalizeDouble(pair.Value));
            BinaryPrimitives.WriteUInt64BigEndian(tmpData, bits);
            sha.AppendData(tmpData);
        }
    }

    /// <summary>
    /// Equal values must hash equally: -0.0 == 0.0 holds, so negative zero is written as all-zero
    /// bits, and all NaN payloads collapse to one pattern.
    /// </summary>
    private static double CanonicalizeDouble(double value)
    {
        // Apply canonicalizeDouble:
        // If the value is 0.0, the bits are 0x0000000000000000 (all zeros)
        if (value == 0.0)
        {
            return 0.0;
        }

        // Else if the value is NaN, the bits are 0x7FF8000000000000
        if (double.IsNaN(value))
        {
            return BitConverter.UInt64BitsToDouble(0x7FF8000000000000UL);
        }

        // Else use the IEEE 754 bits as-is.
        return value;
    }
}
