using System.Security.Cryptography;

namespace RENNONEX.Core.RNG
{
    /// <summary>
    /// The game's random numbers, from the system's cryptographic generator, so every outcome is
    /// equally likely. The upper bound is excluded.
    /// </summary>
    public static class CasinoRNG
    {
        public static int GetNumber(int min, int max)
        {
            return RandomNumberGenerator.GetInt32(min, max);
        }

        public static int GetNumberRange(int min, int max)
        {
            return GetNumber(min, max);
        }
    }
}
