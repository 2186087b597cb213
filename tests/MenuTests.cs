/*
 * Plays the main menu, the saved player account, the trial rules and the Back key through a
 * running game. Each test builds a PlayedGame and queues steps on its Driver, then calls Run to
 * play them in order. As the helpers' comments show, a step returning bool holds the driver until
 * it returns true, and a void step runs once. Game resets the store, sets trial mode and sets up
 * interstitial ads on the shared HostActivity before the game starts. The store connection that
 * StartStore opens is kept on the host so purchase results reach its billing handler. Back stands
 * in for the hardware key by pushing SDL keyboard events into the window's queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Egypt;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.AdNetworks.AdMob;
using RENNONEX.Core.Localization;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Store;
using RENNONEX.Core.Widgets;
using RENNONEX.Menu;
using RENNONEX.UI;
using Wizard.GameScreens;
using Wizard.Reels;
using Xamarin.InAppBilling;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The menu, the kept account, the trial rules and the Back key, played as GameScreen joins them.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        // SDL's event queue, where the window's keys arrive.
        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(int[] sdlEvent);
        /// <summary>
        /// SDL 2's event type numbers for key down and key up, used as the first field of the event
        /// that Esc pushes.
        /// </summary>
        private const int KeyDown = 0x300, KeyUp = 0x301;

        /// <summary>The activity the store and the ads are made for, handing purchase results to the store.</summary>
        private class HostActivity : AndroidGameActivity
        {
            /// <summary>
            /// Null until StartStore runs; OnActivityResult reaches the billing handler through it.
            /// </summary>
            internal InAppBillingServiceConnection Connection;

            protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                // Every activity result goes to the billing handler, so a purchase flow the store
                // started can complete.
                Connection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own host.
        /// </summary>
        private readonly HostActivity host = new HostActivity();

        private void StartStore()
        {
            // Keeps the connection the store returns for OnActivityResult. The ad test calls this
            // in the middle of a game to make the store ready after the ads were set up.
            host.Connection = StoreManager.Initialize(host);
        }

        /// <summary>A trial game with 1000 credits, ads made for the host, and the store ready when asked.</summary>
        private PlayedGame Game(bool store, string board = "345 678 9ab 345 678")
        {
            // Uninitializes first so a store left over from an earlier test is not counted as
            // ready; with store false the game then runs with no store at all.
            StoreManager.UnInitialize();
            // Set before the game is constructed so the menu is built with the trial items.
            PlayerAccount.Instance.Trial = true;
            AdMobInterstitial.Initialize(host, "unit");
            if (store)
                StartStore();
            PlayedGame g = new PlayedGame();
            // The game's view, as GameActivity sets it before the game runs.
            host.SetContentView(null);
            // These values are applied in the first step, once the game runs, so they overwrite
            // whatever the account loaded at start.
            g.Driver.Then(() =>
            {
                PlayerAccount.Instance.TotalBet = 1000000;
                g.Player.UpdatePunkteKonto(1000);
                g.Board(board);
            });
            return g;
        }

        private static void Tap(Widget widget, Point at)
        {
            // Builds one tap gesture at the point, with zero time and deltas, and feeds it
            // straight to the widget's HandleInput; the empty TouchCollection carries no raw
            // touches.
            widget.HandleInput(new TouchCollection(), new List<GestureSample> { new GestureSample(GestureType.Tap, TimeSpan.Zero, at.ToVector2(), Vector2.Zero, Vector2.Zero, Vector2.Zero) });
        }

        private static MainMenuDialog Menu(PlayedGame g)
        {
            // Reads the screen's private field by its name, so renaming that field breaks these
            // tests.
            return GameDriver.Field<MainMenuDialog>(g.Screen, "menuDialog");
        }

        private static void TapItem(PlayedGame g, string key)
        {
            // Taps the centre of the first item with the key; First throws if the key is not in
            // the menu at that moment.
            Tap(Menu(g), Menu(g).Items.First(i => i.Key == key).Rect.Center);
        }

        /// <summary>Taps the settings button; true once the menu is open and still.</summary>
        private static PlayedGame OpenMenu(PlayedGame g)
        {
            // The button's own HandleInput decides whether the fixed point is a hit; the second
            // step holds the driver until MenuOpen is true.
            g.Driver.Then(() => Tap(GameDriver.Field<MenuButton>(g.Screen, "btnSettings"), new Point(1373, 49))).Then(() => MenuOpen(g));
            return g;
        }

        private static bool MenuOpen(PlayedGame g)
        {
            // Also waits for InAnimation to clear, so later taps land on items at rest.
            return g.State == GameState.Menu && !Menu(g).InAnimation;
        }

        private static string[] Keys(PlayedGame g)
        {
            // Keys in menu order; the tests assert this exact order.
            return Menu(g).Items.Select(i => i.Key).ToArray();
        }

        private static PlayerAccount Saved()
        {
            // A fresh account reads what was last stored, not the in-memory Instance. Copying
            // ServerUrl lets its Net_Login reach the same server.
            PlayerAccount saved = new PlayerAccount { ServerUrl = PlayerAccount.Instance.ServerUrl };
            saved.LoadFromIsolatedStorage();
            return saved;
        }

        /// <summary>The Esc key, Android's back key on the desktop, as SDL's keyboard event: type, time, window, state, then its scancode and key code.</summary>
        private static bool Esc(int type)
        {
            return SDL_PushEvent(new[] { type, 0, 0, 0, 41, 27, 0, 0, 0, 0, 0, 0, 0, 0 }) == 1;
        }

        /// <summary>Presses Esc and holds it half a second, when the key repeats: one press of Back.</summary>
        private static void Back(PlayedGame g)
        {
            // Only a starting value; the first step resets it when the key actually goes down,
            // because steps run later, during Run.
            DateTime down = DateTime.Now;
            // Three steps: key down; a second key down once more than half a second has passed,
            // standing for the repeat; then key up. Each step returns Esc's result, so it waits
            // until the push succeeds.
            g.Driver.Then(() => { down = DateTime.Now; return Esc(KeyDown); }).Then(() => DateTime.Now - down > TimeSpan.FromSeconds(0.5) && Esc(KeyDown)).Then(() => Esc(KeyUp));
        }

        [Fact]
        public void MenuSwitchesSoundAndMusicBuysNothingUnpaidStartsANewGameAndExitsSaving()
        {
            PlayedGame g = OpenMenu(Game(true));
            g.Driver.Then(() =>
            {
                // Tapping the sound and music items turns them off. Tapping the full version with
                // the store ready must not buy anything.
                foreach (string key in new[] { "menu_sound_on", "menu_music_on", "menu_fullversion" })
                    TapItem(g, key);
                Assert.Equal(new[] { "menu_sound_off", "menu_music_off", "menu_newgame", "menu_fullversion", "menu_back" }, Keys(g));
                RENNONEX.Core.Sound.SoundManager sound = g.Game.Components.OfType<WidgetManager>().Single().SoundManager;
                Assert.False(sound.SoundEnabled || sound.MusicEnabled);
                // Still a trial: tapping the full version item did not complete a purchase.
                Assert.True(PlayerAccount.Instance.Trial);
                TapItem(g, "menu_newgame");
                // New game empties the balance at once. The next steps wait for Refilling, then
                // for Normal with 2500 credits.
                Assert.Equal(0, g.Player.Logic.PunkteKonto);
            }).Then(() => g.State == GameState.Refilling).Then(() => g.State == GameState.Normal && g.Player.Logic.PunkteKonto == 2500);
            OpenMenu(g).Driver.Then(() =>
            {
                // 777 is set just before Back, so a saved 777 can only come from this exit.
                g.Player.UpdatePunkteKonto(777);
                TapItem(g, "menu_back");
                Assert.Equal(GameState.Exiting, g.State);
                PlayerAccount saved = Saved();
                Assert.Equal(777, saved.Punktekonto);
                // Zeroing the balance and logging in again gets 777 back, which shows the exit
                // also sent the balance to the server.
                saved.Punktekonto = 0;
                saved.Net_Login();
                Assert.Equal(777, saved.Punktekonto);
            });
            g.Run();
            // Removes the store after Run so it does not carry into the next test.
            StoreManager.UnInitialize();
        }

        [Fact]
        public void AccountSavedWhenTheGamePausesLoadsAtTheNextStart()
        {
            // Saves 4321 and zeroes Instance, so the game can show 4321 only if it loaded the
            // stored account when it started.
            PlayerAccount.Instance.Punktekonto = 4321;
            PlayerAccount.Instance.SaveToIsolatedStorage();
            PlayerAccount.Instance.Punktekonto = 0;
            PlayedGame g = new PlayedGame();
            g.Driver.Then(() =>
            {
                Assert.Equal(4321, g.Player.Logic.PunkteKonto);
                PlayerAccount.Instance.TotalBet = 1000000;
                g.Board("345 678 9ab 345 678");
                // One paid spin at the default bet on a board with no win; the next step waits
                // until the reels are ready and no game is running.
                g.Tap(SlotGameBarButton.Start);
            }).Then(() => g.Machine.SlotState == SlotMachineState.Ready && !GameDriver.Field<bool>(g.Screen, "gameStarted")).Then(() =>
            {
                host.PerformPause();
                // Pausing saved both values: 4321 − 10 bet = 4311 credits, and 1000000 + 10 =
                // 1000010 total bet.
                Assert.Equal((4311, 1000010L), (Saved().Punktekonto, Saved().TotalBet));
                host.PerformResume();
            });
            g.Run();
        }

        [Fact]
        public void TrialAdComesOnReturnAndOnceTheStoreIsReadyThenAnOfflineTrialIsHeldAtTheMenuWhereBackExits()
        {
            PlayedGame g = Game(false);
            // Points the account at a local port where no server is started, so the trial runs
            // offline.
            PlayerAccount.Instance.ServerUrl = "http://127.0.0.1:1/";
            int shows = 0;
            g.Driver.Then(() =>
            {
                Assert.Equal((GameState.Normal, 0), (g.State, AdMobInterstitial.Interstitial.Shows));
                // Making the store ready brings up at least one ad.
                StartStore();
                shows = AdMobInterstitial.Interstitial.Shows;
                Assert.True(shows > 0);
                // A new GameActivity shows no ad on its first resume and exactly one on its
                // second, so the ad comes on return and not on the first start.
                GameActivity activity = new GameActivity();
                activity.PerformResume();
                Assert.Equal(shows, AdMobInterstitial.Interstitial.Shows);
                activity.PerformResume();
                Assert.Equal(shows + 1, AdMobInterstitial.Interstitial.Shows);
            }).Then(() => MenuOpen(g)).Then(() =>
            {
                Assert.Equal(new[] { "menu_offline", "menu_purchase", "menu_back" }, Keys(g));
                Assert.Equal("FREE VERSION\nAn Internet connection\nis required!", MultiLanguageSupport.GetLocalizedString("menu_offline"));
                // While held at the offline menu, Start takes no bet and the balance stays at
                // 1000.
                g.Tap(SlotGameBarButton.Start);
                Assert.Equal(1000, g.Player.Logic.PunkteKonto);
            }).Then(() => Esc(KeyDown));
            g.Run();
            Assert.Equal(GameState.Exiting, g.State);
            StoreManager.UnInitialize();
            // Logs in again against a started server so Instance is online for the next test.
            using (GameDriver.StartServer())
                PlayerAccount.Instance.Net_Login();
        }

        [Fact]
        public void BackClosesThePayTableStopsAutoplayCollectsLeavesTheLadderAndOpensAndClosesTheMenu()
        {
            PlayedGame g = Game(false);
            Widget2 payTable = null;
            int balance = 0;
            // From Normal the first Back opens the menu, and the second Back closes it.
            Back(g);
            g.Driver.Then(() => MenuOpen(g));
            Back(g);
            // Waits for the pay table's transition to end, so the next Back is not taken in the
            // middle of it.
            g.Driver.Then(() => g.State == GameState.Normal).Then(() => g.Tap(SlotGameBarButton.Paytable))
                .Then(() => g.State == GameState.PayTable && !(payTable = GameDriver.Field<Widget2>(g.Screen, "payTableScreen")).InTransition);
            Back(g);
            g.Driver.Then(() => g.State == GameState.Normal && !payTable.Visible).Then(() => g.Tap(SlotGameBarButton.Autostart))
                .Then(() => g.Machine.SlotState == SlotMachineState.Spinning);
            Back(g);
            g.Driver.Then(() =>
            {
                // Back stopped autoplay: the flag is cleared, and the running spin ends with no
                // new game started.
                Assert.False(GameDriver.Field<bool>(g.Screen, "autoStart"));
                Assert.Equal(GameState.Normal, g.State);
                return g.Machine.SlotState == SlotMachineState.Ready && !GameDriver.Field<bool>(g.Screen, "gameStarted");
            });
            // Two rounds: Back from the Choose state, then Back from inside the ladder.
            foreach (bool ladder in new[] { false, true })
            {
                g.Driver.Then(() =>
                {
                    g.Board("726 724 725 89a bc3");
                    g.Tap(SlotGameBarButton.Start);
                    // Read after Start, so the bet is already taken. The board pays 20 at a bet of
                    // 10, and Back must collect it: balance + 20.
                    balance = g.Player.Logic.PunkteKonto;
                }).Then(() => g.State == GameState.Choose && g.Machine.SlotState == SlotMachineState.Ready);
                if (ladder)
                    g.Driver.Then(() => g.Tap(SlotGameBarButton.Gamble)).Then(() => g.State == GameState.GambleCards);
                Back(g);
                g.Driver.Then(() => g.State == GameState.Normal && g.Player.CollectingDone && g.Player.Logic.PunkteKonto == balance + 20);
            }
            g.Run();
        }
    }
}
