/*
 * Returns strings by integer id from an encrypted manifest resource, caching results in an
 * open-addressed table under one lock. On first use DecodeString opens the resource, reads a seed
 * header and records stack-derived state. It then builds a stream key from the static
 * constructor's caller check and IntegrityGuard.ComputeAssemblyKey. Each lookup maps the id to a
 * stream position, reads a seed and a header (following redirect records) and runs
 * PayloadDecryptor. It may XOR the bytes with the rotated public key token and may decompress
 * them, then reads them as ASCII or UTF-16 text. The shared fields state, streamKey and
 * callerCheck must reach expected values for the text to pass the final checks; otherwise a
 * placeholder or a hex string comes back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
internal static class StringResources
{
    /// <summary>
    /// Records what kind of method triggered the type initializer; only OwnCaller is tested later.
    /// </summary>
    [Flags]
    private enum ResultFlags
    {
        None = 0,
        NoCaller = 1,
        ForeignCaller = 2,
        RuntimeCaller = 4,
        OwnCaller = 16
    }
    /// <summary>
    /// 103 is also the entry count at which DecodeString closes the resource stream.
    /// </summary>
    private static StringResources.StringCache cache = new StringResources.StringCache(103);
    private static StringResources.ResourceStreamReader reader;
    private static byte[] sharedSeed;
    private static short seedLength;
    private static int state;
    private static byte[] publicKeyToken;
    private static int streamKey;
    private static int callerCheck;
    private static StringResources.ResultFlags callerFlags;
    /// <summary>
    /// Runs once before the first DecodeString call; StackTrace(1) skips this constructor, so frame
    /// 0 is the method that triggered initialization, and its declaring type picks the flag and the
    /// value added to callerCheck.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResources()
    {
        int skip = 1;
        StackTrace stackTrace = new StackTrace(skip, false);
        skip--;
        StackFrame frame = stackTrace.GetFrame(skip);
        int check = -777644639 ^ 314203620;
        MethodBase methodBase = (frame == null) ? null : frame.GetMethod();
        if (frame != null)
        {
            check ^= 314179584;
        }
        Type declaringType = (methodBase == null) ? null : methodBase.DeclaringType;
        if (declaringType == typeof(RuntimeMethodHandle))
        {
            check ^= 807 + skip;
            callerFlags |= ResultFlags.RuntimeCaller;
        }
        else if (declaringType == null)
        {
            check ^= 37046;
            callerFlags |= ResultFlags.NoCaller;
        }
        else if (declaringType.Assembly != typeof(StringResources).Assembly)
        {
            check ^= 724202217;
            callerFlags |= ResultFlags.ForeignCaller;
        }
        else
        {
            check ^= 24036 - skip;
            callerFlags |= ResultFlags.OwnCaller;
        }
        callerCheck += check;
    }
    /// <summary>
    /// LZ-style decoder: a flag byte precedes every eight items, a set bit marks a two-byte back
    /// reference and a clear bit one literal byte. mask starts at 128 so the first shift reaches
    /// 256 and loads the first flag byte.
    /// </summary>
    private static void Decompress(byte[] input, int offset, byte[] output)
    {
        int written = 0;
        int flags = 0;
        int mask = 128;
        int length = output.Length;
        while (written < length)
        {
            if ((mask = mask << 1) == 256)
            {
                mask = 1;
                flags = input[offset++];
            }
            if ((flags & mask) != 0)
            {
                // Length is the first byte's high six bits plus 3 (3 to 66) and distance the low
                // 10 bits of both bytes; bytes 0x09 0x05 give length 5 and distance 0x105 = 261.
                int count = (input[offset] >> 2) + 3;
                int distance = (input[offset] << 8 | input[offset + 1]) & 1023;
                offset += 2;
                int source = written - distance;
                // A distance reaching before the start ends decoding early, leaving the rest of
                // output as zeros.
                if (source < 0)
                {
                    return;
                }
                // Copying one byte at a time lets a reference overlap its own output, so distance
                // 1 with length 5 repeats the last byte five times.
                while ((count = count - 1) >= 0 && written < length)
                {
                    output[written++] = output[source++];
                }
            }
            else
            {
                output[written++] = input[offset++];
            }
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string DecodeString(int id)
    {
        // One lock covers the cache, the reader and all static fields, since a lookup reads and
        // updates them together.
        lock (cache)
        {
            int key;
            byte[] seed;
            int header;
            // The loop repeats only for redirect records (header −2), and each pass first checks
            // the cache for the current id.
            while (true)
            {
                string cached = cache.Find(id);
                if (cached != null)
                {
                    return cached;
                }
                // The reader is null before the first lookup and again after the cache fills and
                // the stream is closed.
                if (reader == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    state |= 1610370;
                    Stream manifestResourceStream = executingAssembly.GetManifestResourceStream("\u2000\u2001\u200a\u2004\u2003\u2003\u2007\u2000\u2007\u2009\u2000");
                    int skip = 1;
                    // These caller checks only fold constants into state; the value state ends
                    // with decides below whether decoding continues and whether the token pass
                    // runs.
                    StackTrace stackTrace = new StackTrace(skip, false);
                    state ^= 6470 | skip;
                    skip--;
                    StackFrame frame = stackTrace.GetFrame(skip);
                    MethodBase methodBase = (frame == null) ? null : frame.GetMethod();
                    state ^= skip + 128;
                    Type declaringType = (methodBase == null) ? null : methodBase.DeclaringType;
                    if (frame == null)
                    {
                        state ^= 219315;
                    }
                    bool untrusted = declaringType == typeof(RuntimeMethodHandle);
                    state ^= 160;
                    if (!untrusted)
                    {
                        untrusted = (declaringType == null);
                        if (untrusted)
                        {
                            state ^= 219283;
                        }
                    }
                    if (untrusted == (stackTrace != null))
                    {
                        state ^= 32;
                    }
                    state ^= 6502 | skip + 1;
                    reader = new StringResources.ResourceStreamReader(manifestResourceStream);
                    // A nonzero seed header is the length of one seed shared by all entries; zero
                    // means each entry has its own seed, of fixed length unless the next value
                    // gives −1, in which case each entry stores its length.
                    short seedHeader = (short)(reader.ReadInt16() ^ 30883);
                    if (seedHeader == 0)
                    {
                        seedLength = (short)(reader.ReadInt16() ^ 1598);
                    }
                    else
                    {
                        sharedSeed = reader.ReadBytes(seedHeader);
                    }
                    AssemblyName assemblyName;
                    try
                    {
                        assemblyName = executingAssembly.GetName();
                    }
                    catch
                    {
                        assemblyName = new AssemblyName(executingAssembly.FullName);
                    }
                    publicKeyToken = assemblyName.GetPublicKeyToken();
                    if (publicKeyToken != null && publicKeyToken.Length == 0)
                    {
                        publicKeyToken = null;
                    }
                    // callerCheck is consumed and reset, so the key mixes the static constructor's
                    // result with the low 32 bits of the assembly key and four fixed constants.
                    key = callerCheck;
                    callerCheck = 0;
                    long assemblyKey = IntegrityGuard.ComputeAssemblyKey();
                    key ^= (int)(uint)assemblyKey;
                    key ^= 1504593512;
                    key ^= 1936432989;
                    key ^= 715364;
                    key ^= -508801324;
                    streamKey = key;
                    state = state & 268435314 ^ 6788;
                    // If the initializer was not triggered from this assembly, state is forced to
                    // 43962 and every lookup returns the fixed three-character placeholder below.
                    if ((callerFlags & ResultFlags.OwnCaller) == ResultFlags.None)
                    {
                        state = 43962;
                    }
                }
                else
                {
                    key = streamKey;
                }
                if (state == 43962)
                {
                    return new string(new char[]
                    {
                        'X',
                        '0',
                        'X'
                    });
                }
                // The stream position is the id XORed with the stream key and two constants, so a
                // different key lands on an unrelated offset.
                int position = id ^ -577329913 ^ key;
                position ^= 989174852;
                reader.GetStream().Position = position;
                if (sharedSeed != null)
                {
                    seed = sharedSeed;
                }
                else
                {
                    short length;
                    if (seedLength == -1)
                    {
                        // Per-entry seed lengths are stored XORed with a constant and the
                        // position.
                        length = (short)(reader.ReadInt16() ^ -27874 ^ position);
                    }
                    else
                    {
                        length = seedLength;
                    }
                    if (length == 0)
                    {
                        seed = null;
                    }
                    else
                    {
                        seed = reader.ReadBytes(length);
                        for (int i = 0; i != seed.Length; i++)
                        {
                            // Seed bytes are XORed with streamKey bytes cycling from low to high:
                            // indexes 0, 1, 2, 3 use shifts 0, 8, 16, 24, and index 4 starts again
                            // at 0.
                            seed[i] ^= (byte)(streamKey >> ((i & 3) << 3));
                        }
                    }
                }
                header = reader.ReadInt32() ^ position ^ -1811313698 ^ key;
                if (header != -2)
                {
                    break;
                }
                // A redirect's four bytes form a new id in byte order 1, 3, 0, 2 from most to
                // least significant, XORed with the negated header constant; the loop then
                // resolves that id.
                byte[] redirect = reader.ReadBytes(4);
                id = -1811313698 ^ key;
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
            }
            // The top three header bits flag ASCII, compressed and transient text, and the low 28
            // bits are the payload length, so 0x40000010 means a compressed 16-byte payload.
            bool isAscii = (header & 536870912) != 0;
            bool isCompressed = (header & 1073741824) != 0;
            bool isTransient = (header & int.MinValue) != 0;
            header &= 268435455;
            byte[] data = PayloadDecryptor.Decrypt(seed, reader.ReadBytes(header));
            // The token pass runs when token presence differs from state != 1607814; byte i uses
            // token[i & 7] rotated left by 3, so 0x81 becomes 0x0C.
            if ((publicKeyToken != null) != (state != 1607814))
            {
                for (int i = 0; i < header; i++)
                {
                    byte b = publicKeyToken[i & 7];
                    b = (byte)(b << 3 | b >> 5);
                    data[i] = (byte)(data[i] ^ b);
                }
            }
            int check = state - 12;
            byte[] textBytes;
            int textLength;
            if (!isCompressed)
            {
                textBytes = data;
                textLength = header;
            }
            else
            {
                // A compressed payload starts with its decoded length in byte order 1, 0, 3, 2
                // from most to least significant; decompression starts after those four bytes.
                textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                textBytes = new byte[textLength];
                Decompress(data, 4, textBytes);
            }
            string text;
            // The ASCII path widens each byte to a char and runs only when check (state − 12) is
            // 1607802; otherwise the bytes are read as UTF-16 little endian.
            if (isAscii && check == 1607802)
            {
                char[] chars = new char[textLength];
                for (int i = 0; i < textLength; i++)
                {
                    chars[i] = (char)textBytes[i];
                }
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(textBytes, 0, textBytes.Length);
            }
            // + binds tighter than <<, so this adds (127 + (check & 3)) << 5; for 1607802, check &
            // 3 is 2 and the result is 1607802 + 129 × 32 = 1611930, the value tested next.
            check += 127 + (check & 3) << 5;
            if (check != 1611930)
            {
                // Any other check replaces the text with a hex number; precedence makes it ((id +
                // header) ^ 936568) ^ (check & 1293).
                text = (id + header ^ 936568 ^ check & 1293).ToString("X");
            }
            // Transient strings skip interning and caching, so they are decoded again on every
            // request.
            if (!isTransient)
            {
                text = string.Intern(text);
                cache.Insert(id, text);
                // At 103 entries the stream, token and shared seed are released; ids already
                // cached still resolve from the table.
                if (cache.GetCount() == 103)
                {
                    reader.CloseStream();
                    reader = null;
                    publicKeyToken = null;
                    sharedSeed = null;
                }
            }
            return text;
        }
    }
    /// <summary>
    /// Reads little-endian integers and byte blocks from the resource stream, reusing one four-byte
    /// buffer.
    /// </summary>
    private sealed class ResourceStreamReader
    {
        private Stream stream;
        private byte[] buffer;
        public ResourceStreamReader(Stream stream)
        {
            this.stream = stream;
            this.buffer = new byte[4];
        }
        public Stream GetStream()
        {
            return this.stream;
        }
        public short ReadInt16()
        {
            this.FillBuffer(2);
            return (short)(this.buffer[0] | this.buffer[1] << 8);
        }
        public int ReadInt32()
        {
            this.FillBuffer(4);
            return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
        }
        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }
        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; reaching end of stream
        /// before count bytes raises EndOfStreamException.
        /// </summary>
        private void FillBuffer(int count)
        {
            int offset = 0;
            int read;
            if (count == 1)
            {
                read = this.stream.ReadByte();
                if (read == -1)
                {
                    this.ThrowEndOfStream();
                }
                this.buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = this.stream.Read(this.buffer, offset, count - offset);
                if (read == 0)
                {
                    this.ThrowEndOfStream();
                }
                offset += read;
            }
            while (offset < count);
        }
        public void CloseStream()
        {
            Stream current = this.stream;
            this.stream = null;
            if (current != null)
            {
                current.Close();
            }
            this.buffer = null;
        }
        /// <summary>
        /// Unlike FillBuffer, a short stream is not an error: the loop stops at end of stream and
        /// the array is trimmed, so callers can receive fewer bytes than requested.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] array = new byte[count];
            int offset = 0;
            do
            {
                int read = this.stream.Read(array, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            }
            while (count > 0);
            if (offset != array.Length)
            {
                byte[] trimmed = new byte[offset];
                Buffer.BlockCopy(array, 0, trimmed, 0, offset);
                array = trimmed;
            }
            return array;
        }
    }
    /// <summary>
    /// Open-addressed map from int ids to strings with linear probing; the size is a power of two
    /// so key &amp; (size − 1) picks the home slot, and a null Value marks an empty slot.
    /// </summary>
    [DefaultMember("Item")]
    internal sealed class StringCache
    {
        internal struct CacheEntry
        {
            public int Key;
            public string Value;
        }
        private StringResources.StringCache.CacheEntry[] entries;
        private int count;
        public StringCache()
        {
            this.entries = new StringResources.StringCache.CacheEntry[16];
        }
        /// <summary>
        /// Size is the smallest power of two, from 16 up, not below twice the capacity; 103 gives
        /// 206, reached as 16, 32, 64, 128, 256. A size that overflows negative falls back to 16.
        /// </summary>
        public StringCache(int capacity)
        {
            int size = 16;
            capacity <<= 1;
            while (size < capacity && size > 0)
            {
                size <<= 1;
            }
            if (size < 0)
            {
                size = 16;
            }
            this.entries = new StringResources.StringCache.CacheEntry[size];
        }
        public int GetCount()
        {
            return this.count;
        }
        /// <summary>
        /// Doubles the table and reinserts each occupied slot; a doubling that would overflow
        /// leaves the table unchanged.
        /// </summary>
        private void Grow()
        {
            StringResources.StringCache.CacheEntry[] oldEntries = this.entries;
            int oldSize = oldEntries.Length;
            int newSize = oldSize * 2;
            if (newSize <= 0)
            {
                return;
            }
            StringResources.StringCache.CacheEntry[] newEntries = new StringResources.StringCache.CacheEntry[newSize];
            int newCount = 0;
            for (int i = 0; i < oldSize; i++)
            {
                string value = oldEntries[i].Value;
                if (value != null)
                {
                    int key = oldEntries[i].Key;
                    int index = key & newSize - 1;
                    while (newEntries[index].Value != null)
                    {
                        index++;
                        if (index >= newSize)
                        {
                            index = 0;
                        }
                    }
                    newEntries[index].Value = value;
                    newEntries[index].Key = key;
                    newCount++;
                }
            }
            this.entries = newEntries;
            this.count = newCount;
        }
        public string Find(int key)
        {
            StringResources.StringCache.CacheEntry[] array = this.entries;
            int size = array.Length;
            // Probing stops at the first slot whose Key matches or whose Value is null; an empty
            // slot yields null either way, meaning not found.
            int i = key & size - 1;
            string value = null;
            while (true)
            {
                if (array[i].Key == key)
                {
                    value = array[i].Value;
                    break;
                }
                if (array[i].Value == null)
                {
                    break;
                }
                i++;
                if (i >= size)
                {
                    i = 0;
                }
            }
            return value;
        }
        /// <summary>
        /// An existing key gets its value replaced without changing count; a new key takes the
        /// first empty slot, and the table grows once count exceeds half the size, so 256 slots
        /// hold 128 entries and 103 cached strings never trigger it.
        /// </summary>
        public void Insert(int key, string value)
        {
            StringResources.StringCache.CacheEntry[] array = this.entries;
            int size = array.Length;
            int limit = size >> 1;
            int i = key & size - 1;
            while (true)
            {
                int existingKey = array[i].Key;
                bool isEmpty = array[i].Value == null;
                if (existingKey == key || isEmpty)
                {
                    array[i].Value = value;
                    if (isEmpty)
                    {
                        array[i].Key = key;
                        this.count++;
                        if (this.count > limit)
                        {
                            this.Grow();
                        }
                    }
                    break;
                }
                i++;
                if (i >= size)
                {
                    i = 0;
                }
            }
        }
    }
}
