using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.SpriteBatchExt;

namespace RENNONEX.Core.UI
{
    /// <summary>
    /// What the button widgets share: the taps of a frame on the virtual screen, and a button drawn
    /// as its texture with its caption in the middle, shrunk to fit.
    /// </summary>
    internal static class UIHelper
    {
        public static IEnumerable<Point> Taps(List<GestureSample> gestures)
        {
            foreach (GestureSample gesture in gestures)
                if (gesture.GestureType == GestureType.Tap)
                    yield return SpriteBatchExtension.Transform(gesture.Position).ToPoint();
        }

        public static void DrawButton(SpriteBatch batch, Texture2D texture, SpriteFont font, Rectangle rect, string caption, Color color)
        {
            float scale = MathHelper.Min(0.8f, (rect.Width - 12) / font.MeasureString(caption).X);
            batch.Draw(texture, rect, color);
            TextHelper.DrawTextEx(batch, font, caption, rect.Center.ToVector2(), TextAlignment.taCenter, scale, Color.White * (color.A / 255f));
        }
    }
}
