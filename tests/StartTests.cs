using System.Reflection;
using System.Threading;
using Egypt;
using Microsoft.Xna.Framework;
using RENNONEX.Core.AdNetworks.AdMob;
using RENNONEX.Core.Localization;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Store;
using RENNONEX.Core.Widgets;
using RENNONEX.Menu;
using RENNONEX.UI;
using Wizard.GameScreens;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class StartTests
    {
        /// <summary>
        /// The host's part: the launcher activity's create sets up billing and ads and runs the
        /// game until it exits; a watcher ends it once the game screen is shown with the bar.
        /// </summary>
        [Fact]
        public void ActivityLoadsThenShowsTheGameScreenWithTheBarAndAnAd()
        {
            // Must run on the test thread before the activity builds its game.
            GameDriver.ReadyMonoGame();
            using (GameServer.Server server = GameDriver.StartServer())
            {
                PlayerAccount.Instance.Trial = true;
                GameActivity activity = new GameActivity();
                // Doubles as the watcher's stop flag: it stays null until the watcher sees the
                // finished screen.
                string status = null;
                Thread watcher = new Thread(() =>
                {
                    // Read by reflection because the property is not public; it yields null until
                    // the activity creates the game.
                    PropertyInfo current = typeof(Game).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic);
                    while (status == null)
                    {
                        Thread.Sleep(50);
                        SlotmachineGame game = current.GetValue(null) as SlotmachineGame;
                        if (game == null || game.Components.Count < 1)
                            continue;
                        GameScreen screen = GameDriver.Widget<GameScreen>(game);
                        // The bar is sought only once a screen exists, so the check below reaches
                        // screen.State only with a non-null screen.
                        SlotGameBar3 bar = screen == null ? null : GameDriver.Widget<SlotGameBar3>(game);
                        if (bar != null && bar.Visible && screen.State == WidgetState.Active && GameDriver.Widget<LoadingScreen>(game) == null)
                        {
                            status = bar.StatusText;
                            game.Exit();
                        }
                    }
                });
                watcher.Start();
                // Blocks until the watcher's Exit ends the game's run.
                activity.PerformCreate(null);
                Assert.Equal(MultiLanguageSupport.GetLocalizedString("status_gameover"), status);
                Assert.True(StoreManager.Initialized);
                Assert.Equal(1, AdMobInterstitial.Interstitial.Shows);
                activity.PerformDestroy();
                Assert.False(StoreManager.Initialized);
            }
        }
    }
}
