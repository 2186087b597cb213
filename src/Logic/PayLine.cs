using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Wizard.Objects;
using Wizard.Reels;

namespace Wizard.Logic
{
    /// <summary>
    /// One pay line of PayLines, numbered from 1, over its map from PayLineMapper. A line pays the
    /// run of its symbol from the first reel, the wild standing in for any symbol but the scatter;
    /// the last line is the scatter's, which pays the scatters anywhere on the board.
    /// </summary>
    public class PayLine
    {
        private readonly PayLines lines;
        private readonly SlotSymbol[,] board = new SlotSymbol[5, 3];
        // The winning cells (X reel, Y row), reel by reel.
        private readonly List<Point> cells = new List<Point>();

        public PayLine(int line, PayLines lines)
        {
            Line = line;
            this.lines = lines;
        }

        public int Line { get; private set; }
        public bool LineWon { get; private set; }
        public SlotSymbol WinSymbol { get; private set; }
        public float Multiplier { get; private set; }
        public int WinCount { get; private set; }
        public int LinePayout { get { return (int)Math.Round(Multiplier * lines.Einsatz); } }
        public bool Scatter { get { return Line == lines.Count; } }

        /// <summary>
        /// The symbol of the index-th winning cell.
        /// </summary>
        public SlotSymbol Symbol(int index)
        {
            return board[cells[index].X, cells[index].Y];
        }

        public void FromSlotMatrix(SlotMatrix matrix)
        {
            for (int reel = 0; reel < matrix.ReelCount; reel++)
                for (int row = 0; row < matrix.ReelLength; row++)
                    board[reel, row] = matrix.GetValues(reel, row);
        }

        public bool CalculateWinning()
        {
            Reset();
            byte[,] map = lines.LineMap(Line - 1);
            if (Scatter)
            {
                WinSymbol = SlotSymbol.Scatter;
                for (int reel = 0; reel < 5; reel++)
                    for (int row = 0; row < 3; row++)
                        if (map[reel, row] != 0 && board[reel, row] == SlotSymbol.Scatter)
                            cells.Add(new Point(reel, row));
            }
            else
            {
                Vector2[] line = new Vector2[5];
                ToIndexMap(ref line);
                SlotSymbol[] symbols = line.Select(c => board[(int)c.X, (int)c.Y]).ToArray();
                int wilds = 0;
                while (wilds < 5 && symbols[wilds] == SlotSymbol.Wizard)
                    wilds++;
                // The first other symbol is the line's, unless it is the scatter.
                WinSymbol = wilds < 5 && symbols[wilds] != SlotSymbol.Scatter ? symbols[wilds] : SlotSymbol.Wizard;
                int count = wilds;
                while (count < 5 && (symbols[count] == WinSymbol || symbols[count] == SlotSymbol.Wizard))
                    count++;
                // Leading wilds pay as wilds where that pays more.
                if (OddsTable.GetMultiplier(SlotSymbol.Wizard, wilds) > OddsTable.GetMultiplier(WinSymbol, count))
                {
                    WinSymbol = SlotSymbol.Wizard;
                    count = wilds;
                }
                for (int reel = 0; reel < count; reel++)
                    cells.Add(new Point(reel, (int)line[reel].Y));
            }

            Multiplier = OddsTable.GetMultiplier(WinSymbol, cells.Count);
            LineWon = Multiplier > 0;
            if (LineWon)
                WinCount = cells.Count;
            else
                cells.Clear();
            return LineWon;
        }

        /// <summary>
        /// True when both pay the same symbol on the same cells.
        /// </summary>
        public bool EqualWin(PayLine other)
        {
            return WinSymbol == other.WinSymbol && cells.SequenceEqual(other.cells);
        }

        public void Reset()
        {
            LineWon = false;
            Multiplier = 0;
            WinCount = 0;
            cells.Clear();
        }

        /// <summary>
        /// Marks the winning cells 1, or 2 when the win is a win alert.
        /// </summary>
        public void ToSlotMap(ref int[,] slotMap, bool clear, bool feature)
        {
            if (clear)
                Array.Clear(slotMap, 0, slotMap.Length);
            int mark = lines.WinAlertBorder ? 2 : 1;
            foreach (Point cell in cells)
                slotMap[cell.X, cell.Y] = mark;
        }

        public void ToAnimationMap(ref int[,] map, bool clear, bool feature)
        {
            ToSlotMap(ref map, clear, feature);
        }

        /// <summary>
        /// The line's cell on each reel: X the reel, Y the row.
        /// </summary>
        public void ToIndexMap(ref Vector2[] line)
        {
            byte[,] map = lines.LineMap(Line - 1);
            for (int reel = 0; reel < line.Length; reel++)
                for (int row = 0; row < 3; row++)
                    if (map[reel, row] != 0)
                        line[reel] = new Vector2(reel, row);
        }

        /// <summary>
        /// Adds the animation types the win shows: its symbols as won and as the machine's board
        /// shows them (the reels may have changed wilds since), and the win alert's border.
        /// </summary>
        public void ToAnimationList(List<SlotAnimationType> list, Slotmachine slotmachine)
        {
            foreach (Point cell in cells)
            {
                Add(list, AnimationHelper.WinPatternToType(board[cell.X, cell.Y], false));
                Add(list, AnimationHelper.WinPatternToType(slotmachine.StopValues.GetValues(cell.X, cell.Y), false));
            }
            if (lines.WinAlertBorder)
                Add(list, SlotAnimationType.WinalertBorder);
        }

        private static void Add(List<SlotAnimationType> list, SlotAnimationType type)
        {
            if (!list.Contains(type))
                list.Add(type);
        }
    }
}
