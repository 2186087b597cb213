using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RENNONEX.Core.UI
{
    /// <summary>
    /// Draws a text into a sprite batch that is already begun, anchored by its alignment.
    /// </summary>
    public static class TextHelper
    {
        /// <summary>The position is the top of the text.</summary>
        public static void DrawText(SpriteBatch batch, SpriteFont font, string text, Vector2 position, TextAlignment alignment, float scale, Color color)
        {
            Draw(batch, font, text, position, alignment, scale, color, 0f);
        }

        /// <summary>The position is the vertical middle of the text.</summary>
        public static void DrawTextEx(SpriteBatch batch, SpriteFont font, string text, Vector2 position, TextAlignment alignment, float scale, Color color)
        {
            Draw(batch, font, text, position, alignment, scale, color, 0.5f);
        }

        private static void Draw(SpriteBatch batch, SpriteFont font, string text, Vector2 position, TextAlignment alignment, float scale, Color color, float vertical)
        {
            Vector2 size = font.MeasureString(text);
            Vector2 origin = new Vector2(size.X * (int)alignment / 2f, size.Y * vertical);
            batch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
        }
    }
}
