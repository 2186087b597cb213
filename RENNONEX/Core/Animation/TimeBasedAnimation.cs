/*
 * Position follows elapsed game time in a straight line while Enabled, and nothing happens between
 * calls to Update. Start resets the elapsed time and puts Position at the start end for the
 * direction. Each Update adds the frame's time and ends the run once the full time has passed.
 */
using System;
using Microsoft.Xna.Framework;

namespace RENNONEX.Core.Animation
{
    /// <summary>
    /// Runs Position from 0 to 1 (direction 1) or from 1 to 0 (direction -1) over the given time;
    /// Enabled while it runs.
    /// </summary>
    public class TimeBasedAnimation
    {
        private TimeSpan time, elapsed;
        private int direction = 1;

        public bool Enabled { get; private set; }
        public float Position { get; private set; }

        public void Start(TimeSpan time, int direction)
        {
            this.time = time;
            this.direction = direction;
            elapsed = TimeSpan.Zero;
            // Position is set here so it is already at its start before the first Update.
            Position = direction < 0 ? 1f : 0f;
            Enabled = true;
        }

        public void Stop()
        {
            Enabled = false;
        }

        public void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;
            elapsed += gameTime.ElapsedGameTime;
            // done is the share of time passed, capped at 1; a zero or negative time finishes in
            // the first Update. E.g. 250 ms of 1 s gives 0.25, so direction -1 sets Position to
            // 0.75.
            float done = time > TimeSpan.Zero ? Math.Min(1f, (float)(elapsed.TotalMilliseconds / time.TotalMilliseconds)) : 1f;
            Position = direction < 0 ? 1f - done : done;
            if (done >= 1f)
                Enabled = false;
        }
    }
}
