/*
 * Turns elapsed game time into a frame index and hands each new index to subclasses through
 * UpdateAnimation, drawing through DrawAnimation only while enabled and once a frame has been
 * chosen. Changing Enabled resets all progress, so the first Update after enabling counts time
 * from zero. In Loop mode the index simply wraps. SingleRun disables itself once the index wraps.
 * StopAt ends the run when a chosen frame is reached.
 */
using RENNONEX.Core.Widgets;
using RENNONEX.Core.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Wizard.Objects
{
    public class Animation : Widget
    {
        private bool enabled;
        private int animationFrameCount;
        /// <summary>
        /// -1 means no frame chosen yet; Draw skips the subclass while it is negative.
        /// </summary>
        internal int animationIndex;
        private int animationFramesPerSecond;

        // Für nicht riesen Animationen
        private int totalAnimationFrames;
        private int stopAtIndex;
        private bool stoppingAt;
        private AnimationType animationType = AnimationType.Loop;
        /// <summary>
        /// Seconds accumulated since Enabled last changed; the frame index is derived from this
        /// total rather than stepped.
        /// </summary>
        private float time;

        public int AnimationFrameCount
        {
            get { return animationFrameCount; }
            set { animationFrameCount = value; }
        }

        public int AnimationFramesPerSecond
        {
            get { return animationFramesPerSecond; }
            set { animationFramesPerSecond = value; }
        }

        public AnimationType AnimationType
        {
            get { return animationType; }
            set { animationType = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                // Only a real change resets the state, so setting Enabled to its current value
                // keeps the running progress.
                if (enabled != value)
                {
                    enabled = value;
                    totalAnimationFrames = 0;
                    animationIndex = -1;
                    stopAtIndex = 0;
                    stoppingAt = false;
                    time = 0f;
                }
            }
        }

        public int X { get; set; }
        public int Y { get; set; }

        public Animation(IWidgetManager manager, IWidget parent)
            : base(manager, parent) { }

        public override void Update(GameTime gameTime)
        {
            if (Enabled)
            {
                time += (float)gameTime.ElapsedGameTime.TotalSeconds;

                var prevAnimationIndex = animationIndex;
                // Example: 12 fps, 15 frames, 1.5 s elapsed gives 18 % 15 = 3. AnimationFrameCount
                // must be non-zero before enabling, or the modulo throws.
                animationIndex = (int)(time * animationFramesPerSecond) % animationFrameCount;
                totalAnimationFrames += (int)((time * animationFramesPerSecond) / AnimationFrameCount);

                if (animationType == AnimationType.SingleRun)
                {
                    // A smaller index than last time means the cycle wrapped, e.g. 14 then 1,
                    // which ends a single run.
                    Enabled = (prevAnimationIndex <= animationIndex);
                    // The Enabled setter has just reset the index to -1, so it is put back on the
                    // last frame and the subclass is told about it.
                    if (!Enabled) { animationIndex = prevAnimationIndex = AnimationFrameCount - 1; UpdateAnimation(gameTime, animationIndex); }
                }

                if (stoppingAt)
                {
                    // Disabling through the setter also clears stoppingAt. stopAtIndex must lie
                    // within 0..AnimationFrameCount-1, or it is never matched.
                    Enabled = (animationIndex != stopAtIndex);
                    if (!Enabled) animationIndex = stopAtIndex;
                }

                // Subclasses are notified only when the frame actually changes, not on every
                // Update.
                if (prevAnimationIndex != animationIndex)
                    UpdateAnimation(gameTime, animationIndex);
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (enabled && animationIndex >= 0)
                DrawAnimation(spriteBatch);
            base.Draw(spriteBatch);
        }

        protected virtual void UpdateAnimation(GameTime gameTime, int animationFrame) { }

        protected virtual void DrawAnimation(SpriteBatch spriteBatch) { }

        public void StopAt(int animationIndex)
        {
            stoppingAt = true;
            stopAtIndex = animationIndex;
        }
    }
}
