/*
 * Shows a text centred on the screen until the time given to Show runs out. Show stores the text,
 * starts the timer and makes the widget visible. Each Update advances the timer and sets Visible
 * to whether it still runs, so the message hides itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Timer;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;

namespace RENNONEX.UI
{
    /// <summary>
    /// A message in the middle of the screen, shown for a time.
    /// </summary>
    public class Notifier : Widget
    {
        private readonly SimpleTimer timer = new SimpleTimer();
        private SpriteFont font;
        /// <summary>
        /// Starts empty so Draw has a string before the first Show.
        /// </summary>
        private string text = "";

        public Notifier(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }

        public void Show(string text, TimeSpan time)
        {
            this.text = text;
            timer.Start(time);
            Visible = true;
        }

        public override void LoadContent(ContentManager content)
        {
            font = content.Load<SpriteFont>("Gamebar/fontMessage");
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
            Visible = timer.Enabled;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Vector2 at = manager.ScreenRect.Center.ToVector2();
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                // A black copy, 3 pixels right and down, is drawn first and shows as a shadow
                // behind the text.
                TextHelper.DrawTextEx(spriteBatch, font, text, at + new Vector2(3, 3), TextAlignment.taCenter, 1f, Color.Black * transitionPosition);
                TextHelper.DrawTextEx(spriteBatch, font, text, at, TextAlignment.taCenter, 1f, FadeColor);
            }
            finally
            {
                spriteBatch.End();
            }
        }
    }
}
