/*
 * Plays a transition splash made of two overlapping copies of one texture, centred on the screen.
 * Each helper class runs the same state machine while spinning and growing over 1800 ms: fade in
 * over 400 ms, hold for 200 ms, then fade out over 1200 ms. The two helpers differ in how far and
 * which way they rotate, and only the first raises OnShow. FeatureSplash starts both together with
 * a sound, ticks them every frame, forwards OnShow, and raises OnFinished once both have stopped.
 */
using System;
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
using RENNONEX.Core.Timer;

namespace Wizard.Objects
{
    public class FeatureSplashAnimationA
    {
        bool enabled;

        float fade;
        float rot;
        float scale;

        public event EventHandler OnShow;

        public float FadeValue
        {
            get
            {
                return fade;
            }
        }
        public float RotValue
        {
            get
            {
                return rot;
            }
        }
        public float ScaleValue
        {
            get
            {
                return scale;
            }
        }

        /// <summary>
        /// State -1 is idle, 0 is the fade-in, 1 is the hold at full visibility, and 2 is the
        /// fade-out. Start sets it to 0, and the end of state 2 returns it to -1.
        /// </summary>
        int state = -1;
        TimeBasedAnimation aniFade = new TimeBasedAnimation();
        TimeBasedAnimation aniRot = new TimeBasedAnimation();
        TimeBasedAnimation aniScale = new TimeBasedAnimation();
        SimpleTimer timer = new SimpleTimer();

        public bool Enabled { get { return enabled; } }

        /// <summary>
        /// The phases add up to 400 + 200 + 1200 = 1800 ms, the same length as the rotation and
        /// scale runs, so the spin and growth end at about the time the fade-out does.
        /// </summary>
        public void Start()
        {
            enabled = true;
            aniFade.Start(TimeSpan.FromMilliseconds(400d), 1);
            aniRot.Start(TimeSpan.FromMilliseconds(1800d), 1);
            aniScale.Start(TimeSpan.FromMilliseconds(1800d), 1);
            state = 0;
        }

        public void Update(GameTime gameTime)
        {
            if (enabled)
            {
                aniFade.Update(gameTime);
                aniRot.Update(gameTime);
                aniScale.Update(gameTime);
                timer.Update(gameTime);

                // Rotation and scale are recomputed every frame in every state. At Position 0 the
                // scale is 0.75, and at Position 1 it is 0.75 + 1.69 = 2.44, with the angle at 36
                // degrees.
                rot = MathHelper.ToRadians(36f * aniRot.Position);
                scale = 0.75f + 1.69f * aniScale.Position;

                switch (state)
                {
                    case 0:
                        // When the fade-in stops, fade is pinned to exactly 1 instead of the last
                        // sampled Position. The 200 ms hold then starts, and OnShow fires once for
                        // this run.
                        if (!aniFade.Enabled)
                        {
                            fade = 1;
                            state = 1;
                            timer.Start(TimeSpan.FromMilliseconds(200d));
                            if (OnShow != null)
                            {
                                OnShow(this, EventArgs.Empty);
                            }
                        }
                        else
                        {
                            fade = aniFade.Position;
                        }
                        break;
                    case 1:
                        if (!timer.Enabled)
                        {
                            state = 2;
                            // The same fade animation is restarted for 1200 ms with -1 instead of
                            // 1, and state 2 copies its Position into fade each frame.
                            aniFade.Start(TimeSpan.FromMilliseconds(1200d), -1);
                        }
                        break;
                    case 2:
                        // Once the fade-out stops, fade is forced to 0 and enabled is cleared,
                        // which FeatureSplash's Enabled check then sees.
                        if (!aniFade.Enabled)
                        {
                            fade = 0;
                            state = -1;
                            enabled = false;
                        }
                        else
                        {
                            fade = aniFade.Position;
                        }
                        break;
                }
            }
        }
    }

    public class FeatureSplashAnimationB
    {
        bool enabled;

        float fade;
        float rot;
        float scale;

        public bool Enabled { get { return enabled; } }

        public float FadeValue
        {
            get
            {
                return fade;
            }
        }
        public float RotValue
        {
            get
            {
                return rot;
            }
        }
        public float ScaleValue
        {
            get
            {
                return scale;
            }
        }

        int state = -1;
        TimeBasedAnimation aniFade = new TimeBasedAnimation();
        TimeBasedAnimation aniRot = new TimeBasedAnimation();
        TimeBasedAnimation aniScale = new TimeBasedAnimation();
        SimpleTimer timer = new SimpleTimer();

        public void Start()
        {
            enabled = true;
            aniFade.Start(TimeSpan.FromMilliseconds(400d), 1);
            aniRot.Start(TimeSpan.FromMilliseconds(1800d), 1);
            aniScale.Start(TimeSpan.FromMilliseconds(1800d), 1);
            state = 0;
        }

