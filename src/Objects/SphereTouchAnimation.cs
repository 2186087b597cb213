/*
 * Shows a pulsing tap target. After Start it fades in over 100 ms and loops a pulse: the sprite
 * grows from scale 1 to 1.04 over 600 ms, then shrinks back over 600 ms. A tap gesture inside its
 * bounds raises OnClick once. The widget then stops itself and ignores input until started again.
 */
using System;
using System.Collections.Generic;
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

namespace Wizard.Objects
{
    public class SphereTouchAnimation : Widget
    {
        SpriteSheetRuntime.SpriteSheet _sheet;
        bool enabled;
        Vector2 position;

        bool isPressed;
        bool isKeyDown;
        /// <summary>
        /// Hit area built in LoadContent from the Position at that moment and the unscaled size of
        /// sprite 2, so Position must be set before loading. Later moves and the pulse scaling do
        /// not change it.
        /// </summary>
        Rectangle bounds;

        int _state = -1;
        float _scale = 1;
        TimeBasedAnimation animation = new TimeBasedAnimation();

        /// <summary>
        /// A public delegate field rather than an event, so outside code can also replace it with =
        /// or invoke it directly.
        /// </summary>
        public EventHandler OnClick;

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

        public SphereTouchAnimation(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }

        public void Start()
        {
            // The base widget's 100 ms fade-in runs independently of the 600 ms pulse started
            // next.
            FadeInTransition(TimeSpan.FromMilliseconds(100d));
            _scale = 1;
            animation.Start(TimeSpan.FromMilliseconds(600d), 1);
            _state = 0;
            enabled = true;
        }

        public void Stop()
        {
            _scale = 1;
            animation.Stop();
            _state = -1;
            enabled = false;
        }

        public override void LoadContent(ContentManager content)
        {
            _sheet = content.Load<SpriteSheetRuntime.SpriteSheet>("Games/Wizard/Textures/dialog");
            bounds = new Rectangle((int)Position.X, (int)Position.Y, _sheet.SourceRectangle(2).Width, _sheet.SourceRectangle(2).Height);
        }

        public override void UnLoadContent()
        {
            _sheet = null;
        }

        public override void Update(GameTime gameTime)
        {
            if (enabled)
            {
                animation.Update(gameTime);
                switch (_state)
                {
                    // State 0 grows the scale from 1 to 1.04 and state 1 shrinks it back. Each
                    // hands over to the other with a fresh 600 ms run, so the pulse repeats until
                    // Stop.
                    case 0:
                        if (!animation.Enabled)
                        {
                            _scale = 1.04f;
                            animation.Start(TimeSpan.FromMilliseconds(600d), 1);
                            _state = 1;
                        }
                        else
                        {
                            _scale = 1 + 0.04f * animation.Position;
                        }
                        break;
                    case 1:
                        if (!animation.Enabled)
                        {
                            _scale = 1;
                            animation.Start(TimeSpan.FromMilliseconds(600d), 1);
                            _state = 0;
                        }
                        else
                        {
                            _scale = 1.04f - 0.04f * animation.Position;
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
                    Rectangle src = _sheet.SourceRectangle(2);
                    Vector2 origin = new Vector2(src.Width / 2, src.Height / 2);
                    spriteBatch.Draw(_sheet.Texture, Position + origin, src, FadeColor, 0, origin, _scale, SpriteEffects.None, 0);
                }
                finally
                {
                    spriteBatch.End();
                }
            }

        }

        public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
            if (enabled && _sheet != null)
            {
                var isClicked = false;
                var clickedLocation = Vector2.Zero;
                // Only the first touch that is Pressed or Released is examined, because both
                // branches break out of the loop. Touches in other states are skipped.
                foreach (TouchLocation t in touchState)
                {
                    if (t.State == TouchLocationState.Pressed)
                    {
                        if (IntersectWith(SpriteBatchExtension.Transform(t.Position)))
                        {
                            isPressed = true;
                            break;
                        }
                        else
                        {
                            isPressed = false;
                            break;
                        }
                    }
                    else if (t.State == TouchLocationState.Released)
                    {
                        isPressed = false;
                        break;
                    }
                }

                // Only the first gesture is checked, and only a Tap counts. Its position goes
                // through the same transform as the touch points before hit-testing.
                if (gestures.Count > 0)
                {
                    if (gestures[0].GestureType == GestureType.Tap)
                    {
                        isClicked = true;
                        clickedLocation = SpriteBatchExtension.Transform(gestures[0].Position);
                    }
                }
                // isKeyDown blocks repeat clicks while taps keep arriving on consecutive calls,
                // and any call without a tap clears it.
                if (isClicked)
                {
                    if (!isKeyDown)
                    {
                        if (IntersectWith(clickedLocation))
                        {
                            // OnClick runs before Stop, so if a handler calls Start, the Stop that
                            // follows undoes the restart.
                            if (OnClick != null)
                            {
                                OnClick(this, EventArgs.Empty);
                            }
                            isPressed = false;
                            isKeyDown = true;
                            Stop();
                        }
                    }
                }
                else
                {
                    isKeyDown = false;
                }
            }
            base.HandleInput(touchState, gestures);
        }

        /// <summary>
        /// Tests a 2 by 2 square around the point against bounds. For a point at (100.7, 50.2) the
        /// square starts at (99, 49), so a point one pixel outside the edge can still hit.
        /// </summary>
        protected bool IntersectWith(Vector2 position)
        {
            Rectangle rc = new Rectangle((int)position.X - 1, (int)position.Y - 1, 2, 2);
            return bounds.Intersects(rc);
        }
    }
}
