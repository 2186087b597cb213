/*
 * Runs a falling confetti effect. ConfettiEffects is a widget that owns a list of ParticleConfetti
 * pieces. It creates them one at a time in Start or 90 at a time through StartRandom, advances and
 * prunes them in Update, and draws the live ones inside one sprite batch. Each piece falls by its
 * Speed on every update and spins; once its LifeTime has passed it fades out through a time-based
 * animation and then disables itself, so the widget removes it. LoadContent must run before any
 * Start call, because each new piece takes the texture loaded there.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using RENNONEX.Core.Animation;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.RNG;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Widgets;

namespace Wizard.Core.Particles
{
    public class ParticleConfetti
    {
		private float fade = 1f;
		private TimeSpan delta = TimeSpan.Zero;
		/// <summary>
		/// State machine value: -1 means idle or finished, 0 means falling until LifeTime has
		/// passed, and 1 means fading out.
		/// </summary>
		private int state = -1;
		private bool enabled;
		private TimeBasedAnimation animation = new TimeBasedAnimation();
		private SpriteEffects effect;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
		}

		public Texture2D Texture;
		public float Speed = 3f;
		public float Angle;
		public TimeSpan LifeTime;
		public Color Color = Color.White;
		public float Scale = 1f;
		public Vector2 Position;
		public bool BlendAdditive = false;
		public int Layer =0;

		public void Start()
		{
			state = 0;
			enabled = true;
			delta = TimeSpan.Zero;
			// Angle is held in degrees; Draw converts it to radians.
			Angle = CasinoRNG.GetNumberRange (0, 360);
			Speed = 2.7f;
			Scale = CasinoRNG.GetNumberRange(50, 101) / 100f;

			// Two independent draws pick the flip. Above 5 on the first draw gives a vertical
			// flip; otherwise, below 5 on a second draw gives a horizontal flip. If neither holds,
			// the previous effect is kept, which for a new piece is none.
			if (CasinoRNG.GetNumberRange (0, 10) > 5) 
			{
				effect = SpriteEffects.FlipVertically;
			}
			else if(CasinoRNG.GetNumberRange (0, 10) < 5) 
			{
				effect = SpriteEffects.FlipHorizontally;
			}
		}
		
		public void Draw (SpriteBatch batch)
		{
			// The origin is Vector2.Zero, so each piece spins around its texture's top-left corner
			// rather than its middle.
			batch.Draw (Texture, Position, null, Color * fade, MathHelper.ToRadians(Angle), Vector2.Zero, Scale, effect, 0f);
		}
		
		/// <summary>
		/// Movement is applied per call and not scaled by elapsed time, so the fall speed follows
		/// the update rate; only the LifeTime countdown uses real elapsed time.
		/// </summary>
		public void Update (GameTime gameTime)
		{
			if (enabled)
			{
				Position.Y += Speed;
				Position.X += 0.02f;
				Angle += 0.5f;
				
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
						// fade multiplies the color in Draw, so the piece's opacity follows the
						// animation's Position from here on.
						fade = animation.Position;
					}
					break;
				}
			}
		}
    }

	public class ConfettiEffects : Widget
	{
		private List<ParticleConfetti> items = new List<ParticleConfetti>();
		private bool enabled;
		private Texture2D textureParticle;

		public string TextureParticleName = @"Core/Textures/particleConfetti";

		public ConfettiEffects(IWidgetManager manager, IWidget parent)
			: base(manager, parent)
		{
		}

		public void Start(Vector2 position, int delay, float scale, Color color)
		{
			ParticleConfetti particle = new ParticleConfetti();
			particle.Color = color;
			particle.Scale = scale;
			particle.Position = position;
			particle.Texture = textureParticle;
			particle.LifeTime = TimeSpan.FromSeconds(7);
			// Start runs after the assignments above and sets its own Speed and Scale, so those
			// two values come from Start, while Color, Position, Texture and LifeTime stay as set
			// here.
			particle.Start();
			items.Add(particle);
			enabled = true;
		}

		public void StartRandom()
		{
			Color[] colors = {Color.Blue, Color.Yellow, Color.Red, Color.Fuchsia, Color.White, Color.Lime};
			for(int i = 0; i < 90; i++)
			{
				// Pieces begin above the top edge (negative Y) at a random X, so they fall into
				// view at staggered times.
				Vector2 pos = new Vector2(0, -CasinoRNG.GetNumberRange(30, 400));
				pos.X = CasinoRNG.GetNumberRange(0, 800);
				Start(pos , CasinoRNG.GetNumberRange(0, 100), 1, colors[CasinoRNG.GetNumberRange(0, 6)]);
			}
			
		}
		
		public void StartRandom(Color color)
		{
			for(int i = 0; i < 90; i++)
			{
				Vector2 pos = new Vector2(0, -CasinoRNG.GetNumberRange(30, 400));
				pos.X = CasinoRNG.GetNumberRange(0, 800);
				Start(pos , CasinoRNG.GetNumberRange(0, 100), 1, color);
			}
			
		}

		public override void LoadContent(ContentManager content)
		{
			textureParticle = content.Load<Texture2D>(TextureParticleName);
		}
		
		public override void Update(GameTime gameTime)
		{
			if (enabled)
			{
				List<ParticleConfetti> deletes = new List<ParticleConfetti>();
				// Finished pieces are collected first and removed after the loop, so removal does
				// not shift the indexes being walked.
				for (int a = 0; a < items.Count; ++a)
				{
					if (items[a].Enabled)
					{
						items[a].Update(gameTime);
						if (!items[a].Enabled)
						{
							deletes.Add(items[a]);
						}
					}
				}
				for (int a = 0; a < deletes.Count; ++a)
				{
					items.Remove(deletes[a]);
				}
				// Once the list is empty, the widget stops updating and drawing pieces until the
				// next Start.
				enabled = items.Count > 0;
			}

			base.Update(gameTime);
		}
		
		public override void Draw(SpriteBatch spriteBatch)
		{
			Draw(spriteBatch, 0);
		}

		public void Stop()
		{
			enabled = false;
			items.Clear();
			Visible = false;
		}

		protected void Draw(SpriteBatch batch, int layer)
		{
			if (enabled)
			{
				// Normal draw
				batch.Begin();
				// The finally block ends the batch even if a draw throws, so Begin is never left
				// unmatched for the next frame.
				try
				{
					for (int a = 0; a < items.Count; ++a)
					{
						if (items[a].Enabled)
						{
							items[a].Draw(batch);
						}
					}
				}
				finally
				{
					batch.End();
				}
			}
		}
	}
}
