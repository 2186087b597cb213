using System;
using Wizard.Logic;

namespace Wizard.Reels
{
    /// <summary>
    /// How long the win presentation runs.
    /// </summary>
    static class WinLineHelper
    {
        /// <summary>
        /// In ms: 1000 plus 200 for every bet won, at most 10000. A win of ten bets (a win alert)
        /// takes 3000, a big win.
        /// </summary>
        public static float WinAnimationDuration(PayLines payLines)
        {
            float bets = payLines.Einsatz > 0 ? payLines.CalcTotalWin() / payLines.Einsatz : 0f;
            return Math.Min(1000f + 200f * bets, 10000f);
        }
    }
}
