using System;

namespace Wizard.Logic
{
    /// <summary>
    /// A board of 5 reels by 3 rows, indexed [reel, row], with each reel's strip position. Holds
    /// the wild rules: a reel whose only wild is in the middle row becomes a full wild reel, and
    /// in the feature every full wild reel walks one reel to the left on the next spin.
    /// </summary>
    public class SlotMatrix
    {
        private readonly SlotSymbol[,] values = new SlotSymbol[5, 3];
        private readonly int[] reelIndex = new int[5];

        public int ReelCount { get { return values.GetLength(0); } }
        public int ReelLength { get { return values.GetLength(1); } }
        public int[] ReelIndex { get { return reelIndex; } }
        public int ScatterCount { get { return ScatterCountToLine(ReelCount - 1); } }
        public int WildCount { get { return Count(SlotSymbol.Wizard, ReelCount - 1); } }

        /// <summary>
        /// True while a full wild reel stays on the board after its next walk (reel 0's walks off).
        /// </summary>
        public bool Respin
        {
            get
            {
                for (int reel = 1; reel < ReelCount; reel++)
                    if (IsFullWild(reel))
                        return true;
                return false;
            }
        }

        public SlotSymbol GetValues(int reel, int row)
        {
            return values[reel, row];
        }

        public void SetValues(int reel, int row, SlotSymbol symbol)
        {
            values[reel, row] = symbol;
        }

        /// <summary>
        /// The scatters on the reels 0 to line.
        /// </summary>
        public int ScatterCountToLine(int line)
        {
            return Count(SlotSymbol.Scatter, line);
        }

        public void CopyTo(SlotMatrix target)
        {
            Array.Copy(values, target.values, values.Length);
            reelIndex.CopyTo(target.reelIndex, 0);
        }

        public void Generate(PARS pars, bool feature)
        {
            pars.Generate(this, feature);
        }

        public void WildTransform()
        {
            for (int reel = 0; reel < ReelCount; reel++)
                if (values[reel, 0] != SlotSymbol.Wizard && values[reel, 1] == SlotSymbol.Wizard && values[reel, 2] != SlotSymbol.Wizard)
                    SetWild(reel);
        }

        /// <summary>
        /// Marks the full wild reels, the ones that walk on the next spin.
        /// </summary>
        public void ShiftWildsMap(ref bool[] map)
        {
            for (int reel = 0; reel < map.Length; reel++)
                map[reel] = IsFullWild(reel);
        }

        /// <summary>
        /// Puts each marked reel's wilds on the reel to its left; those of reel 0 leave the board.
        /// </summary>
        public void ShiftWildsByMap(bool[] map)
        {
            for (int reel = 1; reel < map.Length; reel++)
                if (map[reel])
                    SetWild(reel - 1);
        }

        private bool IsFullWild(int reel)
        {
            for (int row = 0; row < ReelLength; row++)
                if (values[reel, row] != SlotSymbol.Wizard)
                    return false;
            return true;
        }

        private void SetWild(int reel)
        {
            for (int row = 0; row < ReelLength; row++)
                values[reel, row] = SlotSymbol.Wizard;
        }

        private int Count(SlotSymbol symbol, int lastReel)
        {
            int count = 0;
            for (int reel = 0; reel <= lastReel; reel++)
                for (int row = 0; row < ReelLength; row++)
                    if (values[reel, row] == symbol)
                        count++;
            return count;
        }
    }
}
