/// <summary>
/// Transforms data in place with a keystream built from key bytes 0 to 2, the data length and each
/// preceding input byte, then returns the same array.
/// </summary>
internal static class ByteTransform
{
#pragma warning disable 675
    public static byte[] ApplyKeystream(byte[] key, byte[] data)
    {
        unchecked
        {
            byte chSeed = key[1];
            int size = data.Length;
            // Because + binds tighter than ^, this computes (size + 11) ^ (chSeed + 7).
            byte prior = (byte) (size + 11 ^ chSeed + 7);
            uint rg = (uint) (key[0] | key[2] << 8) + ((uint) prior << 3);
            ushort cur = 0;
            for (int i = 0; i < size; i++)
            {
                if ((i & 1) == 0)
                {
                    // Every second byte advances a 32-bit linear congruential state that wraps
                    // modulo 2^32. Its top 16 bits supply two keystream bytes, low byte first.
                    rg = rg * 214013 + 2531011;
                    /* Take top 16 bits as new number. */
                    cur = (ushort) (rg >> 16);
                }

                byte cc = (byte) cur;
                cur >>= 8;

                /* Decryption performed here */
                byte tmp = data[i];
                data[i] = (byte) (tmp ^ ((byte) chSeed ^ (byte) (prior + 3)) ^ cc);
                // The untransformed input byte feeds the next step.
                prior = tmp;
            }

            return data;
        }
    }
#pragma warning restore 675

}
