/// <summary>
/// Scrambles the array in place and returns that same array. Each byte is XORed with key[1], the
/// previous original byte plus 3, and one byte from a linear congruential generator seeded from
/// key[0], key[2] and the length.
/// </summary>
internal static class ByteScrambler
{
    public static byte[] ScrambleBytes(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ keyByte + 7);
        uint state = ((uint)key[0] | ((uint)key[2] << 8)) + ((uint)previous << 3);
        ushort random = 0;
        for (int index = 0; index < length; index++)
        {
            // One generator step yields 16 bits. The even index uses the low byte and the
            // following odd index uses the high byte.
            if ((index & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                random = (ushort)(state >> 16);
            }
            byte randomByte = (byte)random;
            random >>= 8;
            byte original = data[index];
            data[index] = (byte)((int)original ^ (int)keyByte ^ (int)(previous + 3) ^ (int)randomByte);
            previous = original;
        }
        return data;
    }
}
