// Stand-in for MonoGame's Android activity (MonoGame.Framework.Android), which DesktopGL does not have.
using System.Reflection;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The activity a MonoGame game runs in: pausing it deactivates the running game, resuming it
    /// activates the game again.
    /// </summary>
    public class AndroidGameActivity : Android.App.Activity
    {
        private static bool settingActive;

        /// <summary>
        /// The game's view is its window here: when the window loses or gets the focus, as when the
        /// user leaves or returns to the app, the activity pauses or resumes.
        /// </summary>
        public override void SetContentView(Android.Views.View view)
        {
            base.SetContentView(view);
            Game game = RunningGame();
            game.Deactivated += (sender, e) => { if (!settingActive) PerformPause(); };
            game.Activated += (sender, e) => { if (!settingActive) PerformResume(); };
        }

        protected override void OnPause()
        {
            SetGameActive(false);
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetGameActive(true);
        }

        /// <summary>
        /// MonoGame's own activity sets its platform's IsActive, which raises the game's
        /// Activated or Deactivated; both are internal to MonoGame.
        /// </summary>
        private static void SetGameActive(bool active)
        {
            Game game = RunningGame();
            if (game == null)
            {
                return;
            }
            object platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
            settingActive = true;
            platform.GetType().GetProperty("IsActive").SetValue(platform, active);
            settingActive = false;
        }

        private static Game RunningGame()
        {
            return (Game)typeof(Game).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }
    }
}
