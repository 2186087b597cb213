using System;

namespace RENNONEX.Core.Timer
{
    /// <summary>
    /// Named timers: each runs out when the time since its last start has passed.
    /// </summary>
    public interface ITimerController
    {
        void AddTimer(string name, TimeSpan time);
        /// <summary>Restarts the timer with the time it was given last.</summary>
        void StartTimer(string name);
        void StartTimer(string name, TimeSpan time);
        void StopTimer(string name);
        /// <summary>True once the timer has run out; it then starts again.</summary>
        bool CheckTimer(string name);
        /// <summary>Tells whether the timer has run out, and leaves it as it is.</summary>
        bool CheckTimerState(string name);
        /// <summary>Makes the timer run out now.</summary>
        void SetTimerState(string name);
    }
}
