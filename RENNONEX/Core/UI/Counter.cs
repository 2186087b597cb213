using System;
using Microsoft.Xna.Framework;
using RENNONEX.Core.Animation;

namespace RENNONEX.Core.UI
{
    /// <summary>
    /// A number running from one value to another over a time; once it has ended, or was stopped,
    /// Value is the target.
    /// </summary>
    internal class Counter
    {
        private readonly TimeBasedAnimation animation = new TimeBasedAnimation();
        private int from;

        public int Target { get; private set; }
        public bool Running { get { return animation.Enabled; } }
        public int Value { get { return Running ? from + (int)((Target - from) * animation.Position) : Target; } }

        public void Start(int from, int to, double milliseconds)
        {
            this.from = from;
            Target = to;
            if (milliseconds > 0 && from != to)
                animation.Start(TimeSpan.FromMilliseconds(milliseconds), 1);
            else
                animation.Stop();
        }

        public void Stop()
        {
            animation.Stop();
        }

        public void Update(GameTime gameTime)
        {
            animation.Update(gameTime);
        }
    }
}
