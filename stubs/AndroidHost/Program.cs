// Stand-in for the Android system starting the app: it creates the launcher activity and drives its lifecycle.
using System;
using Egypt;

namespace AndroidHost
{
    /// <summary>
    /// Creates the launcher activity, whose create runs the game until its window closes, then destroys it.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The game names its content relative to its own folder, as on the device.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            GameActivity activity = new GameActivity();
            // A fresh start has no saved state.
            activity.PerformCreate(null);
            activity.PerformDestroy();
        }
    }
}
