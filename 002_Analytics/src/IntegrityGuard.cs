/*
 * Produces a 64-bit key from the assembly's public key token, its simple name and a value mixed
 * from the metadata tokens of several nested types. The key is computed once and kept only in
 * encrypted form inside a TeaCipher instance. ComputeAssemblyKey, TeaCipher.Decrypt and
 * TeaCipher.Encrypt each first require that the calling assembly is this one and that a stack
 * inspection finds the method three frames up declared in this assembly. Otherwise they return a
 * fixed constant or do nothing. Access to the cached key is serialized by locking on the cipher
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
internal static class IntegrityGuard
{
    private static TeaCipher cipher = new TeaCipher();
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeAssemblyKey()
    {
        // A call from another assembly, or one failing the stack check, gets the fixed constant
        // and never touches the cached key.
        if (Assembly.GetCallingAssembly() != typeof(IntegrityGuard).Assembly || !IsTrustedCaller())
        {
            return 5038234971328056794L;
        }
        lock (cipher)
        {
            // The cipher is constructed by encrypting zero, so the first Decrypt yields 0 and
            // triggers the computation below; later calls return the stored key.
            long key = cipher.Decrypt();
            if (key == 0L)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                List<byte> bytes = new List<byte>();
                AssemblyName assemblyName;
                try
                {
                    assemblyName = assembly.GetName();
                }
                catch
                {
                    assemblyName = new AssemblyName(assembly.FullName);
                }
                byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token is treated like no token, so an unsigned assembly contributes
                // only its name bytes.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                {
                    publicKeyToken = null;
                }
                if (publicKeyToken != null)
                {
                    bytes.AddRange(publicKeyToken);
                }
                bytes.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));
                int typeToken = GetTypeToken(typeof(IntegrityGuard));
                int combinedHash = TokenHashCombiner.ComputeCombinedHash();
                // Bytes of the type token (t) and combined hash (c) are interleaved as t3, c2, t1,
                // c0, t2, c1, t0, c3 (3 = most significant); any other order gives a different
                // key.
                bytes.Add((byte)(typeToken >> 24));
                bytes.Add((byte)(combinedHash >> 16));
                bytes.Add((byte)(typeToken >> 8));
                bytes.Add((byte)combinedHash);
                bytes.Add((byte)(typeToken >> 16));
                bytes.Add((byte)(combinedHash >> 8));
                bytes.Add((byte)typeToken);
                bytes.Add((byte)(combinedHash >> 24));
                int count = bytes.Count;
                ulong hash = 0ul;
                // Each byte is added and then spread with a left shift by 20 and a right shift by
                // 12 on a 64-bit accumulator; list entries are zeroed as they are consumed.
                for (int i = 0; i != count; i++)
                {
                    hash += bytes[i];
                    hash += hash << 20;
                    hash ^= hash >> 12;
                    bytes[i] = 0;
                }
                // These three final shift steps carry the last bytes' influence across the whole
                // word before the result is XORed with a constant and stored encrypted.
                hash += hash << 6;
                hash ^= hash >> 22;
                hash += hash << 30;
                key = (long)hash;
                key ^= -9088543712518274580L;
                cipher.Encrypt(key);
            }
            return key;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller()
    {
        if (!CheckCallerFrame())
        {
            return false;
        }
        return true;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckCallerFrame()
    {
        // Frame 0 is CheckCallerFrame, 1 is IsTrustedCaller, 2 is the guarded method and 3 is its
        // caller; NoInlining on all three keeps the frames separate so index 3 stays correct.
        StackTrace stackTrace = new StackTrace();
        StackFrame frame = stackTrace.GetFrame(3);
        MethodBase method = (frame == null) ? null : frame.GetMethod();
        Type declaringType = (method == null) ? null : method.DeclaringType;
        // A frame whose declaring type is RuntimeMethodHandle, a missing frame or method, and a
        // method from another assembly all fail the check.
        if (declaringType == typeof(RuntimeMethodHandle))
        {
            return false;
        }
        if (declaringType == null)
        {
            return false;
        }
        if (declaringType.Assembly != typeof(IntegrityGuard).Assembly)
        {
            return false;
        }
        return true;
    }
    private static int GetTypeToken(Type type)
    {
        return type.MetadataToken;
    }
    /// <summary>
    /// These nested classes only feed metadata tokens of each other through MixOps, so the combined
    /// hash depends solely on those tokens and fixed constants; anything that changes their tokens
    /// changes the key.
    /// </summary>
    private sealed class ModuleHashSeed
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeSeedOne()
        {
            return MixOps.MixXor(GetTypeToken(typeof(ModuleHashSeed)), MixOps.MixDiff(MixOps.MixAdd(GetTypeToken(typeof(TokenBlender)), GetTypeToken(typeof(TokenHashCombiner))), MixOps.MixDiff(GetTypeToken(typeof(ChainMixer)) ^ -1769459306, TokenBlender.ComputeBlendedToken())));
        }
    }
    private sealed class TokenHashCombiner
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeCombinedHash()
        {
            // Call chain: ComputeCombinedHash, then ModuleHashSeed, TokenBlender, ChainMixer and
            // TypeTokenMixer, ending at ReverseMixer, which uses tokens only, so the recursion
            // terminates.
            return MixOps.MixDiff(MixOps.MixAdd(GetTypeToken(typeof(TypeTokenMixer)), MixOps.MixDiff(GetTypeToken(typeof(TokenHashCombiner)), GetTypeToken(typeof(TokenBlender)))), ModuleHashSeed.ComputeSeedOne());
        }
    }
    private sealed class TypeTokenMixer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeMixedToken()
        {
            return MixOps.MixXor(GetTypeToken(typeof(ChainMixer)), GetTypeToken(typeof(ReverseMixer)) ^ MixOps.MixAdd(GetTypeToken(typeof(TypeTokenMixer)), MixOps.MixDiff(GetTypeToken(typeof(ModuleHashSeed)), ReverseMixer.ComputeReverseToken())));
        }
    }
    private sealed class ChainMixer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeChainedToken()
        {
            return MixOps.MixDiff(MixOps.MixXor(TypeTokenMixer.ComputeMixedToken() ^ 527758446, GetTypeToken(typeof(ReverseMixer))), MixOps.MixAdd(GetTypeToken(typeof(TokenHashCombiner)) ^ GetTypeToken(typeof(ModuleHashSeed)), 584218936));
        }
    }
    private sealed class TokenBlender
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeBlendedToken()
        {
            return MixOps.MixAdd(MixOps.MixAdd(ChainMixer.ComputeChainedToken(), MixOps.MixXor(GetTypeToken(typeof(TokenBlender)), TypeTokenMixer.ComputeMixedToken())), GetTypeToken(typeof(ModuleHashSeed)));
        }
    }
    private sealed class ReverseMixer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeReverseToken()
        {
            return MixOps.MixDiff(GetTypeToken(typeof(ReverseMixer)), MixOps.MixXor(GetTypeToken(typeof(TokenHashCombiner)), MixOps.MixAdd(GetTypeToken(typeof(TypeTokenMixer)), MixOps.MixDiff(GetTypeToken(typeof(ChainMixer)), MixOps.MixXor(GetTypeToken(typeof(TokenBlender)), GetTypeToken(typeof(ModuleHashSeed)))))));
        }
    }
    /// <summary>
    /// Holds one 64-bit value as two ints encrypted by a 32-round cipher of the XTEA shape under a
    /// fixed key; Encrypt and Decrypt invert each other only because they share key, delta, shifts
    /// and operator grouping.
    /// </summary>
    private sealed class TeaCipher
    {
        private int low;
        private int high;
        internal TeaCipher()
        {
            this.Encrypt(0L);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
            {
                return 2918384L;
            }
            if (!IsTrustedCaller())
            {
                return 2918384L;
            }
            int[] key = new int[] { 0x01010101, 0x02020202, 0x03030303, 0x04040404 };
            int first = this.low;
            int second = this.high;
            int delta = -1640531527;
            // The starting sum is delta times 32 truncated to 32 bits (0x9E3779B9 × 32 =
            // 0x13C6EF3720, keeping 0xC6EF3720), so it retraces Encrypt's sums backwards.
            int sum = -957401312;
            for (int round = 0; round != 32; round++)
            {
                // Grouping is ((x << 4 ^ x >> 5) + x) ^ (sum + key[...]) since + binds tighter
                // than ^; >> on int is arithmetic, and both directions use it identically.
                second -= (first << 4 ^ first >> 5) + first ^ sum + key[sum >> 11 & 3];
                sum -= delta;
                first -= (second << 4 ^ second >> 5) + second ^ sum + key[sum & 3];
            }
            for (int i = 0; i != 4; i++)
            {
                key[i] = 0;
            }
            // The high word comes from second and the low word from first, matching Encrypt, where
            // first takes the low 32 bits.
            ulong result = (ulong)second << 32;
            result |= (uint)first;
            return (long)result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long value)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
            {
                return;
            }
            if (!IsTrustedCaller())
            {
                return;
            }
            int[] key = new int[] { 0x01010101, 0x02020202, 0x03030303, 0x04040404 };
            int delta = -1640531527;
            int first = (int)value;
            int second = (int)(value >> 32);
            int sum = 0;
            for (int round = 0; round != 32; round++)
            {
                first += (second << 4 ^ second >> 5) + second ^ sum + key[sum & 3];
                sum += delta;
                second += (first << 4 ^ first >> 5) + first ^ sum + key[sum >> 11 & 3];
            }
            for (int i = 0; i != 4; i++)
            {
                key[i] = 0;
            }
            this.low = first;
            this.high = second;
        }
    }
    private static class MixOps
    {
        /// <summary>
        /// By C# precedence these compute left ^ (right − c), (left − c1) ^ (right + c2) and left ^
        /// ((right − c) ^ (left − right)), wrapping on overflow in the default unchecked context.
        /// </summary>
        internal static int MixXor(int left, int right)
        {
            return left ^ right - 1937846332;
        }
        internal static int MixAdd(int left, int right)
        {
            return left - 1083633159 ^ right + -1713459854;
        }
        internal static int MixDiff(int left, int right)
        {
            return left ^ (right - 30559144 ^ left - right);
        }
    }
}
