using System;
using RENNONEX.Core.Sound;

namespace RENNONEX.Core.Widgets
{
    /// <summary>
    /// Raised on the loading thread so the game registers its sounds; LoadDirect true means
    /// nothing is to be queued.
    /// </summary>
    public class SoundManagerLoadingArgs : EventArgs
    {
        public SoundManagerLoadingArgs(SoundManager soundManager, bool loadDirect)
        {
            SoundManager = soundManager;
            LoadDirect = loadDirect;
        }

        public SoundManager SoundManager { get; private set; }
        public bool LoadDirect { get; private set; }
    }
}
