/*
 * Plays burst effects built from a ring of stars (ParticleStarSystem) and an expanding glow
 * (ParticleGlowEffect) at given positions. Each Start overload builds one or both, copies color,
 * scale, blend mode and layer into them before calling their own Start, and appends them to two
 * lists. Update advances both lists, drops finished entries and switches the widget off when both
 * are empty. Draw renders layer 0 in two sprite batches: normal blending first, then additive.
 * LoadContent must run first so that the textures handed to new effects exist.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Widgets;
using RENNONEX.Core.SpriteBatchExt;

namespace Wizard.Core.Particles
{
	public class ParticleEffects : Widget
	{
		private List<ParticleStarSystem> items = new List<ParticleStarSystem>();
		private List<ParticleGlowEffect> glows = new List<ParticleGlowEffect>();
		private bool enabled;
		private Texture2D textureParticle;
		private Texture2D textureParticleGlow;

		public string ParticleTextureName = @"Textures/particle";

		public ParticleEffects(IWidgetManager manager, IWidget parent)
			: base(manager, parent)
		{
		}

		/// <summary>
		/// The star ring and the glow share color, scale, position and delay, so the glow appears
		/// together with the stars at the burst center.
		/// </summary>
		public void Start(Vector2 position, int count, int delay, float scale, Color color)
		{
			ParticleStarSystem particle = new ParticleStarSystem();
			particle.ParticleColor = color;
			particle.Scale = scale;
			particle.Start(position, textureParticle, count, delay);
			items.Add(particle);

			ParticleGlowEffect glow = new ParticleGlowEffect();
			glow.Color = color;
			glow.Scale = scale;
			glow.Start(position, textureParticleGlow, delay);
			glows.Add(glow);

			enabled = true;
		}

		/// <summary>
		/// Same as the overload above, but it passes the star lifetime and start speed through
		/// instead of using the star system's defaults.
		/// </summary>
		public void Start(Vector2 position, int count, int delay, float scale, Color color, TimeSpan lifeTime, float speed)
		{
			ParticleStarSystem particle = new ParticleStarSystem();
			particle.ParticleColor = color;
			particle.Scale = scale;
			particle.Start(position, textureParticle, count, delay, lifeTime, speed);
			items.Add(particle);

			ParticleGlowEffect glow = new ParticleGlowEffect();
			glow.Color = color;
			glow.Scale = scale;
			glow.Start(position, textureParticleGlow, delay);
			glows.Add(glow);

			enabled = true;
		}

		public void Start(Vector2 position, int count, int delay, 
		                  bool useParticle, bool useGlow, float scale)
		{
			if (useParticle)
			{
				ParticleStarSystem particle = new ParticleStarSystem();
				particle.Scale = scale;
				particle.Start(position, textureParticle, count, delay);
				items.Add(particle);
			}

			if (useGlow)
			{
				ParticleGlowEffect glow = new ParticleGlowEffect();
			glow.Scale = scale;
				glow.Start(position, textureParticleGlow, delay);
				glows.Add(glow);
			}

			// This overload assigns enabled instead of setting it to true. A call with both flags
			// false therefore stops updating and drawing of effects still in the lists until
			// another Start.
			enabled = useParticle | useGlow;
		}

		public void Start(Vector2 position, int count, int delay, 
		                  bool useParticle, Color particleColor, bool particleBlendAdditive,
		                  bool useGlow, Color glowColor, bool glowBlendAdditive,
		                  int layer, float scale)
		{
			if (useParticle)
			{
				// Color, blend mode and layer are set before Start because AddParticle copies them
				// into each star as it is created.
				ParticleStarSystem particle = new ParticleStarSystem();
				particle.Scale = scale;
				particle.ParticleColor = particleColor;
				particle.ParticleBlendAdditive = particleBlendAdditive;
				particle.ParticleLayer = layer;
				particle.Start(position, textureParticle, count, delay);
				items.Add(particle);
			}

			if (useGlow)
			{
				ParticleGlowEffect glow = new ParticleGlowEffect();
				glow.Scale = scale;
				glow.Color = glowColor;
				glow.BlendAdditive = glowBlendAdditive;
				glow.Layer = layer;
				// The glow is shifted 40 pixels left and up from the burst position; its own Draw
				// then adds a scale-dependent offset on top of that.
				glow.Start(new Vector2(position.X - 40, position.Y - 40), textureParticleGlow, delay);
				glows.Add(glow);
			}

			enabled = useParticle | useGlow;
		}

		public override void LoadContent(ContentManager content)
		{
			textureParticle = content.Load<Texture2D>(@"Core/Textures/particle");
			textureParticleGlow = content.Load<Texture2D>(@"Core/Textures/particleglow");
		}
		
		public override void Update(GameTime gameTime)
		{
			if (enabled)
            {
				// Particles
                List<ParticleStarSystem> deletes = new List<ParticleStarSystem>();
                // Finished entries are gathered and removed after each loop, so removal does not
                // disturb the indexes being walked.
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

				// Glow
				List<ParticleGlowEffect> deletesGlow = new List<ParticleGlowEffect>();
				for (int a = 0; a < glows.Count; ++a)
				{
					if (glows[a].Enabled)
					{
						glows[a].Update(gameTime);
						if (!glows[a].Enabled)
							deletesGlow.Add(glows[a]);
					}
				}
				for (int a = 0; a < deletesGlow.Count; ++a)
				{
					glows.Remove(deletesGlow[a]);
				}

				// The widget stays on while either list still has entries.
				enabled = items.Count > 0 || glows.Count > 0;
            }

			base.Update(gameTime);
		}

		public override void Draw(SpriteBatch spriteBatch)
		{
			// Only effects on layer 0 are drawn through this override.
			Draw (spriteBatch, 0);
		}
		
		public void Stop()
		{
			// Stop clears both lists and hides the widget. A later Start refills the lists and
			// turns enabled on, but it does not touch Visible.
			enabled = false;
			items.Clear();
			glows.Clear();
			Visible = false;
		}

		protected void Draw(SpriteBatch batch, int layer)
		{
			if (enabled)
			{
				// Normal draw
				batch.Begin();
				try
				{
					// In each pass, glows are drawn before stars, so stars appear on top.
					for (int a = 0; a < glows.Count; ++a)
					{
						// Each entry has a single blend flag, so it is drawn in exactly one of the
						// two passes, and only when its layer matches.
						if (glows[a].Enabled && !glows[a].BlendAdditive && glows[a].Layer == layer)
						{
							glows[a].Draw(batch);
						}
					}

					for (int a = 0; a < items.Count; ++a)
					{
						if (items[a].Enabled && !items[a].ParticleBlendAdditive && items[a].ParticleLayer == layer)
						{
							items[a].Draw(batch);
						}
					}
				}
				finally
				{
					batch.End();
				}

				// additive draw
				batch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
				try
				{
					for (int a = 0; a < glows.Count; ++a)
					{
						if (glows[a].BlendAdditive && glows[a].Layer == layer)
						{
							glows[a].Draw(batch);
						}
					}

					for (int a = 0; a < items.Count; ++a)
					{
						if (items[a].Enabled && items[a].ParticleBlendAdditive && items[a].ParticleLayer == layer)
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
