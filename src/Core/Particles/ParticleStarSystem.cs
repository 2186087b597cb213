/*
 * Produces a ring of stars flying outward from a center. ParticleStarSystem.Start spreads count
 * stars at equal angles, and AddParticle copies the system's color, blend flag, layer and scale
 * into each one. Update waits out a delay counted in calls, then moves every star and drops
 * finished ones, turning the system off when none remain. Each ParticleStar travels along the X
 * axis from Center and is rotated around Center to its own angle. After LifeTime has passed it
 * fades out and disables itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Animation;
using RENNONEX.Core.RNG;

namespace Wizard.Core.Particles
{
    public class ParticleStar
    {
		private float fade = 1f;
		/// <summary>
		/// position is the unrotated point on the X axis; drawPosition is that point rotated into
		/// place, and it is what Draw uses.
		/// </summary>
		private Vector2 position = Vector2.Zero;
		private Vector2 drawPosition = Vector2.Zero;
		private TimeSpan delta = TimeSpan.Zero;
		private int state = -1;
		private bool enabled;
		private TimeBasedAnimation animation = new TimeBasedAnimation();
		private float rot =0f;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
		}

		public Texture2D Texture;
		public float Angle;
		public TimeSpan LifeTime;
		public Vector2 Center = Vector2.Zero;
		public float Speed = 2.3f;
		public Color Color = Color.White;
		public float Scale = 1f;
		public bool BlendAdditive = false;
		public int Layer =0;

		public void Start()
		{
			position = Center;
			state = 0;
			enabled = true;
			delta = TimeSpan.Zero;
			rot = 0f;
		}
		
		public void Draw (SpriteBatch batch)
		{
			batch.Draw (Texture, drawPosition, null, Color * fade, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
		}
		
		public void Update (GameTime gameTime)
		{
			if (enabled)
			{
				// Movement is applied per call, not scaled by elapsed time.
				position.X += Speed;
				drawPosition = RotateVector2(position ,MathHelper.ToRadians(Angle), Center);
				drawPosition = RotateVector2(drawPosition ,rot, Center);

				// A Speed above 2.3 drops by 0.1 on each update, and anything below 2.3 is raised
				// to 2.3. For example, a star started at 3 slows over about seven updates and then
				// settles at 2.3.
				if(Speed > 2.3f)
					Speed = Speed - 0.1f;
				else if(Speed < 2.3f)
					Speed = 2.3f;

				switch (state)
				{
				case 0:
					delta += gameTime.ElapsedGameTime;
					if (delta > LifeTime)
					{
						state = 1;
						animation.Start(TimeSpan.FromMilliseconds (400), -1);
					}
					break;
				case 1:
					if (animation.Enabled)
					{
						animation.Update(gameTime);
						if(!animation.Enabled)
						{
							state = -1;
							enabled = false;
						}
						fade = animation.Position;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Rotates point around pivot by the given radians using the standard 2D rotation. With
		/// pivot (0,0), point (1,0) and 90 degrees, the result is about (0,1), which points
		/// straight down on a Y-down screen.
		/// </summary>
		private Vector2 RotateVector2(Vector2 point, float radians, Vector2 pivot) {
			float cosAng = (float)Math.Cos(radians);
			float sinAng = (float)Math.Sin(radians);
			Vector2 offset;
			offset.X = point.X - pivot.X;
			offset.Y = point.Y - pivot.Y;
			return new Vector2 { 
				X = ((offset.X * cosAng) - (offset.Y * sinAng)) + pivot.X, 
				Y = ((offset.X * sinAng) + (offset.Y * cosAng)) + pivot.Y 
			}; 
		}
    }

	public class ParticleStarSystem
	{
		private List<ParticleStar> particles = new List<ParticleStar>();
		private bool enabled;
		private int delay;

		public Color ParticleColor = Color.White;
		public float Scale = 1f;
		public bool ParticleBlendAdditive = false;
		public int ParticleLayer = 0;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
		}

		public void Start(Vector2 center, Texture2D texture, int count, int delay)
		{
			// Angles start one step in, not at zero, and end at 360: a count of 8 gives 45, 90, …
			// 360 degrees. With a count of 0, no stars are made, and the system switches off on
			// its first update after the delay.
			float step = 360 / (float)count;
			float rotation = step;
			this.delay = delay;

			for (int a = 0; a < count; ++a)
			{
				// Default star lifetime and start speed, used when the caller supplies none.
				AddParticle(texture, center, rotation, TimeSpan.FromMilliseconds (560), 2.3f);
				rotation += step;
			}

			enabled = true;
		}

		public void Start(Vector2 center, Texture2D texture, int count, int delay, TimeSpan lifeTime, float speed)
		{
			float step = 360 / (float)count;
			float rotation = step;
			this.delay = delay;

			for (int a = 0; a < count; ++a)
			{
				AddParticle(texture, center, rotation, lifeTime, speed);
				rotation += step;
			}

			enabled = true;
		}

		public void Update(GameTime gameTime)
		{
			if (enabled)
			{
				// The delay counts Update calls, not milliseconds; while it runs, the stars
				// neither move nor age.
				if (delay > 0)
				{
					--delay;
					return;
				}

				// Update
				List<ParticleStar> deletes = new List<ParticleStar>();
				for (int a = 0; a < particles.Count; ++a)
				{
					if (particles[a].Enabled)
					{
						particles[a].Update(gameTime);
						if (!particles[a].Enabled)
						{
							deletes.Add(particles[a]);
						}
					}
				}

				for (int a = 0; a < deletes.Count; ++a)
				{
					particles.Remove(deletes[a]);
				}
				enabled = particles.Count > 0;
			}
		}

		public void Draw(SpriteBatch batch)
		{
			if (enabled)
			{
				if (delay > 0)
					return;

				// At the end of the delay, one more Draw call is skipped while delay is set to -1,
				// so the stars first appear on the next call.
				if (delay == 0)
				{
					delay = -1;
					return;
				}

				for (int a = 0; a < particles.Count; ++a)
				{
					if (particles[a].Enabled)
					{
						particles[a].Draw(batch);
					}
				}
			}
		}

		protected void AddParticle(Texture2D texture, Vector2 center, float angle, TimeSpan lifeTime, float speed)
		{
			ParticleStar star = new ParticleStar();
			star.Texture = texture;
			star.Center = center;
			star.Angle = angle;
			star.LifeTime = lifeTime;
			star.Color = ParticleColor;
			star.BlendAdditive = ParticleBlendAdditive;
			star.Layer = ParticleLayer;
			star.Scale = Scale;
			star.Speed = speed;
			// Start copies Center into the star's position, so Center must be set before Start is
			// called.
			star.Start();
			particles.Add(star);
		}
	}
}
