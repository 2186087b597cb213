using System;

namespace Wizard.Logic
{
    /// <summary>
    /// The pay table: what 3, 4 or 5 of a symbol pay, in multiples of the bet. The scatter pays
    /// on its count anywhere on the board, the other symbols on a line.
    /// </summary>
    public static class OddsTable
    {
        // Per symbol (Scatter, Wizard, Owl .. Nine): 3, 4 and 5 of a kind.
        private static readonly float[,] pays =
        {
            { 2f, 10f, 50f }, { 2.5f, 10f, 50f }, { 1.5f, 6f, 25f }, { 1.2f, 5f, 20f }, { 1f, 4f, 15f },
            { 0.8f, 3f, 12f }, { 0.6f, 2.5f, 10f }, { 0.5f, 1.5f, 6f }, { 0.4f, 1.2f, 5f }, { 0.3f, 1f, 4f },
            { 0.3f, 0.8f, 3f }, { 0.2f, 0.6f, 2.5f }, { 0.2f, 0.5f, 2f }
        };

        /// <summary>
        /// 0 for fewer than 3; more than 5 (scatters) pay as 5.
        /// </summary>
        public static float GetMultiplier(SlotSymbol symbol, int count)
        {
            if (count < 3)
                return 0f;
            return pays[(int)symbol, Math.Min(count, 5) - 3];
        }
    }
}
