using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using RENNONEX.Core.Sound;
using RENNONEX.Core.Timer;

namespace RENNONEX.Core.Interfaces
{
    /// <summary>
    /// The game component that owns the widgets, the named content managers, the timers, the
    /// sound manager and the input.
    /// </summary>
    public interface IWidgetManager : IGameComponent
    {
        event EventHandler OnLoadingComplete;
        /// <summary>Raised on the loading thread after the widgets' content is loaded.</summary>
        event EventHandler OnLoadingThread;

        Game Game { get; }
        ITimerController Timer { get; }
        SoundManager SoundManager { get; }
        /// <summary>The virtual screen the widgets draw on.</summary>
        Rectangle ScreenRect { get; }
        bool InGameLoading { get; set; }

        ContentManager ContentByName(string name);
        void CreateContent(string name, string rootDirectory);
        void AddWidget(IWidget widget);
        void RemoveWidget(IWidget widget);
        void FocusWidget(IWidget widget);
    }
}
