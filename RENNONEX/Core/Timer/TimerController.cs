/*
 * A named timer is only a start moment on Now and a length. Nothing counts down: it has run out
 * once Now minus Started reaches Time. The owner must advance Now for any check to change. Every
 * method but AddTimer reads the name through the indexer, so an unknown name throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

namespace RENNONEX.Core.Timer
{
    /// <summary>
    /// The manager's named timers, on the game clock that the manager moves on every frame.
    /// </summary>
    internal class TimerController : ITimerController
    {
        private class NamedTimer
        {
            public TimeSpan Time, Started;
            public bool Stopped;
        }

        private readonly Dictionary<string, NamedTimer> timers = new Dictionary<string, NamedTimer>();

        /// <summary>The game time now.</summary>
        public TimeSpan Now { get; set; }

        public void AddTimer(string name, TimeSpan time)
        {
            // Adding starts the timer at once and replaces any timer of the same name.
            timers[name] = new NamedTimer { Time = time, Started = Now };
        }

        public void StartTimer(string name)
        {
            StartTimer(name, timers[name].Time);
        }

        public void StartTimer(string name, TimeSpan time)
        {
            NamedTimer timer = timers[name];
            timer.Time = time;
            timer.Started = Now;
            timer.Stopped = false;
        }

        public void StopTimer(string name)
        {
            timers[name].Stopped = true;
        }

        public bool CheckTimer(string name)
        {
            if (!CheckTimerState(name))
                return false;
            // The restart counts from Now, not from when the time ran out, so a late check shifts
            // the next run. E.g. Time 2 s checked at 2.3 s next runs out at 4.3 s.
            timers[name].Started = Now;
            return true;
        }

        public bool CheckTimerState(string name)
        {
            NamedTimer timer = timers[name];
            return !timer.Stopped && Now - timer.Started >= timer.Time;
        }

        public void SetTimerState(string name)
        {
            NamedTimer timer = timers[name];
            timer.Stopped = false;
            // The start is moved back by one Time so the check is true at once. E.g. Now 10 s and
            // Time 3 s gives Started 7 s.
            timer.Started = Now - timer.Time;
        }
    }
}
