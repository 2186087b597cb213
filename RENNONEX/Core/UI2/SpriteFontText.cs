using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Widgets;

namespace RENNONEX.Core.UI2
{
    /// <summary>
    /// A text in a sprite font that can count a number up. Its owner need not add it to the
    /// manager: the font is loaded from the ContentName content at the first Draw if nobody
    /// loaded it, and the count moves on with Update.
    /// </summary>
    public class SpriteFontText : Widget
    {
        private readonly string assetName;
        private readonly RENNONEX.Core.UI.Counter counter = new RENNONEX.Core.UI.Counter();
        private SpriteFont font;

        public SpriteFontText(IWidgetManager manager, IWidget parent, string assetName)
            : base(manager, parent)
        {
            this.assetName = assetName;
            TextColor = Color.White;
            Text = "";
        }

        public Color TextColor { get; set; }
        public TextAlignment Alignment { get; set; }
        public int Spacing { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Counts the shown number from the number in Text to the value over the time.
        /// </summary>
        public void AnimateValue(int value, TimeSpan time)
        {
            int from;
            int.TryParse(Text, out from);
            counter.Start(from, value, time.TotalMilliseconds);
            Text = counter.Value.ToString();
        }

        /// <summary>Shows the end value of a running count at once.</summary>
        public void AbortAnimation()
        {
            if (counter.Running)
            {
                counter.Stop();
                Text = counter.Value.ToString();
            }
        }

        public override void LoadContent(ContentManager content)
        {
            font = content.Load<SpriteFont>(assetName);
        }

        public override void UnLoadContent()
        {
            font = null;
        }

        public override void Update(GameTime gameTime)
        {
            if (counter.Running)
            {
                counter.Update(gameTime);
                Text = counter.Value.ToString();
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (font == null)
                LoadContent(manager.ContentByName(ContentName));
            font.Spacing = Spacing;
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                RENNONEX.Core.UI.TextHelper.DrawText(spriteBatch, font, Text, TopLeft, (RENNONEX.Core.UI.TextAlignment)Alignment, 1f, TextColor * transitionPosition);
            }
            finally
            {
                spriteBatch.End();
            }
        }
    }
}
