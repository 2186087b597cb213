/*
 * Draws one expanding, fading glow sprite. Start records the position, texture and a delay, then
 * starts an 800 ms animation. Update counts the delay down by one per call before advancing the
 * animation. Draw grows the scale and lowers the alpha as the animation's Position moves, and
 * Enabled simply mirrors the animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using RENNONEX.Core.Animation;

namespace Wizard.Core.Particles
{
	public class ParticleGlowEffect
	{
		private Vector2 drawPosition;
		private Texture2D texture;
		private TimeBasedAnimation animation = new TimeBasedAnimation();
		private int delay;

		public bool Enabled
		{
			get
			{
				return animation.Enabled;
			}
		}

		public Color Color = Color.White;
		public float Scale = 1f;
		public bool BlendAdditive = false;
		public int Layer = 0;

		public void Start(Vector2 position, Texture2D texture, int delay)
		{
			this.texture = texture;
			this.drawPosition = position;
			this.delay = delay;
			animation.Start(TimeSpan.FromMilliseconds (800), 1);
		}

		public void Update(GameTime gameTime)
		{
			if (delay > 0)
			{
				--delay;
				return;
			}

			animation.Update(gameTime);
		}

		public void Draw(SpriteBatch batch)
		{
			if (animation.Enabled)
			{
				if (delay > 0)
					return;

				// When the delay reaches zero, Draw marks it -1 and skips this one frame, so
				// drawing begins on the following call.
				if (delay == 0)
				{
					delay = -1;
					return;
				}

				float scale = Scale + animation.Position;
				// The offset keeps texture point (64,64) fixed at drawPosition + (64,64) while the
				// scale grows. At scale 1.5 the offset is -32, and 64 × 1.5 − 32 = 64.
				batch.Draw(texture, drawPosition + new Vector2(64 - 64 * scale, 64 - 64 * scale), null, Color * (1f - animation.Position), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			}
		}
	}
}
