/*
 * Provides a base for per-slot animations that advance a frame index on a millisecond clock, plus
 * static lookups from symbols to animation types, frame counts and asset names. Subclasses supply
 * LoadContent and Draw, while the base Update handles an optional start delay, a pause between
 * loops and the frame stepping. Enabling resets the index to StartIndex and arms the start delay.
 * At the end of the frames, Loop animations jump back to LoopAt, and other types stop animating
 * and raise OnFinished, after which the next Update clears enabled without a reset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Timer;
using Wizard.Logic;

namespace Wizard.Objects
{
    public class SlotAnimation
    {
        internal int animationIndex;
        internal int animationFrameCount;
        internal int animationFramesPerSecond;
        internal float elapsedTime;
        private bool enabled;
        internal bool isLoaded;
        private bool loop;
        internal bool animating;
        internal Vector2 scaleOffset = Vector2.Zero;
        private float scale = 1f;

        /// <summary>
        /// Frame a looping animation restarts from after reaching its end; defaults to 0.
        /// </summary>
        public int LoopAt;
        public int Width;
        public int Height;
        public int StartIndex;
        public float Rotation;
        public TimeSpan LoopWait = TimeSpan.Zero;
        public SlotAnimationType SlotAniType;
        internal SimpleTimer loopwait = new SimpleTimer();
        public TimeSpan StartDelay = TimeSpan.Zero;
        internal SimpleTimer startWait = new SimpleTimer();

        public virtual bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    animationIndex = StartIndex;
                    elapsedTime = 0f;
                    loop = false;
                    animating = value;
                    // The delay timer is armed only when a delay is configured; Update checks the
                    // same condition before consulting it.
                    if (StartDelay != TimeSpan.Zero)
                        startWait.Start(StartDelay);
                }
            }
        }

        public bool IsLoaded { get { return isLoaded; } }

        /// <summary>
        /// in pixel
        /// </summary>
        public int DrawOffsetX { get; set; }

        /// <summary>
        /// in pixel
        /// </summary>
        public int DrawOffsetY { get; set; }

        public AnimationType Type { get; set; }

        public bool IsAnimating { get { return animating; } }

        /// <summary>
        /// scaleOffset shifts the image so scaling keeps it centred. Example: Width 100 at Scale
        /// 0.5 gives 50 - 25 = 25, and at Scale 2 gives -(100 - 50) = -50. The offset is recomputed
        /// only when Scale changes, so Width and Height must be set first.
        /// </summary>
        public float Scale
        {
            get { return scale; }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    if (scale != 1f)
                    {
                        if (scale < 1f)
                        {
                            scaleOffset.X = (Width / 2) - ((Width * Scale) / 2f);
                            scaleOffset.Y = (Height / 2) - ((Height * Scale) / 2f);
                        }
                        else
                        {
                            scaleOffset.X = -(((Width * Scale) / 2f) - (Width / 2));
                            scaleOffset.Y = -(((Height * Scale) / 2f) - (Height / 2));
                        }
                    }
                    else
                        scaleOffset = Vector2.Zero;
                }
            }
        }

        public event EventHandler OnFinished;

        public SlotAnimation(int frameCount, SlotAnimationType slotAniType)
        {
            // Default rate; 1000 / 12 in integer maths means a frame step once at least 83 ms have
            // gathered.
            animationFramesPerSecond = 12;
            animationFrameCount = frameCount;
            Type = AnimationType.Loop;
            SlotAniType = slotAniType;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (Enabled)
            {
                if (animating)
                {
                    if (StartDelay != TimeSpan.Zero)
                    {
                        startWait.Update(gameTime);
                        // Nothing advances until the start delay timer has run out.
                        if (startWait.Enabled) return;
                    }

                    loopwait.Update(gameTime);
                    // While the pause between loops runs, the index holds at LoopAt.
                    if (loopwait.Enabled) return;

                    elapsedTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                    // The leftover past the threshold is dropped when elapsedTime is zeroed, so at
                    // most one frame is advanced per Update.
                    if (elapsedTime >= 1000 / animationFramesPerSecond)
                    {
                        animationIndex++;
                        // The end is detected when the index reaches the last frame, e.g. index 14
                        // of 15 frames.
                        if (animationIndex >= animationFrameCount - 1)
                        {
                            if (Type == AnimationType.Loop)
                            {
                                if (!loop) loop = true;
                                if (loop)
                                {
                                    animationIndex = LoopAt;
                                    if (LoopWait > TimeSpan.Zero)
                                        loopwait.Start(LoopWait);
                                }
                                else
                                    animationIndex = 0;
                            }
                            else
                            {
                                // Non-looping types end here. Enabled stays true until the next
                                // Update clears it.
                                animating = false;
                                if (OnFinished != null)
                                    OnFinished(this, EventArgs.Empty);
                            }
                        }
                        elapsedTime = 0f;
                    }
                }
                else
                    enabled = false;
            }
        }

        public virtual void LoadContent(ContentManager content)
        {
        }

        public virtual void ReleaseContent()
        {
            isLoaded = false;
        }

        public virtual void Draw(SpriteBatch spriteBatch, Vector2 drawPosition, float scale, bool batch)
        {
        }
    }
    /// <summary>
    /// Static lookups indexed by the enum value plus one for names and frames. frames holds 9
    /// entries and names 10, so a value whose index falls outside throws IndexOutOfRangeException.
    /// </summary>
    public class AnimationHelper
    {
        private static string[] names = new string[] { "", "", "", "", "", "", "", "", "", "" };
        /// <summary>
        /// Rows are indexed by SlotSymbol value, column 0 for normal and 1 for large wins; each row
        /// here holds the same type in both columns.
        /// </summary>
        private static SlotAnimationType[,] symbolMap = new SlotAnimationType[,]
        {
            {SlotAnimationType.Scatter, SlotAnimationType.Scatter},
            {SlotAnimationType.Wizard, SlotAnimationType.Wizard},
            {SlotAnimationType.Owl, SlotAnimationType.Owl},
            {SlotAnimationType.Crow, SlotAnimationType.Crow},
            {SlotAnimationType.Ring, SlotAnimationType.Ring},
            {SlotAnimationType.Scroll, SlotAnimationType.Scroll},
            {SlotAnimationType.Key, SlotAnimationType.Key},
            {SlotAnimationType.Ace, SlotAnimationType.Ace},
            {SlotAnimationType.King, SlotAnimationType.King},
            {SlotAnimationType.Queen, SlotAnimationType.Queen},
            {SlotAnimationType.Jack, SlotAnimationType.Jack},
            {SlotAnimationType.Ten, SlotAnimationType.Ten},
            {SlotAnimationType.Nine, SlotAnimationType.Nine},
            {SlotAnimationType.None, SlotAnimationType.None},
        };
        private static int[] frames = new int[] { 0, 15, 15, 15, 15, 15, 15, 15, 15 };

        public static string AnimationAssetName(SlotAnimationType type) { return names[(int)type + 1]; }

        public static int AnimationFrameCount(SlotAnimationType type) { return frames[(int)type + 1]; }

        public static SlotAnimationType WinPatternToType(SlotSymbol symbol, bool large)
        {
            return symbolMap[(int)symbol, large ? 1 : 0];
        }

        /// <summary>
        /// More than four matching symbols, i.e. five of a kind, counts as a large win.
        /// </summary>
        public static SlotAnimationType WinPatternToType(SlotSymbol symbol, int winCount)
        {
            return WinPatternToType(symbol, winCount > 4);
        }
    }
}
