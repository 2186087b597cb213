/*
 * Tests the player, bar, ladder and menu widgets on their own, without a running game. BareManager
 * supplies a real timer controller and sound manager, a fixed screen rectangle and empty content
 * and widget hooks. Widgets are built against it with null content and driven by direct calls,
 * synthetic tap gestures and Update with chosen elapsed times. PlayerAccount.Instance is shared,
 * so totals are measured as differences, and the menu test restores the account's server URL and
 * login in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Sound;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Timer;
using RENNONEX.Core.Widgets;
using RENNONEX.Menu;
using RENNONEX.Objects;
using RENNONEX.UI;
using Xunit;

namespace Tests
{
    /// <summary>A manager without a game: timers and sounds only, no content.</summary>
    class BareManager : IWidgetManager
    {
        /// <summary>
        /// Empty accessors: subscriptions are dropped, and these events never fire.
        /// </summary>
        public event EventHandler OnLoadingComplete { add { } remove { } }
        public event EventHandler OnLoadingThread { add { } remove { } }
        public Game Game { get { return null; } }
        public ITimerController Timer { get; } = new TimerController();
        public SoundManager SoundManager { get; } = new SoundManager();
        /// <summary>
        /// 1422×800, the same size the test constructor gives SpriteBatchExtension.Init.
        /// </summary>
        public Rectangle ScreenRect { get { return new Rectangle(0, 0, 1422, 800); } }
        public bool InGameLoading { get; set; }
        public ContentManager ContentByName(string name) { return null; }
        public void CreateContent(string name, string rootDirectory) { }
        public void AddWidget(IWidget widget) { }
        public void RemoveWidget(IWidget widget) { }
        public void FocusWidget(IWidget widget) { }
        public void Initialize() { }
    }

    /// <summary>In the "Game" collection: these tests change the shared PlayerAccount.Instance.</summary>
    [Collection("Game")]
    public class PlayerUiTests
    {
        private readonly BareManager manager = new BareManager();

        public PlayerUiTests()
        {
            SpriteBatchExtension.Init(null, 1422, 800);
        }

        static GameTime Ms(int ms)
        {
            // Only the elapsed time is set; the total game time stays zero.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        static List<GestureSample> Tap(Rectangle rect)
        {
            return new List<GestureSample> { new GestureSample(GestureType.Tap, TimeSpan.Zero, rect.Center.ToVector2(), Vector2.Zero, Vector2.Zero, Vector2.Zero) };
        }

        Player NewPlayer(int balance)
        {
            // A player with a real bar, built with null content.
            Player player = new Player(manager, null) { PlayerUI = new SlotGameBar3(manager, null) };
            player.UpdatePunkteKonto(balance);
            return player;
        }

        [Fact]
        public void BetMovesInStepsBetweenMinimumMaximumAndBalance()
        {
            Player player = NewPlayer(1000);
            // A new player starts at the minimum bet and cannot go lower.
            Assert.Equal(player.Logic.minBet, player.Logic.Einsatz);
            Assert.False(player.Logic.CanDecBet());
            // Twenty increases go past the maximum, and the bet stops at 100.
            for (int i = 0; i < 20; i++)
                player.ActionBetUpdate(true);
            Assert.Equal(100, player.Logic.Einsatz);
            Assert.False(player.Logic.CanIncBet());
            player.ActionBetUpdate(false);
            Assert.Equal(90, player.Logic.Einsatz);

            // With 35 credits the bet of 90 cannot rise. ActionUpdateEinsatz lowers it to 30, and
            // an increase keeps 30 because 40 exceeds 35.
            player.UpdatePunkteKonto(35);
            Assert.False(player.Logic.CanIncBet());
            player.ActionUpdateEinsatz();
            Assert.Equal(30, player.Logic.Einsatz);
            player.ActionBetUpdate(true);
            Assert.Equal(30, player.Logic.Einsatz);
        }

        [Fact]
        public void PaidGameTakesTheBetFreeGamesCostNothingAndKeepTheirWins()
        {
            Player player = NewPlayer(100);
            long bets = PlayerAccount.Instance.TotalBet;
            player.ActionStartGame(false);
            // 100 − 10; the account's total bet grows by the same 10.
            Assert.Equal(90, player.Logic.PunkteKonto);
            Assert.Equal(bets + 10, PlayerAccount.Instance.TotalBet);

            // With no credits the player cannot play until free games are granted.
            player.UpdatePunkteKonto(0);
            Assert.False(player.CanPlay);
            player.Logic.UpdateFreispiele(2);
            Assert.True(player.CanPlay);
            // Three free starts winning 10, 20 and 30 leave the balance at 0 and a pending win of
            // 60; the played counter reads 2, the number granted.
            for (int game = 1; game <= 3; game++)
            {
                player.ActionStartGame(true);
                player.ActionUpdateFreispiele();
                player.ActionPunkteGewinn(10 * game);
            }
            Assert.Equal((0, 2, 60), (player.Logic.PunkteKonto, player.Logic.FreispieleGespielt, player.Logic.PunkteGewinn));
            // The free games added nothing to the total bet.
            Assert.Equal(bets + 10, PlayerAccount.Instance.TotalBet);
        }

        [Fact]
        public void WinIsBookedCountingUpAndAnAbortBooksTheRestAtOnce()
        {
            Player player = NewPlayer(100);
            long wins = PlayerAccount.Instance.TotalWin;
            player.ActionPunkteGewinn(500, 1000);
            Assert.Equal(500, player.Logic.PunkteGewinn);
            // Counting starts but is not done; after 300 ms part of the win has moved, while the
            // sum stays at 100 + 500 = 600.
            player.ActionUpdatePunkteKonto(false);
            Assert.False(player.CollectingDone);
            player.Update(Ms(300));
            Assert.InRange(player.Logic.PunkteKonto, 101, 599);
            Assert.Equal(600, player.Logic.PunkteKonto + player.Logic.PunkteGewinn);
            // 5000 ms is enough to finish counting.
            player.Update(Ms(5000));
            Assert.True(player.CollectingDone);
            Assert.Equal((600, 0), (player.Logic.PunkteKonto, player.Logic.PunkteGewinn));

            player.ActionPunkteGewinn(200);
            player.ActionUpdatePunkteKonto(false);
            player.Update(Ms(50));
            // A second start while counting, then an abort books the rest at once: 600 + 200 =
            // 800. TotalWin grew by 500 + 200 = 700.
            player.ActionUpdatePunkteKonto(false);
            player.ActionAbortUpdatePunkteKonto();
            Assert.True(player.CollectingDone);
            Assert.Equal((800, 0), (player.Logic.PunkteKonto, player.Logic.PunkteGewinn));
            Assert.Equal(wins + 700, PlayerAccount.Instance.TotalWin);

            // A refill also counts in (800 + 2500 = 3300) but does not add to TotalWin.
            player.ActionRefill(2500);
            Assert.False(player.CollectingDone);
            player.Update(Ms(5000));
            Assert.True(player.CollectingDone);
            Assert.Equal(3300, player.Logic.PunkteKonto);
            Assert.Equal(wins + 700, PlayerAccount.Instance.TotalWin);
        }

        [Fact]
        public void LadderDoublesWithEvenOddsAndALossEndsTheGame()
        {
            Ladder ladder = new Ladder(manager, null, "Core/Textures/ladder");
            int doubled = 0;
            // 1000 single pushes from 100; between 400 and 600 doublings is asserted for even
            // odds.
            for (int i = 0; i < 1000; i++)
            {
                ladder.Start(100);
                ladder.Push();
                doubled += ladder.Punkte == 200 ? 1 : 0;
            }
            Assert.InRange(doubled, 400, 600);

            int looses = 0, afterLoose = 0;
            ladder.OnLoose += (s, e) => looses++;
            ladder.AfterLoose += (s, e) => afterLoose++;
            ladder.Start(100);
            // Each push doubles the stake until a loss ends the game.
            for (int expected = 100; !ladder.GameOver; expected *= 2)
            {
                Assert.Equal(expected, ladder.Punkte);
                ladder.Push();
            }
            // A push after the loss changes nothing; OnLoose fired once, and AfterLoose waits
            // until Update passes 2000 ms.
            ladder.Push();
            Assert.Equal((0, 1, 0), (ladder.Punkte, looses, afterLoose));
            ladder.Update(Ms(2000));
            Assert.Equal(1, afterLoose);
        }

        [Fact]
        public void LadderButtonsAskForAGambleAndCollectOnce()
        {
            Ladder ladder = new Ladder(manager, null, "Core/Textures/ladder");
            int gambles = 0;
            List<int> collected = new List<int>();
            ladder.OnClickGamble += (s, e) => gambles++;
            ladder.OnClickCollect += (s, e) => collected.Add(ladder.Punkte);
            ladder.Start(50);
            // The gamble tap only raises OnClickGamble; the stake stays 50.
            ladder.HandleInput(default(TouchCollection), Tap(Ladder.GambleRect));
            Assert.Equal((1, 50), (gambles, ladder.Punkte));
            ladder.HandleInput(default(TouchCollection), Tap(Ladder.CollectRect));
            // The collect tap and the direct Collect call together raise OnClickCollect only once,
            // with 50.
            ladder.Collect();
            Assert.Equal(new[] { 50 }, collected);
        }

        [Fact]
        public void BarClicksOnlyShownEnabledButtonsOfTheSwitchedSet()
        {
            SlotGameBar3 bar = new SlotGameBar3(manager, null);
            HashSet<SlotGameBarButton> clicked = new HashSet<SlotGameBarButton>();
            bar.OnButtonClick += (s, e) => clicked.Add(e.Button);
            // Taps the centre of every button's rectangle in enum order and returns the clicked
            // buttons sorted.
            Func<SlotGameBarButton[]> tapAll = () =>
            {
                clicked.Clear();
                foreach (SlotGameBarButton button in Enum.GetValues(typeof(SlotGameBarButton)))
                    bar.HandleInput(default(TouchCollection), Tap(SlotGameBar3.ButtonRect(button)));
                return clicked.OrderBy(b => b).ToArray();
            };
            // Only the three switched-in buttons respond.
            bar.SwitchButton(new[] { SlotGameBarButton.Gamble, SlotGameBarButton.Collect, SlotGameBarButton.BetInc });
            Assert.Equal(new[] { SlotGameBarButton.BetInc, SlotGameBarButton.Collect, SlotGameBarButton.Gamble }, tapAll());
            // Gamble, now disabled, and BetInc, now switched off, no longer click, so only Collect
            // is left.
            bar.EnableButton(SlotGameBarButton.Gamble, false);
            Assert.False(bar.ButtonIsEnabled(SlotGameBarButton.Gamble));
            bar.SwitchButton(SlotGameBarButton.BetInc, false);
            Assert.Equal(new[] { SlotGameBarButton.Collect }, tapAll());
        }

        static void Login(PlayerAccount account, bool withServer)
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so the port is free for
            // the server, or has no listener when withServer is false.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            account.ServerUrl = "http://127.0.0.1:" + port + "/";
            if (!withServer)
            {
                account.Net_Login();
                return;
            }
            // The server exists only for the login and is disposed right after it.
            using (new GameServer.Server(port))
                account.Net_Login();
        }

        [Fact]
        public void MenuOffersItsItemsAndCannotCloseWhenInternetIsNeeded()
        {
            PlayerAccount account = PlayerAccount.Instance;
            string url = account.ServerUrl;
            MainMenuDialog menu = new MainMenuDialog(manager, null);
            List<string> raised = new List<string>();
            menu.OnNewGame += (s, e) => raised.Add("new");
            menu.OnCloseMenu += (s, e) => raised.Add("close");
            menu.OnHide += (s, e) => raised.Add("hide");
            Func<string[]> keys = () => menu.Items.Select(i => i.Key).ToArray();
            Action<string> tap = key => menu.HandleInput(default(TouchCollection), Tap(menu.Items.First(i => i.Key == key).Rect));
            // finally restores the online login and the original URL even when an assert fails.
            try
            {
                Login(account, true);
                menu.Show();
                // One second of transition finishes the show animation.
                menu.UpdateTransition(TimeSpan.FromSeconds(1));
                Assert.True(menu.CanClose);
                Assert.Equal(new[] { "menu_sound_on", "menu_music_on", "menu_newgame", "menu_fullversion", "menu_back" }, keys());
                tap("menu_sound_on");
                tap("menu_music_on");
                Assert.False(manager.SoundManager.SoundEnabled || manager.SoundManager.MusicEnabled);
                Assert.Equal(new[] { "menu_sound_off", "menu_music_off" }, keys().Take(2));
                tap("menu_newgame");
                tap("menu_back");
                menu.Hide();
                menu.UpdateTransition(TimeSpan.FromSeconds(1));
                // The events arrive in order: new game, close, hide.
                Assert.Equal(new[] { "new", "close", "hide" }, raised);

                // An offline login makes the menu impossible to close; after the offline items are
                // shown, Hide leaves it visible.
                Login(account, false);
                Assert.False(menu.CanClose);
                menu.Show();
                menu.UpdateTransition(TimeSpan.FromSeconds(1));
                Assert.Equal(new[] { "menu_offline", "menu_purchase", "menu_back" }, keys());
                menu.Hide();
                menu.UpdateTransition(TimeSpan.FromSeconds(1));
                Assert.True(menu.Visible);
            }
            finally
            {
                Login(account, true);
                account.ServerUrl = url;
            }
        }
    }
}
