using System.Collections.Generic;

namespace Wizard.Logic
{
    /// <summary>
    /// The maps [reel, row] of the 10 pay lines, then the scatter map (the whole board) last.
    /// </summary>
    public static class PayLineMapper
    {
        // The row of each line on the reels 1 to 5.
        private static readonly int[,] rows =
        {
            { 1, 1, 1, 1, 1 }, { 0, 0, 0, 0, 0 }, { 2, 2, 2, 2, 2 }, { 0, 1, 2, 1, 0 }, { 2, 1, 0, 1, 2 },
            { 1, 0, 0, 0, 1 }, { 1, 2, 2, 2, 1 }, { 0, 0, 1, 2, 2 }, { 2, 2, 1, 0, 0 }, { 1, 2, 1, 0, 1 }
        };

        public static void LineMaps(List<byte[,]> maps)
        {
            for (int line = 0; line < rows.GetLength(0); line++)
            {
                byte[,] map = new byte[5, 3];
                for (int reel = 0; reel < 5; reel++)
                    map[reel, rows[line, reel]] = 1;
                maps.Add(map);
            }

            byte[,] scatter = new byte[5, 3];
            for (int reel = 0; reel < 5; reel++)
                for (int row = 0; row < 3; row++)
                    scatter[reel, row] = 1;
            maps.Add(scatter);
        }
    }
}
