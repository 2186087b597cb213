/*
 * Plays full spins through taps on the bar, on boards set by Board, and checks balance, status
 * text, line pays, sounds, skip timing, bet limits, collecting, the ladder gamble and the wild and
 * big-win effects. Game prepares each test: it waits until any refill has finished, then sets 1000
 * credits. Until is both a wait condition and a sound recorder, so heard only gains sounds on
 * frames where Until is called. Private state is read through GameDriver.Field and reflection,
 * which ties the tests to those field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Localization;
using RENNONEX.Core.Logic;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;
using RENNONEX.Objects;
using RENNONEX.UI;
using Wizard.GameScreens;
using Wizard.Logic;
using Wizard.Reels;
using Xunit;

namespace Tests
{
    /// <summary>The game played through taps on the bar and the ladder, on boards the tests set.</summary>
    [Collection("Game")]
    public class PlayTests
    {
        // Lines 1 (Owl) and 2 (Ace) pay 3 of a kind, 15 + 5 at a bet of 10; nothing else pays.
        private const string TwoLines = "726 724 725 89a bc3", NoWin = "345 678 9ab 345 678";
        /// <summary>
        /// Sound keys seen playing, gathered by Until; xUnit makes a new instance for each test, so
        /// the set starts empty.
        /// </summary>
        private readonly HashSet<string> heard = new HashSet<string>();

        /// <summary>
        /// The game with 1000 credits (after any refill) on a board: a group a reel, its rows as hex
        /// symbol numbers. PARS draws the first three of a strip of four.
        /// </summary>
        private static PlayedGame Game(string board)
        {
            // The first step waits until the game is Normal and done collecting, so the 1000
            // credits are set only after any refill has finished counting in.
            PlayedGame g = new PlayedGame();
            g.Driver.Then(() =>
            {
                PlayerAccount.Instance.TotalBet = 1000000;
                g.Board(board);
                return g.State == GameState.Normal && g.Player.CollectingDone;
            }).Then(() => g.Player.UpdatePunkteKonto(1000));
            return g;
        }

        private static string Text(string key, params object[] values) => string.Format(MultiLanguageSupport.GetLocalizedString(key), values);

        /// <summary>Notes the sounds playing; true once the game is ready in the state.</summary>
        private bool Until(PlayedGame g, GameState state)
        {
            // Only sounds playing at the moment of a call are recorded; a sound that starts and
            // ends between calls is missed.
            heard.UnionWith(GameDriver.Field<Dictionary<string, SoundEffectInstance>>(g.Game.Components.OfType<WidgetManager>().Single().SoundManager, "playing").Keys);
            return g.State == state && g.Machine.SlotState == SlotMachineState.Ready;
        }

        private static void Tap(Widget widget, Rectangle at) =>
            widget.HandleInput(new TouchCollection(), new List<GestureSample> { new GestureSample(GestureType.Tap, TimeSpan.Zero, at.Center.ToVector2(), Vector2.Zero, Vector2.Zero, Vector2.Zero) });

        /// <summary>Whether a particle effect has particles running.</summary>
        private static bool Running(object effect) =>
            (bool)effect.GetType().BaseType.GetField("enabled", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(effect);

        [Fact]
        public void StartTakesTheBetStopsTheReelsInTurnAndPaysEachLine()
        {
            PlayedGame g = Game(NoWin);
            int stopped = 0;
            HashSet<string> pays = new HashSet<string>();
            g.Driver.Then(() => g.Tap(SlotGameBarButton.Start)).Then(() =>
            {
                // 1000 − 10 at the default bet leaves 990 as soon as the spin starts.
                Assert.Equal(990, g.Player.Logic.PunkteKonto);
                Assert.Equal(Text("status_luck"), g.Bar.StatusText);
                return g.Machine.SlotState == SlotMachineState.Spinning;
            }).Then(() =>
            {
                Until(g, GameState.Normal);
                // The reels stop from the left, one at a time.
                int[] now = Enumerable.Range(0, 5).Where(r => g.Machine.SlotLines[r].Stopped).ToArray();
                Assert.Equal(Enumerable.Range(0, now.Length), now);
                Assert.InRange(now.Length - stopped, 0, 1);
                stopped = now.Length;
                return stopped == 5;
            }).Then(() => Until(g, GameState.Normal)).Then(() =>
            {
                // Superset checks that heard contains each of these sound keys.
                Assert.Superset(new HashSet<string> { "s:reelstart", "m:reelrun", "s:reelstop", "s:reelstop1", "s:reelstop4" }, heard);
                Assert.True(g.Bar.ButtonIsEnabled(SlotGameBarButton.Start));
                Assert.Equal(Text("status_gameover"), g.Bar.StatusText);
                g.Board(TwoLines);
                g.Tap(SlotGameBarButton.Start);
            }).Then(() =>
            {
                pays.Add(GameDriver.Field<string>(g.Bar, "linePays"));
                return Until(g, GameState.Choose) && pays.Contains(Text("linepays", 2, 5));
            }).Then(() =>
            {
                Assert.Equal(new[] { "", Text("linepays", 1, 15), Text("linepays", 2, 5) }, pays.OrderBy(p => p));
                Assert.Equal(Text("gamepays", 20), GameDriver.Field<string>(g.Bar, "gamePays"));
                Assert.Contains("m:winsoundshort", heard);
                // The 20 is only pending; it is not in the balance yet.
                Assert.Equal(20, g.Player.Logic.PunkteGewinn);
                Assert.Equal(Text("status_gamble"), g.Bar.StatusText);
            });
            g.Run();
        }

        [Fact]
        public void StartStopsRunningReelsAtOnceAndCutsTheWinAnimationShort()
        {
            PlayedGame g = Game(TwoLines);
            int frames = 0;
            // Unskipped, a spin runs 130 frames, the win animation 120.
            g.Driver.Then(() => g.Tap(SlotGameBarButton.Start)).Then(() => g.Machine.SlotState == SlotMachineState.Spinning)
                .Then(() => g.Tap(SlotGameBarButton.Skip)).Then(() => ++frames > 0 && g.Machine.SlotLines.All(l => l.Stopped))
                .Then(() => Assert.InRange(frames, 1, 30))
                .Then(() => g.Machine.SlotState == SlotMachineState.Animation && g.Machine.CanStop)
                .Then(() => { g.Tap(SlotGameBarButton.Skip); frames = 0; })
                .Then(() => ++frames > 0 && g.State == GameState.Choose).Then(() =>
                {
                    Assert.InRange(frames, 1, 30);
                    // After the skip the win counter already shows the full 20.
                    Assert.Equal(20, GameDriver.Field<Counter>(g.Bar, "win").Value);
                });
            g.Run();
        }

        [Fact]
        public void BetStepsWithinTheLimitsAndTheOpenPayTableFollows()
        {
            PlayedGame g = Game(NoWin);
            string[,] table = null;
            // From the default 10, ten taps aim for 20…110; the last tap is capped, so expected
            // stays at 100. Each pass captures its own expected.
            for (int bet = 20; bet <= 110; bet += 10)
            {
                int expected = Math.Min(bet, 100);
                g.Driver.Then(() => g.Tap(SlotGameBarButton.BetInc)).Then(() => Assert.Equal(expected, g.Player.Logic.Einsatz));
            }
            g.Driver.Then(() =>
            {
                // The increase button is disabled at the maximum.
                Assert.False(g.Bar.ButtonIsEnabled(SlotGameBarButton.BetInc));
                g.Tap(SlotGameBarButton.Paytable);
            }).Then(() => g.State == GameState.PayTable && g.Bar.ButtonIsEnabled(SlotGameBarButton.BetDec)).Then(() =>
            {
                // The array is kept and read again after each bet change, so these asserts rely on
                // the screen updating this same array.
                table = GameDriver.Field<string[,]>(GameDriver.Field<object>(g.Screen, "payTableScreen"), "text");
                // At a bet of 100 the top entry is 5000, then 4500 at 90 and 500 at 10: 50 times
                // the bet.
                Assert.Equal("5000", table[0, 0]);
                g.Tap(SlotGameBarButton.BetDec);
            }).Then(() =>
            {
                // Wizard 5 of a kind and Nine 3 of a kind at 90.
                Assert.Equal(new[] { "4500", "18" }, new[] { table[0, 0], table[11, 2] });
                // Nine taps from 90: eight reach 10, and the ninth leaves the bet at the minimum.
                for (int i = 0; i < 9; i++)
                    g.Tap(SlotGameBarButton.BetDec);
            }).Then(() =>
            {
                Assert.Equal(10, g.Player.Logic.Einsatz);
                Assert.Equal("500", table[0, 0]);
            });
            g.Run();
        }

        [Fact]
        public void CollectCountsTheWinIntoTheBalanceAndSendsTheCredits()
        {
            PlayedGame g = Game(TwoLines);
            bool counting = false;
            g.Driver.Then(() => g.Tap(SlotGameBarButton.Start)).Then(() => Until(g, GameState.Choose))
                .Then(() => g.Tap(SlotGameBarButton.Collect)).Then(() =>
                {
                    // Set if any frame sees a balance strictly between 990 and 1010, which shows
                    // the win counts up and does not jump.
                    counting |= g.Player.Logic.PunkteKonto > 990 && g.Player.Logic.PunkteKonto < 1010;
                    return !GameDriver.Field<bool>(g.Screen, "collecting");
                }).Then(() =>
                {
                    Assert.True(counting);
                    // 990 + 20 = 1010, with nothing left pending.
                    Assert.Equal(new[] { 1010, 0 }, new[] { g.Player.Logic.PunkteKonto, g.Player.Logic.PunkteGewinn });
                    Assert.Equal(Text("status_gameover"), g.Bar.StatusText);
                }).Then(() => new HttpClient().PostAsync(new Uri(new Uri(PlayerAccount.Instance.ServerUrl), "login"),
                    new StringContent("id=" + GameDriver.Field<string>(PlayerAccount.Instance, "id"))).Result.Content.ReadAsStringAsync().Result.Contains("credits=1010\n"));
            // The last step polls the server's login reply until it contains the line
            // credits=1010, so the collected balance must have reached the server.
            g.Run();
        }

        [Fact]
        public void GambleDoublesTheWinOrLosesItAllAndCollectTakesTheLaddersValue()
        {
            PlayedGame g = Game(TwoLines);
            bool lost = false, spun = false, taken = false;
            int balance = 0;
            // Called once per driver step, it moves the game one state forward and returns true
            // only when the round is finished.
            Func<bool> round = () =>
            {
                Ladder ladder = GameDriver.Field<Ladder>(g.Screen, "ladder");
                if (Until(g, GameState.Normal) && !GameDriver.Field<bool>(g.Screen, "collecting"))
                {
                    // balance holds the expected balance after a ladder collect, or 0; it is
                    // checked once the game is back at Normal and done collecting.
                    Assert.True(balance == 0 || balance == g.Player.Logic.PunkteKonto);
                    taken |= balance > 0;
                    balance = 0;
                    // spun means this round already tapped Start and is now back at Normal, so the
                    // round ends; once both a loss and a take have been seen, later rounds end at
                    // once.
                    if (spun || lost && taken)
                    {
                        spun = false;
                        return true;
                    }
                    g.Tap(SlotGameBarButton.Start);
                    spun = true;
                }
                else if (Until(g, GameState.Choose))
                    g.Tap(SlotGameBarButton.Gamble);
                else if (g.State == GameState.GambleCards && !ladder.GameOver)
                {
                    // The pending win follows the ladder, which starts with the win as its stake.
                    Assert.Equal(ladder.Punkte, g.Player.Logic.PunkteGewinn);
                    int stake = ladder.Punkte;
                    // Takes the stake only once, and only above 20, that is after at least one
                    // doubling (20 → 40).
                    bool take = stake > 20 && !taken;
                    balance = take ? g.Player.Logic.PunkteKonto + stake : 0;
                    Tap(ladder, take ? Ladder.CollectRect : Ladder.GambleRect);
                    // After the tap the ladder has either been taken, doubled the stake, or lost
                    // to 0.
                    Assert.True(take || ladder.Punkte == 2 * stake || ladder.GameOver && ladder.Punkte == 0);
                }
                else if (ladder.GameOver && !lost)
                {
                    lost = true;
                    Assert.Equal(0, g.Player.Logic.PunkteGewinn);
                    Assert.Equal(Text("status_gameover"), g.Bar.StatusText);
                }
                return false;
            };
            // A round a step, as each gamble wins or loses at even odds.
            for (int i = 0; i < 16; i++)
                g.Driver.Then(round);
            // Sixteen rounds must have produced both a loss and a collect.
            g.Driver.Then(() => Assert.True(lost && taken));
            g.Run();
        }

        [Fact]
        public void MiddleWildExpandsItsReelAndABigWinShakesTheReelsWithCoinsGlowsAndFireworks()
        {
            // Reel 2's wild makes every line five Owls: 2500, 250 bets.
            PlayedGame g = Game("222 318 222 222 222");
            // Flags are OR-ed over frames, because the expansion and the shake are only seen while
            // they run.
            bool transformed = false, shook = false;
            g.Driver.Then(() => g.Tap(SlotGameBarButton.Start)).Then(() =>
            {
                Until(g, GameState.Normal);
                transformed |= g.Machine.SlotLines[1].Transforming;
                shook |= g.Machine.Shaking;
                // The coins never run while the reels shake.
                Assert.False(g.Machine.Shaking && Running(g.Machine.Coins));
                return g.Machine.SlotState == SlotMachineState.Animation && g.Machine.CanStop;
            }).Then(() =>
            {
                Assert.True(transformed && shook && !g.Machine.Shaking);
                // After the expansion all three rows of reel 2 show the Wizard.
                Assert.All(new[] { 0, 1, 2 }, row => Assert.Equal(SlotSymbol.Wizard, g.Machine.SlotLines[1].Symbol(row)));
                Assert.Superset(new HashSet<string> { "s:expand", "s:winalert" }, heard);
                // 2500 = 250 × the bet of 10.
                Assert.Equal(2500, g.Player.Logic.PunkteGewinn);
                Assert.All(new object[] { g.Machine.Coins, g.Machine.Glows, g.Machine.Fireworks }, fx => Assert.True(Running(fx)));
            });
            g.Run();
        }
    }
}