        public void Update(GameTime gameTime)
        {
            if (enabled)
            {
                aniFade.Update(gameTime);
                aniRot.Update(gameTime);
                aniScale.Update(gameTime);
                timer.Update(gameTime);

                // Timing matches FeatureSplashAnimationA, but this copy turns the other way
                // through 61 degrees (about -1.065 rad at Position 1), so the two copies
                // counter-rotate.
                rot = MathHelper.ToRadians(-61f * aniRot.Position);
                scale = 0.75f + 1.69f * aniScale.Position;

                switch (state)
                {
                    case 0:
                        if (!aniFade.Enabled)
                        {
                            fade = 1;
                            state = 1;
                            timer.Start(TimeSpan.FromMilliseconds(200d));
                        }
                        else
                        {
                            fade = aniFade.Position;
                        }
                        break;
                    case 1:
                        if (!timer.Enabled)
                        {
                            state = 2;
                            aniFade.Start(TimeSpan.FromMilliseconds(1200d), -1);
                        }
                        break;
                    case 2:
                        if (!aniFade.Enabled)
                        {
                            fade = 0;
                            state = -1;
                            enabled = false;
                        }
                        else
                        {
                            fade = aniFade.Position;
                        }
                        break;
                }
            }
        }
    }

    public class FeatureSplash : Widget
    {
        Texture2D texture;
        SimpleTimer timer = new SimpleTimer();

        /// <summary>
        /// True while either animation runs, so the splash stays drawn until the later of the two
        /// stops.
        /// </summary>
        public bool Enabled { get { return animation_a.Enabled || animation_b.Enabled; } }

        public event EventHandler OnShow;
        public event EventHandler OnFinished;

        FeatureSplashAnimationA animation_a = new FeatureSplashAnimationA();
        FeatureSplashAnimationB animation_b = new FeatureSplashAnimationB();

        public FeatureSplash(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            ManualLoading = true;
            // Only animation A is subscribed, so OnShow fires once per Start, when A's 400 ms
            // fade-in completes.
            animation_a.OnShow += new EventHandler(Animation_a_OnShow);
        }

        void Animation_a_OnShow(object sender, EventArgs e)
        {
            if (OnShow != null)
            {
                OnShow(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both animations start in the same call so their phases line up. The sound played is the
        /// one LoadContent registered under the key transition.
        /// </summary>
        public void Start()
        {
            animation_a.Start();
            animation_b.Start();

            manager.SoundManager.PlaySound("transition", false);
        }

        public override void LoadContent(ContentManager content)
        {
            // Draw uses texture without checking it, so this load has to have happened before the
            // splash is started.
            if (CanLoadContent)
            {
                texture = content.Load<Texture2D>("Games/Wizard/Textures/splash_trans");

                manager.SoundManager.LoadSound(content, "Games/Wizard/Sounds/transition");
            }
        }
        public override void UnLoadContent()
        {
            texture = null;

            manager.SoundManager.RemoveSound("transition");
        }

        public override void Update(GameTime gameTime)
        {
            // Enabled is sampled before ticking so the change from running to stopped can be
            // caught. OnFinished therefore fires once, on the frame the later animation stops, and
            // never if Start was not called.
            bool wasEnabled = Enabled;

            animation_a.Update(gameTime);
            animation_b.Update(gameTime);

            if (wasEnabled && !Enabled)
            {
                if (OnFinished != null)
                {
                    OnFinished(this, EventArgs.Empty);
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (Enabled)
            {
                // Using the texture centre as origin and the screen centre as position makes
                // rotation and scaling pivot on the middle of the screen. Integer division drops
                // the half pixel: a texture 255 pixels wide gets origin x 127.
                Vector2 origin = new Vector2(texture.Width / 2, texture.Height / 2);
                Vector2 position = new Vector2(manager.ScreenRect.Width / 2, manager.ScreenRect.Height / 2);
                // Two separate batches are needed because the second one uses additive blending.
                // Copy B is drawn normally first, and copy A is added on top, each tinted by its
                // own fade.
                spriteBatch.Begin();
                try
                {
                    spriteBatch.Draw(texture, position, null, FadeColor * animation_b.FadeValue, animation_b.RotValue, origin, animation_b.ScaleValue, SpriteEffects.None, 0);
                }
                finally
                {
                    spriteBatch.End();
                }

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                try
                {
                    spriteBatch.Draw(texture, position, null, FadeColor * animation_a.FadeValue, animation_a.RotValue, origin, animation_a.ScaleValue, SpriteEffects.None, 0);
                }
                finally
                {
                    spriteBatch.End();
                }
            }
        }
    }
}
