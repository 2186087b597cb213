using System;
using Microsoft.Xna.Framework;

namespace RENNONEX.Core.Timer
{
    /// <summary>
    /// A timer of its own, moved on by its owner's Update: Enabled while the time runs.
    /// </summary>
    public class SimpleTimer
    {
        private TimeSpan remaining;

        public bool Enabled { get; private set; }

        public void Start(TimeSpan time)
        {
            remaining = time;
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
            remaining -= gameTime.ElapsedGameTime;
            if (remaining <= TimeSpan.Zero)
                Enabled = false;
        }
    }
}
