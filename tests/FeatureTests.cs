/*
 * Plays the Wizard game screen end to end through PlayedGame and its GameDriver: each step given
 * to Then either acts or returns a condition, and the frame counters show that a condition is
 * checked again each frame until it holds. Strips replaces the reel strips inside the par sheet so
 * each reel can only show one chosen symbol, which fixes every outcome, and Ready waits for an
 * idle game before setting the balance. Private state of the screen, machine, bar and dialogs is
 * read through GameDriver.Field by field name, so renaming those fields breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.AdNetworks.AdMob;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Widgets;
using RENNONEX.UI;
using Wizard.GameScreens;
using Wizard.Logic;
using Wizard.Objects;
using Wizard.Reels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Autoplay, the pay table, the free games and the refill, played through the game screen.
    /// </summary>
    [Collection("Game")]
    public class FeatureTests
    {
        /// <summary>Each reel's strip holds one symbol only.</summary>
        private static void Strips(PlayedGame g, bool feature, params SlotSymbol[] symbols)
        {
            // Reaches the private "parSheet" of the machine and its base or feature strips; a
            // strip of 30 copies of one symbol shows that symbol in every row whatever start is
            // drawn, and reels beyond the given symbols keep their strips.
            List<int>[] strips = GameDriver.Field<List<int>[]>(GameDriver.Field<PARS>(g.Machine, "parSheet"), feature ? "vReelsFeature" : "vReels");
            for (int reel = 0; reel < symbols.Length; reel++)
                strips[reel] = Enumerable.Repeat((int)symbols[reel], 30).ToList();
        }

        /// <summary>
        /// The game waits for a start: then the balance is set, and the account has bet enough
        /// for the RTP rule to let wins through.
        /// </summary>
        private static bool Ready(PlayedGame g, int balance)
        {
            // False while the game is busy or still collecting, so the driver keeps waiting; a
            // TotalBet of one million keeps the account's win share far below the limit
            // WinsWithinTarget checks, so fixed wins are not held back.
            if (g.State != GameState.Normal || !g.Player.CollectingDone)
                return false;
            PlayerAccount.Instance.TotalBet = 1000000;
            g.Player.UpdatePunkteKonto(balance);
            return true;
        }

        private static string Notice(PlayedGame g)
        {
            // The notice text lives in the private "text" field of the screen's "playerNotifier".
            return GameDriver.Field<string>(GameDriver.Field<Notifier>(g.Screen, "playerNotifier"), "text");
        }

        private static bool AutoStart(PlayedGame g)
        {
            return GameDriver.Field<bool>(g.Screen, "autoStart");
        }

        [Fact]
        public void AutoplaySpinsAfterHalfASecondCollectsWinsAndStopsWithoutCredits()
        {
            // A balance of 10 is one bet at the starting bet of 10.
            PlayedGame g = new PlayedGame();
            int frames = 0;
            g.Driver.Then(() => Ready(g, 10)).Then(() =>
            {
                Strips(g, false, SlotSymbol.Nine, SlotSymbol.Nine, SlotSymbol.Nine, SlotSymbol.Ten, SlotSymbol.Ten); // 20 at bet 10
                // Autostart shows its notice, Stop switches autoplay off again, and a second
                // Autostart starts the timed run.
                g.Tap(SlotGameBarButton.Autostart);
                Assert.Equal("AUTOSPIN ACTIVATED", Notice(g));
                g.Tap(SlotGameBarButton.Stop);
                Assert.Equal("AUTOSPIN DEACTIVATED", Notice(g));
                Assert.False(AutoStart(g));
                g.Tap(SlotGameBarButton.Autostart);
            }).Then(() => ++frames > 0 && g.Machine.SlotState != SlotMachineState.Ready).Then(() =>
            {
                // Counts the frames from the second Autostart until the first spin; 29 to 32
                // allows a frame or so of slack around the delay.
                Assert.InRange(frames, 29, 32);
                // The first spin is already drawn with the winning strips; these losing strips
                // apply from the next spin on.
                Strips(g, false, SlotSymbol.Nine, SlotSymbol.Ten, SlotSymbol.Jack, SlotSymbol.Jack, SlotSymbol.Jack); // no win
            }).Then(() => !AutoStart(g)).Then(() =>
            {
                // 10 bet and 20 won and collected, then two lost games of 10.
                Assert.Equal(1000030, PlayerAccount.Instance.TotalBet);
                // Trace: 10 − 10 + 20 − 10 − 10 = 0, and autoplay stops with no credit for another
                // bet.
                Assert.Equal(0, g.Player.Logic.PunkteKonto);
            });
            g.Run();
        }

        [Fact]
        public void PayTableShowsThePayoutsAtTheBetPagesThroughAndCloses()
        {
            PlayedGame g = new PlayedGame();
            PayTableScreen table = null;
            g.Driver.Then(() => Ready(g, 1000)).Then(() =>
            {
                table = GameDriver.Field<PayTableScreen>(g.Screen, "payTableScreen");
                // One BetInc raises the bet to 20 before the table opens, so the table shows
                // payouts at that bet.
                g.Tap(SlotGameBarButton.BetInc);
                g.Tap(SlotGameBarButton.Paytable);
            }).Then(() => g.State == GameState.PayTable && table.State == WidgetState.Active).Then(() =>
            {
                string[,] text = GameDriver.Field<string[,]>(table, "text");
                Assert.Equal(0, GameDriver.Field<int>(table, "pageIndex"));
                Assert.Equal("1000", text[0, 0]); // five Wizards pay 50 times the bet of 20
                Assert.Equal("4", text[11, 2]);   // three Nines 0.2 times
                // MoreInfo steps through pages 1 and 2 and wraps to 0, so the table has three
                // pages.
                foreach (int page in new[] { 1, 2, 0 })
                {
                    g.Tap(SlotGameBarButton.MoreInfo);
                    Assert.Equal(page, GameDriver.Field<int>(table, "pageIndex"));
                }
                // A second Paytable tap closes the table and returns to the normal state.
                g.Tap(SlotGameBarButton.Paytable);
            }).Then(() => g.State == GameState.Normal && !table.Visible);
            g.Run();
        }

        [Fact]
        public void ScattersStartFreeGamesWithWalkingWildsAndTheFeatureWinIsCollected()
        {
            PlayedGame g = new PlayedGame();
            DialogBox dialog = null;
            SphereTouchAnimation orb = null;
            g.Driver.Then(() => Ready(g, 1000)).Then(() =>
            {
                dialog = GameDriver.Field<DialogBox>(g.Screen, "dialogbox");
                orb = GameDriver.Field<SphereTouchAnimation>(dialog, "touch");
                // Three scatters on the first three reels of the base game start the feature; in
                // the feature only reel 5 shows wilds.
                Strips(g, false, SlotSymbol.Scatter, SlotSymbol.Scatter, SlotSymbol.Scatter, SlotSymbol.Nine, SlotSymbol.Nine);
                Strips(g, true, SlotSymbol.Nine, SlotSymbol.Nine, SlotSymbol.Ten, SlotSymbol.Ten, SlotSymbol.Wizard); // a wild reel at the right
                g.Tap(SlotGameBarButton.Start);
            }).Then(() => g.Bar.StatusText == "YOU HAVE WON THE FEATURE!")
            .Then(() => g.State == GameState.FeatureStartSplash)
            .Then(() => GameDriver.Field<bool>(orb, "enabled")).Then(() =>
            {
                Vector2 at = orb.Position + new Vector2(150, 150);
                // The tap goes straight to the orb's HandleInput as a gesture, with an empty touch
                // collection.
                orb.HandleInput(new TouchCollection(), new List<GestureSample> { new GestureSample(GestureType.Tap, TimeSpan.Zero, at, Vector2.Zero, Vector2.Zero, Vector2.Zero) });
            }).Then(() => g.State == GameState.FeatureDialogSplash).Then(() =>
            {
                // The free games come out as 8, 10 or 12, and the bar's total matches.
                Assert.Contains(dialog.FreeGames, new[] { 8, 10, 12 });
                Assert.Equal(dialog.FreeGames, GameDriver.Field<int>(g.Bar, "total"));
            }).Then(() => g.Machine.SlotState == SlotMachineState.Spinning).Then(() =>
            {
                Assert.True(AutoStart(g));
                Assert.Equal(1, GameDriver.Field<int>(g.Bar, "played"));
                // From here the fifth reel shows Tens, so only the wild reel that walks in
                // remains; the strips apply from the next draw.
                Strips(g, true, SlotSymbol.Nine, SlotSymbol.Nine, SlotSymbol.Ten, SlotSymbol.Ten, SlotSymbol.Ten);
            }).Then(() => g.Bar.StatusText == "WALKING WILDS RESPIN!")
            .Then(() => g.Machine.SlotState == SlotMachineState.Animation).Then(() =>
            {
                // The first win: the wild reel walked two reels to the left in two respins, no
                // free games, and stands in for a third Nine.
                Assert.All(new[] { 0, 1, 2 }, row => Assert.Equal(SlotSymbol.Wizard, g.Machine.StopValues.GetValues(2, row)));
                Assert.Equal(SlotSymbol.Ten, g.Machine.StopValues.GetValues(3, 1));
                Assert.Equal(1, GameDriver.Field<int>(g.Bar, "played"));
                Assert.Equal("Bonus Game pays = 20 Credits", GameDriver.Field<string>(g.Bar, "gamePays"));
            });
            // A step a free game: twelve of them take longer than a step may.
            for (int n = 2; n <= 12; n++)
            {
                // Copies the loop variable, because each closure runs later, after the loop has
                // finished.
                int game = n;
                // Math.Min lets the steps beyond the chosen number of free games pass at once when
                // fewer than twelve were won.
                g.Driver.Then(() => GameDriver.Field<int>(g.Bar, "played") >= Math.Min(game, dialog.FreeGames));
            }
            g.Driver.Then(() => g.State == GameState.FeatureEnd && g.Bar.StatusText == "Feature completed!")
            .Then(() => Assert.Equal(g.Player.Logic.PunkteGewinn, dialog.FeatureGewinn))
            .Then(() => g.State == GameState.Normal && g.Player.CollectingDone && g.Player.Logic.PunkteGewinn == 0)
            .Then(() => Assert.Equal(990 + dialog.FeatureGewinn, g.Player.Logic.PunkteKonto));
            g.Run();
        }

        [Fact]
        public void NoCreditsRefillAfterHalfASecondWithTheCashSoundAndAnAdToATrialPlayer()
        {
            PlayedGame g = new PlayedGame();
            int frames = 0, shows = 0;
            // A trial player with the ad initialized, so the refill can show an ad.
            PlayerAccount.Instance.Trial = true;
            AdMobInterstitial.Initialize(null, "unit");
            g.Driver.Then(() => Ready(g, 0))
            .Then(() => ++frames > 0 && g.State == GameState.Refilling).Then(() =>
            {
                // Counts the frames from the empty balance to the refill, with the same slack as
                // in the autoplay test.
                Assert.InRange(frames, 29, 32);
                WidgetManager manager = g.Game.Components.OfType<WidgetManager>().Single();
                // The cash sound is found under the key "s:cash" in the sound manager's private
                // "playing" dictionary.
                Assert.True(GameDriver.Field<Dictionary<string, SoundEffectInstance>>(manager.SoundManager, "playing").ContainsKey("s:cash"));
                // Remembered so the assertion below counts only the ad the refill shows.
                shows = AdMobInterstitial.Interstitial.Shows;
            }).Then(() => g.State == GameState.Normal).Then(() =>
            {
                // The refill sets the balance to 2500 and shows exactly one ad.
                Assert.Equal(2500, g.Player.Logic.PunkteKonto);
                Assert.Equal(shows + 1, AdMobInterstitial.Interstitial.Shows);
            });
            g.Run();
        }
    }
}
