// Stand-in for MonoGame's Android activity (MonoGame.Framework.Android), which DesktopGL does not have.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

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
            game.Components.Add(new BackKey(game));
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

        /// <summary>
        /// Android's back key, which MonoGame's activity gives as the game pad's Back button pressed
        /// for the one read that follows: here the keyboard's Esc key. Updated before the game, each
        /// press of Esc presses Back on SDL's virtual game pad for the next update alone; holding Esc
        /// (and its key repeat) presses nothing more.
        /// </summary>
        private class BackKey : GameComponent
        {
            [DllImport("libSDL2-2.0.so.0")]
            private static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
            [DllImport("libSDL2-2.0.so.0")]
            private static extern IntPtr SDL_JoystickOpen(int index);
            [DllImport("libSDL2-2.0.so.0")]
            private static extern int SDL_JoystickSetVirtualButton(IntPtr pad, int button, byte value);
            [DllImport("libSDL2-2.0.so.0")]
            private static extern void SDL_JoystickUpdate();

            // A game controller (type 1) of the standard layout, whose button 4 is Back.
            private readonly IntPtr pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
            private bool escDown, pressed;

            public BackKey(Game game)
                : base(game)
            {
                UpdateOrder = int.MinValue;
                game.Window.KeyDown += (sender, e) =>
                {
                    pressed |= e.Key == Keys.Escape && !escDown;
                    escDown |= e.Key == Keys.Escape;
                };
                game.Window.KeyUp += (sender, e) => escDown &= e.Key != Keys.Escape;
            }

            public override void Update(GameTime gameTime)
            {
                SDL_JoystickSetVirtualButton(pad, 4, (byte)(pressed ? 1 : 0));
                SDL_JoystickUpdate();
                pressed = false;
            }
        }
    }
}
