using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.SpriteBatchExt;
using SpriteSheetRuntime;
using Wizard.Reels;

namespace Wizard.Objects
{
    /// <summary>
    /// A slot animation that shows the frames of a sprite sheet, one after another, at the given
    /// frames per second.
    /// </summary>
    public class SymbolMovieAnimation : SlotAnimation
    {
        private readonly string assetName;
        private volatile SpriteSheet sheet;
        /// <summary>The sheet frame of the animation's first frame.</summary>
        protected int firstFrame;

        public SymbolMovieAnimation(string assetName, int frameCount, int fps, SlotAnimationType type)
            : base(frameCount, type)
        {
            this.assetName = assetName;
            animationFramesPerSecond = fps;
        }

        public override void LoadContent(ContentManager content)
        {
            SpriteSheet loaded = content.Load<SpriteSheet>(assetName);
            Width = loaded.SourceRectangle(firstFrame).Width;
            Height = loaded.SourceRectangle(firstFrame).Height;
            sheet = loaded;
            isLoaded = true;
        }

        public override void ReleaseContent()
        {
            sheet = null;
            base.ReleaseContent();
        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 drawPosition, float scale, bool batch)
        {
            DrawFrame(spriteBatch, drawPosition, Color.White, scale, batch);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 drawPosition, Color color, bool batch)
        {
            DrawFrame(spriteBatch, drawPosition, color, ReelInfo.Scale, batch);
        }

        /// <summary>
        /// With batch, the frame is drawn in a batch of its own; otherwise in the caller's.
        /// </summary>
        private void DrawFrame(SpriteBatch spriteBatch, Vector2 drawPosition, Color color, float scale, bool batch)
        {
            SpriteSheet frames = sheet;
            if (frames == null)
                return;
            if (batch)
                SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                spriteBatch.Draw(frames.Texture, drawPosition + new Vector2(DrawOffsetX, DrawOffsetY) + scaleOffset,
                    frames.SourceRectangle(firstFrame + animationIndex), color, Rotation, Vector2.Zero, scale * Scale, SpriteEffects.None, 0);
            }
            finally
            {
                if (batch)
                    spriteBatch.End();
            }
        }
    }
}
