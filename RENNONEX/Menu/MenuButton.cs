/*
 * Shows an image at TopLeft and raises OnClick for each tap inside the image's bounds while
 * Enabled is true. LoadContent loads the texture named in the constructor, and it must run before
 * HandleInput or Draw, since both read that texture.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;

namespace RENNONEX.Menu
{
    /// <summary>
    /// An image button at TopLeft: a tap on it raises OnClick while it is enabled.
    /// </summary>
    public class MenuButton : Widget
    {
        private readonly string assetName;
        private Texture2D texture;

        public event EventHandler OnClick;

        public MenuButton(IWidgetManager manager, IWidget parent, string assetName)
            : base(manager, parent)
        {
            this.assetName = assetName;
            // A new button is enabled; switching Enabled off greys it and makes it ignore taps.
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public override void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>(assetName);
        }

        public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
            // The hit area is the texture's own size placed at TopLeft, so a 200 x 80 image at
            // (10, 20) takes taps from x 10 to 209 and y 20 to 99.
            Rectangle rect = new Rectangle(TopLeft.ToPoint(), texture.Bounds.Size);
            // Each tap of this frame is checked on its own, so two taps on the button raise
            // OnClick twice.
            foreach (Point tap in UIHelper.Taps(gestures))
                if (Enabled && rect.Contains(tap) && OnClick != null)
                    OnClick(this, EventArgs.Empty);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                // A disabled button is tinted gray, still scaled by transitionPosition.
                spriteBatch.Draw(texture, TopLeft, Enabled ? FadeColor : Color.Gray * transitionPosition);
            }
            finally
            {
                spriteBatch.End();
            }
        }
    }
}
