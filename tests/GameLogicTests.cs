/*
 * Checks the slot rules without running a game: Board lays three rows onto a 5 × 3 SlotMatrix, and
 * Calculate evaluates its pay lines at a bet. The cases cover line runs with wilds and scatters,
 * the scatter count, CheckWin against the bet, per-line rounding, the wild transform and walking
 * wild reels, boards drawn from the PARS strips, and the DialogBox's open and close rules. Each
 * case builds the expected numbers from OddsTable or from worked values, so the checks follow the
 * odds table rather than fixed pay amounts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using RENNONEX.Core.Compression;
using Wizard.Logic;
using Wizard.Objects;
using Xunit;
using S = Wizard.Logic.SlotSymbol;

namespace Tests
{
    public class GameLogicTests
    {
        // Rows that form no run of three on any line from the first reel.
        static readonly S[] top = { S.Nine, S.Ten, S.Jack, S.Queen, S.Nine };
        /// <summary>
        /// These shared rows are never changed; a case that needs a scatter in them clones them
        /// first.
        /// </summary>
        static readonly S[] bottom = { S.Jack, S.Queen, S.Nine, S.Ten, S.Queen };

        /// <summary>
        /// Row 0 is the top, row 2 the bottom.
        /// </summary>
        static SlotMatrix Board(S[] top, S[] middle, S[] bottom)
        {
            SlotMatrix board = new SlotMatrix();
            for (int reel = 0; reel < 5; reel++)
            {
                board.SetValues(reel, 0, top[reel]);
                board.SetValues(reel, 1, middle[reel]);
                board.SetValues(reel, 2, bottom[reel]);
            }
            return board;
        }

        static PayLines Calculate(SlotMatrix board, float bet)
        {
            // The bet is set before CalculateWinning, which reads it.
            PayLines lines = new PayLines { Einsatz = bet };
            lines.CalculateWinning(board);
            return lines;
        }

        [Fact]
        public void LinePaysTheRunFromTheFirstReelWithTheWildStandingInButNotForTheScatter()
        {
            var cases = new[]
            {
                (new[] { S.Owl, S.Wizard, S.Owl, S.Crow, S.Owl }, S.Owl, 3),
                (new[] { S.Crow, S.Owl, S.Owl, S.Owl, S.Owl }, S.Crow, 0),
                // Wilds in front pay for the symbol that follows, or as wilds where that pays more.
                (new[] { S.Wizard, S.Wizard, S.Wizard, S.Ring, S.Ring }, S.Ring, 5),
                (new[] { S.Wizard, S.Wizard, S.Wizard, S.Nine, S.Ace }, S.Wizard, 3),
                (new[] { S.Wizard, S.Scatter, S.Owl, S.Owl, S.Owl }, S.Wizard, 0),
            };
            foreach (var (middle, symbol, count) in cases)
            {
                PayLine line = Calculate(Board(top, middle, bottom), 10)[0];
                Assert.Equal(count > 0, line.LineWon);
                Assert.Equal(count, line.WinCount);
                if (count == 0)
                    continue;
                Assert.Equal(symbol, line.WinSymbol);
                Assert.Equal(OddsTable.GetMultiplier(symbol, count), line.Multiplier);
                int[,] map = new int[5, 3];
                // Exactly the first count cells of the middle row must be marked.
                line.ToSlotMap(ref map, true, false);
                for (int reel = 0; reel < 5; reel++)
                    for (int row = 0; row < 3; row++)
                        Assert.Equal(row == 1 && reel < count, map[reel, row] != 0);
            }
        }

        [Fact]
        public void ScatterPaysItsCountAnywhere()
        {
            S[] middle = { S.Ace, S.King, S.Queen, S.Jack, S.Scatter };
            // One scatter in the middle row and one in the bottom make two, which pay nothing; a
            // third in the top row makes three, paid by the last line of the list.
            S[] withTwo = (S[])bottom.Clone();
            withTwo[2] = S.Scatter;
            PayLines lines = Calculate(Board(top, middle, withTwo), 10);
            Assert.False(lines.ScatterWin);

            S[] withThree = (S[])top.Clone();
            withThree[0] = S.Scatter;
            lines = Calculate(Board(withThree, middle, withTwo), 10);
            PayLine scatter = lines[lines.Count - 1];
            Assert.True(lines.ScatterWin);
            Assert.True(scatter.Scatter);
            Assert.Equal(3, lines.ScatterCount);
            Assert.Equal(OddsTable.GetMultiplier(S.Scatter, 3), scatter.Multiplier);
            Assert.True(lines.CheckWin(Board(withThree, middle, withTwo)));
        }

        [Fact]
        public void CheckWinNeedsMoreThanTheBet()
        {
            S[] middle = { S.Ring, S.Ring, S.Ring, S.Ace, S.King };
            PayLines lines = new PayLines { Einsatz = 10 };
            // Three Rings at a bet of 10 pay exactly 10, which is not more than the bet, so
            // CheckWin is false; a fourth Ring pays more.
            Assert.False(lines.CheckWin(Board(top, middle, bottom)));
            Assert.Equal(10, lines.CalcTotalWin());
            middle[3] = S.Ring;
            Assert.True(lines.CheckWin(Board(top, middle, bottom)));
        }

        [Fact]
        public void CalcTotalWinRoundsEachLineHalfToEven()
        {
            // Lines 1 and 6 each pay three owls, 1.5 bets: 4.5 at a bet of 3, rounded to 4.
            SlotMatrix board = Board(
                new[] { S.Nine, S.Owl, S.Owl, S.Ten, S.Nine },
                new[] { S.Owl, S.Owl, S.Owl, S.Ace, S.King },
                new[] { S.Queen, S.Jack, S.Nine, S.Ten, S.Queen });
            PayLines lines = Calculate(board, 3);
            Assert.Equal(2, lines.WinCount);
            Assert.True(lines[0].LineWon && lines[5].LineWon);
            // Unrounded the two lines would total 9; rounding each line gives 4 + 4 = 8.
            Assert.Equal(8, lines.CalcTotalWin());
        }

        [Fact]
        public void OnlyASingleMiddleWildTransformsItsReel()
        {
            // Reel 1 has its only wild in the middle and becomes wild; reel 2 has a single wild at
            // the top, reels 3 and 4 have two each, and all of these stay unchanged.
            SlotMatrix board = Board(
                new[] { S.Owl, S.Wizard, S.Wizard, S.Ace, S.King },
                new[] { S.Wizard, S.Owl, S.Wizard, S.Wizard, S.Queen },
                new[] { S.Crow, S.Ring, S.Owl, S.Wizard, S.Jack });
            SlotMatrix before = new SlotMatrix();
            board.CopyTo(before);
            board.WildTransform();
            for (int row = 0; row < 3; row++)
            {
                Assert.Equal(S.Wizard, board.GetValues(0, row));
                for (int reel = 1; reel < 5; reel++)
                    Assert.Equal(before.GetValues(reel, row), board.GetValues(reel, row));
            }
        }

        [Fact]
        public void FullWildReelsWalkLeftAndOffTheBoard()
        {
            S[] middle = { S.Ace, S.King, S.Queen, S.Jack, S.Ten };
            SlotMatrix board = Board(top, middle, bottom);
            // A board with no wild reel asks for no respin; full wild reels on reels 1 and 4 do.
            Assert.False(board.Respin);
            for (int row = 0; row < 3; row++)
            {
                board.SetValues(0, row, S.Wizard);
                board.SetValues(3, row, S.Wizard);
            }
            Assert.True(board.Respin);
            bool[] map = new bool[5];
            // The map marks the full wild reels.
            board.ShiftWildsMap(ref map);
            Assert.Equal(new[] { true, false, false, true, false }, map);

            SlotMatrix next = Board(top, middle, bottom);
            // Applied to a fresh board, the reel 4 wild walks to reel 3 and the reel 1 wild walks
            // off, leaving one wild reel of three wilds, which still asks for a respin.
            next.ShiftWildsByMap(map);
            Assert.Equal(3, next.WildCount);
            for (int row = 0; row < 3; row++)
                Assert.Equal(S.Wizard, next.GetValues(2, row));
            Assert.True(next.Respin);

            // A wild reel on the first reel walks off: no respin is left.
            SlotMatrix last = Board(top, middle, bottom);
            // Marking reel 2 moves its wild reel onto reel 1, and the test expects no respin from
            // that position, since its next step would leave the board.
            last.ShiftWildsByMap(new[] { false, true, false, false, false });
            Assert.False(last.Respin);
        }

        [Fact]
        public void ParsDrawsBoardsFromTheBaseAndFeatureStrips()
        {
            PARS pars = new PARS();
            pars.Initialize(5, 3, new ZipContentManager(new GameServiceContainer(), "Content"));
            SlotMatrix board = new SlotMatrix();
            foreach (bool feature in new[] { false, true })
            {
                string file = feature ? "parsheet_feature.dat" : "parsheet.dat";
                // Each file line is one reel's strip of symbol numbers separated by semicolons.
                int[][] strips = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Content/Games/Wizard", file))
                    .Select(l => l.Split(';').Select(int.Parse).ToArray()).ToArray();
                Assert.Equal(5, strips.Length);
                for (int draw = 0; draw < 50; draw++)
                {
                    board.Generate(pars, feature);
                    for (int reel = 0; reel < 5; reel++)
                        for (int row = 0; row < 3; row++)
                            Assert.Equal((S)strips[reel][board.ReelIndex[reel] + row], board.GetValues(reel, row));
                }
            }
            // A feature strip shorter than the base strip: the start is drawn within it.
            List<int>[] featureStrips = GameDriver.Field<List<int>[]>(pars, "vReelsFeature");
            // Every feature strip now has four entries; the test expects the start to be 0 on
            // every draw, showing 10, 11 and 12.
            for (int reel = 0; reel < 5; reel++)
                featureStrips[reel] = new List<int> { 10, 11, 12, 10 };
            for (int draw = 0; draw < 50; draw++)
            {
                board.Generate(pars, true);
                Assert.Equal(0, board.ReelIndex[4]);
                Assert.Equal(new[] { 10, 11, 12 }, new[] { 0, 1, 2 }.Select(row => (int)board.GetValues(4, row)));
            }
        }

        [Fact]
        public void DialogBoxOpensOnceAndClosesWhenItCan()
        {
            // A timed box opens once, refuses a second open and an early end, and can end once its
            // 3400 ms have passed.
            DialogBox box = new DialogBox(null, null);
            Assert.True(box.ShowMessageBox(DialogBoxType.FeatureEnd, TimeSpan.FromMilliseconds(3400)));
            Assert.False(box.ShowMessageBox(DialogBoxType.FeatureEnd, TimeSpan.FromMilliseconds(3400)));
            Assert.False(box.EndMessageBox(false));
            box.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(3400)));
            Assert.True(box.CanClose);
            Assert.True(box.EndMessageBox(false));

            // The start box waits for the free games to be chosen.
            Assert.True(box.ShowMessageBox(DialogBoxType.FeatureStart));
            box.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(10)));
            Assert.False(box.CanClose);
            Assert.False(box.EndMessageBox(false));
        }
    }
}
