using System;
using Microsoft.Xna.Framework;

namespace Wizard.Reels
{
    /// <summary>
    /// This static class defines all important reel graphic dimensions.
    /// </summary>
    public class ReelInfo
    {
        /// <summary>
        /// Width and Height are unscaled symbol pixels; RowCount is the number of visible symbol
        /// rows on a reel.
        /// </summary>
        public static int
            Width = 222,
            Height = 188,
            RowCount = 3;

        // MirrorHeight is the rows of the board; ReelStartOffset the frames between reel starts.
        public static int MirrorHeight = 3, ReelStartOffset = 2;

        public static Vector2 ReelOffset = new Vector2(0, 0);

        public static float Scale = 1.0f;

        public static int ScaledWidth
        {
            get
            {
                // Rounded to whole pixels; at Scale 1.0 this gives 222 x 188.
                return (int) Math.Round(Width * Scale);
            }
        }
        public static int ScaledHeight
        {
            get
            {
                return (int)Math.Round(Height * Scale);
            }

        }
    }
}
