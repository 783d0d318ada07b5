/*
 * Computes a 32-bit FNV-1a style hash of a string. It XORs each UTF-16 char into the running
 * value, then multiplies by the FNV prime. A null input returns 0.
 */
using System;
using Seldevel.Common;

namespace Annotations
{
    internal sealed class FnvHasher
    {
        private const uint fnvOffsetBasis32 = 2166136261;
        private const uint fnvPrime32 = 16777619;

        internal static uint ComputeHash(String input)
        {
            uint hash = 0;
            if (input != null)
            {
                hash = fnvOffsetBasis32;
                for (var i = 0; i < input.Length; i++)
                    hash = (input[i] ^ hash) * fnvPrime32;
            }

            return hash;
        }
    }
}
