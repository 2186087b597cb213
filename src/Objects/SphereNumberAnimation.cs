/*
 * Runs a random pick among several sphere sprites from the shared dialog sheet.
 * SphereNumberAnimation fades in one sprite after another, each a different random index from the
 * last, and slows down each time. It stops after a requested number of changes and holds the final
 * sprite. Every change restarts a child SphereShineAnimation, which flashes an additive glow over
 * it. Speed multiplies every duration in both classes, and the parent copies its value to the
 * child.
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
using RENNONEX.Core.RNG;

namespace Wizard.Objects
{
    public class SphereShineAnimation : Widget
    {
        bool enabled;
        SpriteSheetRuntime.SpriteSheet _sheet;
        Vector2 position;

        int _state = -1;
        float _fade = 0;
        float _scale = 1;
        TimeBasedAnimation animation = new TimeBasedAnimation();
        SimpleTimer timer = new SimpleTimer();

        /// <summary>
        /// At the 0.1 that SphereNumberAnimation sets, the 100 ms fade-in takes 10 ms, and the 200
        /// ms fade-out and the 200 ms pause take 20 ms each.
        /// </summary>
        public float Speed = 1;

        /// <summary>
        /// Position is the sprite's top-left corner. Draw adds half the source size so the fade and
        /// scale pivot on the sprite's centre.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public event EventHandler OnFinished;

        public float FadePosition { get { return _fade; } }

        public SphereShineAnimation(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }

        public void Start()
        {
            _scale = 1;
            _fade = 0;
            animation.Start(TimeSpan.FromMilliseconds(100d * Speed), 1);
            _state = 0;
            enabled = true;
        }
        public void Stop()
        {
            enabled = false;
            timer.Stop();
            animation.Stop();
            _state = -1;
        }

        public override void LoadContent(ContentManager content)
        {
            _sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("Games/Wizard/Textures/dialog");
        }

        public override void UnLoadContent()
        {
            _sheet = null;
        }

        public override void Update(GameTime gameTime)
        {
            // The animation and timer are ticked before the enabled check, so they keep advancing
            // even while the shine is disabled.
            animation.Update(gameTime);
            timer.Update(gameTime);
            if (enabled)
            {
                switch (_state)
                {
                    case 0:
                        // During the fade-in, fade follows Position and the sprite swells by up to
                        // 10 percent (scale 1.05 at Position 0.5). At the end, fade is pinned to
                        // 1, scale returns to 1, and the fade-out starts with direction -1.
                        if (!animation.Enabled)
                        {
                            _fade = 1;
                            _scale = 1;
                            animation.Start(TimeSpan.FromMilliseconds(200d * Speed), -1);
                            _state = 1;
                        }
                        else
                        {
                            _fade = animation.Position;
                            _scale = 1 + 0.1f * animation.Position;
                        }
                        break;
                    case 1:
                        // When the fade-out ends, the glow is invisible, and state 2 waits 200 ms
                        // times Speed before the shine disables itself.
                        if (!animation.Enabled)
                        {
                            _fade = 0;
                            _scale = 1;
                            timer.Start(TimeSpan.FromMilliseconds(200d * Speed));
                            _state = 2;
                        }
                        else
                        {
                            _fade = animation.Position;
                        }
                        break;
                    case 2:
                        if (!timer.Enabled)
                        {
                            animation.Start(TimeSpan.FromMilliseconds(100d * Speed), 1);
                            _state = -1;
                            enabled = false;
                        }
                        break;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (enabled)
            {
                // Additive blending brightens whatever lies beneath the sprite at index 1 instead
                // of covering it.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                try
                {
                    Rectangle src = _sheet.SourceRectangle(1);
                    Vector2 origin = new Vector2(src.Width / 2, src.Height / 2);
                    spriteBatch.Draw(_sheet.Texture, Position + origin, _sheet.SourceRectangle(1), FadeColor * FadePosition, 0, origin, _scale, SpriteEffects.None, 0);
                }
                finally
                {
                    spriteBatch.End();
                }
            }

        }
    }

    public class SphereNumberAnimation : Widget
    {
        bool enabled;

        float _fade = 0;
        int _counter = 0;

        int _count = 0;
        int _number = 0;

        SpriteSheetRuntime.SpriteSheet _sheet;
        Vector2 position;

        /// <summary>
        /// Child glow restarted on every number change. The Speed setter writes to it, so it has to
        /// exist before Speed is first set, which the constructor ensures.
        /// </summary>
        SphereShineAnimation animationShine;

        int _state = -1;
        float _scale = 0.9f;
        TimeBasedAnimation animation = new TimeBasedAnimation();
        SimpleTimer timer = new SimpleTimer();

        float speed = 1;

        public override Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public event EventHandler OnFinished;
        public event EventHandler OnSelect;

        public float Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
                animationShine.Speed = value;
            }
        }
        public float Fade { get { return _fade; } }
        public float Scale { get { return _scale; } }

        public int Number { get { return _number; } }

        /// <summary>
        /// Maps the chosen index to a count: 0 gives 8, 1 gives 10, and any other value gives 12.
        /// </summary>
        public int FreeGames
        {
            get
            {
                if (Number == 0) return 8;
                if (Number == 1) return 10;
                return 12;
            }
        }


        public SphereNumberAnimation(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            // The shine has its own fixed position at (518, 110), independent of this widget's
            // Position.
            animationShine = new SphereShineAnimation(manager, this);
            animationShine.Position = new Vector2(518, 110);
        }

        protected void PlaySound()
        {
            manager.SoundManager.PlaySoundNew("sphere");
        }

        /// <summary>
        /// Resets the sequence with Speed 0.1, so the first fade-in lasts 10 ms. count is the
        /// number of changes before settling: count 3 shows four sprites in all, and count 0
        /// selects the first sprite as soon as its fade-in ends.
        /// </summary>
        public void Start(int count)
        {
            Speed = 0.1f;
            _count = count;
            _counter = 0;
            animation.Start(TimeSpan.FromMilliseconds(100d * Speed), 1);
            _fade = 0;
            _scale = 0.9f;
            _state = 0;
            // This index picks the sprite at 3 + _number in Draw and feeds FreeGames.
            _number = CasinoRNG.GetNumberRange(0, 3);
            animationShine.Start();
            PlaySound();
            enabled = true;
        }
        public void Stop()
        {
            enabled = false;
            animation.Stop();
            animationShine.Stop();
            timer.Stop();
        }

        public override void LoadContent(ContentManager content)
        {
            _sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("Games/Wizard/Textures/dialog");
            animationShine.LoadContent(content);
        }
        public override void UnLoadContent()
        {
            _sheet = null;
            animationShine.UnLoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Nothing advances while disabled, including the child shine, which is updated only
            // from here.
            if (enabled)
            {
                animation.Update(gameTime);
                animationShine.Update(gameTime);
                timer.Update(gameTime);
                switch (_state)
                {
                    case 0:
                        // After each fade-in, _counter is compared with _count. If enough changes
                        // have happened, the sprite is kept at full size, the select sound plays,
                        // OnSelect fires and a 2400 ms hold begins. Otherwise a grow phase of 400
                        // ms times Speed starts.
                        if (!animation.Enabled)
                        {
                            _fade = 1;
                            if (_counter >= _count)
                            {
                                manager.SoundManager.PlaySound("sphereselect", false);
                                _scale = 1;
                                _state = 2;
                                timer.Start(TimeSpan.FromMilliseconds(2400));
                                if (OnSelect != null)
                                    OnSelect(this, EventArgs.Empty);
                            }
                            else
                            {
                                _state = 1;
                                animation.Start(TimeSpan.FromMilliseconds(400d * Speed), 1);
                            }
                        }
                        else
                        {
                            _fade = animation.Position;
                        }
                        break;
                    case 1:
                        // At the end of the grow phase (scale 0.9 rising to 1.0), the sprite is
                        // reset to invisible and small, and the next fade-in starts. The loop
                        // redraws the index until it differs from the previous one, so two
                        // consecutive sprites are never the same.
                        if (!animation.Enabled)
                        {
                            _fade = 0;
                            animation.Start(TimeSpan.FromMilliseconds(100d * Speed), 1);
                            _state = 0;
                            _scale = 0.9f;
                            var previousNumber = _number;
                            while (_number == previousNumber)
                            {
                                _number = CasinoRNG.GetNumberRange(0, 3);
                            }
                            _counter++;
                            animationShine.Start();
                            PlaySound();
                            // Each change adds 0.025 to Speed: the second cycle's fade-in takes
                            // 12.5 ms and its grow 50 ms, against 10 ms and 40 ms in the first.
                            // The shine's fade-in was started just before this, so it keeps the
                            // old value, and its later phases use the new one.
                            Speed += 0.025f;
                        }
                        else
                        {
                            _scale = 0.9f + 0.1f * animation.Position;
                        }
                        break;
                    case 2:
                        // After the hold, state returns to -1 and OnFinished fires once. enabled
                        // stays true, so the selected sprite keeps being drawn until Stop is
                        // called.
                        if (!timer.Enabled)
                        {
                            _state = -1;
                            if (OnFinished != null)
                            {
                                OnFinished(this, EventArgs.Empty);
                            }
                        }
                        break;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (enabled)
            {
                spriteBatch.Begin();
                try
                {
                    Rectangle src = _sheet.SourceRectangle(3 + _number);
                    Vector2 origin = new Vector2(src.Width / 2, src.Height / 2);
                    spriteBatch.Draw(_sheet.Texture, Position + origin, _sheet.SourceRectangle(3 + _number), FadeColor * Fade, 0, origin, Scale, SpriteEffects.None, 0);
                }
                finally
                {
                    spriteBatch.End();
                }

                // The shine is drawn after the sphere so its glow lands on top. It draws nothing
                // once its own sequence has ended.
                animationShine.Draw(spriteBatch);
            }
        }

    }
}
