/*
 * Draws one horizontal band of the reel header texture at the fixed point x 229, y 0, with
 * HeaderType choosing which band.
 */
using RENNONEX.Core;
using RENNONEX.Core.Widgets;
using RENNONEX.Core.Interfaces;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Animation;
using RENNONEX.Core.RNG;

namespace Wizard.Objects
{
    public class ReelHeader : Widget
    {
        Texture2D sheet;

        /// <summary>
        /// The enum's integer value is used as a row index into a sheet of 64-pixel-high bands
        /// stacked vertically. A value of 2 selects pixel rows 128 to 191 across the full sheet
        /// width.
        /// </summary>
        public ReelHeaderType HeaderType;

        public ReelHeader(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }

        public override void LoadContent(ContentManager content)
        {
            sheet = content.Load<Texture2D>("Games/Wizard/Textures/reelheader");
        }
        public override void UnLoadContent()
        {
            sheet = null;
        }


        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            try
            {
                spriteBatch.Draw(sheet, new Vector2(229, 0), new Rectangle(0, (int)HeaderType * 64, sheet.Width, 64), FadeColor);
            }
            finally
            {
                spriteBatch.End();
            }
        }
    }
}
