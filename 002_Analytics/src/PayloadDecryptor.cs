/// <summary>
/// Reverses a byte stream transform in place. Each byte is XORed with seed[1], the previous input
/// byte plus 3, and one byte of a linear congruential generator seeded from seed[0], seed[2] and
/// the data length. Each generator step feeds two bytes.
/// </summary>
internal static class PayloadDecryptor
{
    public static byte[] Decrypt(byte[] seed, byte[] data)
    {
        byte salt = seed[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ salt + 7);
        uint state = (seed[0] | (uint)seed[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                bits = (ushort)(state >> 16);
            }
            byte low = (byte)bits;
            bits >>= 8;
            byte current = data[i];
            data[i] = (byte)(current ^ salt ^ previous + 3 ^ low);
            previous = current;
        }
        return data;
    }
}
