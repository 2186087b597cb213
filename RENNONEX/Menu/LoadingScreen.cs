using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;

namespace RENNONEX.Menu
{
    /// <summary>
    /// The start screen shown while the game loads. It loads itself from its ContentName content
    /// at its first update, on the game thread, as the manager loads only other widgets.
    /// </summary>
    public class LoadingScreen : Widget
    {
        private Texture2D texture;
        private SpriteFont font;

        public LoadingScreen(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            ManualLoading = true;
        }

        /// <summary>True once it has been shown for its fade-in time.</summary>
        public bool CanClose
        {
            get { return texture != null && State == WidgetState.Active; }
        }

        public override void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>("Menu/startscreen");
            font = content.Load<SpriteFont>("Core/Fonts/font");
        }

        public override void Update(GameTime gameTime)
        {
            if (texture == null)
                ManualLoadContent(manager.ContentByName(ContentName));
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (texture == null)
                return;
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                spriteBatch.Draw(texture, manager.ScreenRect, FadeColor);
                TextHelper.DrawText(spriteBatch, font, "LOADING...", new Vector2(manager.ScreenRect.Center.X, 700), TextAlignment.taCenter, 1f, FadeColor);
            }
            finally
            {
                spriteBatch.End();
            }
        }
    }
}
