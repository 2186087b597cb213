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
            Game game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            if (game == null)
            {
                return;
            }
            object platform = typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, active);
        }
    }
}
