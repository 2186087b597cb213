/*
 * Runs the widgets as a game component, in the order they were added; because Draw follows the
 * same order, later widgets lie on top. Each Update stamps the timer, moves the sound on, drives a
 * one-time background load, and gathers this frame's touches and gestures for every loaded,
 * visible widget. Both loops run over snapshot copies taken under the list lock. A widget may
 * therefore add or remove widgets, itself included, while it runs, and the loading thread can read
 * the list meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Compression;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Sound;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Timer;

namespace RENNONEX.Core.Widgets
{
    /// <summary>
    /// The game component behind IWidgetManager. Widgets are updated and drawn in the order they
    /// were added. On the first update the content of every widget that does not load manually
    /// is loaded on a loading thread; OnLoadingComplete then follows on the game thread. Until
    /// its content is loaded such a widget is neither updated nor drawn.
    /// </summary>
    public class WidgetManager : DrawableGameComponent, IWidgetManager
    {
        /// <summary>
        /// Goes from NotStarted to Running when the first Update starts the thread, from Running to
        /// Done when the thread ends, and from Done to Complete on the next Update, which raises
        /// OnLoadingComplete on the game thread.
        /// </summary>
        private enum Loading { NotStarted, Running, Done, Complete }

        private readonly List<Widget> widgets = new List<Widget>();
        private readonly Dictionary<string, ContentManager> contents = new Dictionary<string, ContentManager>();
        private readonly TimerController timer = new TimerController();
        private readonly List<GestureSample> gestures = new List<GestureSample>();
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Volatile because the loading thread writes Done and the game thread reads it.
        /// </summary>
        private volatile Loading loading;
        private bool initialized, mouseDown;

        public event EventHandler OnLoadingComplete;
        public event EventHandler OnLoadingThread;

        public static IWidgetManager CreateInstance(Game game, string rootDirectory)
        {
            return new WidgetManager(game, rootDirectory);
        }

        private WidgetManager(Game game, string rootDirectory)
            : base(game)
        {
            SoundManager = new SoundManager();
            CreateContent("default", rootDirectory);
        }

        public ITimerController Timer { get { return timer; } }
        public SoundManager SoundManager { get; private set; }
        public Rectangle ScreenRect
        {
            get { return new Rectangle(0, 0, SpriteBatchExtension.VirtualWidth, SpriteBatchExtension.VirtualHeight); }
        }
        public bool InGameLoading { get; set; }

        public void CreateContent(string name, string rootDirectory)
        {
            // A name already present keeps its first content manager, and the new root directory
            // is ignored.
            lock (contents)
                if (!contents.ContainsKey(name))
                    contents[name] = new ZipContentManager(Game.Services, rootDirectory);
        }

        public ContentManager ContentByName(string name)
        {
            // An unknown name throws KeyNotFoundException from the dictionary, so a content must
            // be created before a widget loads from it.
            lock (contents)
                return contents[name];
        }

        public void AddWidget(IWidget widget)
        {
            Widget w = (Widget)widget;
            lock (widgets)
                widgets.Add(w);
            w.AddedToManager();
            // Before the manager's own Initialize, the widget is initialized there together with
            // the others; afterwards it is initialized at once.
            if (initialized)
                w.Initialize();
        }

        public void RemoveWidget(IWidget widget)
        {
            Widget w = (Widget)widget;
            lock (widgets)
                widgets.Remove(w);
            w.RemovedFromManager();
        }

        public void FocusWidget(IWidget widget)
        {
            ((Widget)widget).SetFocus();
        }

        public override void Initialize()
        {
            base.Initialize();
            initialized = true;
            foreach (Widget w in Snapshot())
                w.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        internal Widget[] Snapshot()
        {
            // The copy lets the loops here go on while widgets are added or removed on this thread
            // or the loading thread; a widget removed mid-frame is still visited once in that
            // frame.
            lock (widgets)
                return widgets.ToArray();
        }

        private static bool IsActive(Widget w)
        {
            // A manually loading widget counts as ready at once and checks its own content; any
            // other widget needs IsLoaded from the manager.
            return w.Visible && (w.ManualLoading || w.IsLoaded);
        }

        private void LoadWidget(Widget w)
        {
            w.LoadContent(ContentByName(w.ContentName));
            w.IsLoaded = true;
        }

        private void LoadingThread()
        {
            // Only widgets in the list when the thread starts are loaded here; later ones are
            // picked up by Update once loading is Complete.
            foreach (Widget w in Snapshot())
                if (!w.ManualLoading)
                    LoadWidget(w);
            // Sound registration and OnLoadingThread also run on this thread, after all widget
            // content, so their handlers are not on the game thread.
            SoundManager.RaiseLoading(false);
            if (OnLoadingThread != null)
                OnLoadingThread(this, EventArgs.Empty);
            loading = Loading.Done;
        }

        public override void Update(GameTime gameTime)
        {
            timer.Now = gameTime.TotalGameTime;
            SoundManager.Update(gameTime);
            if (loading == Loading.NotStarted)
            {
                loading = Loading.Running;
                new Thread(LoadingThread) { IsBackground = true, Name = "loading" }.Start();
            }
            else if (loading == Loading.Done)
            {
                loading = Loading.Complete;
                if (OnLoadingComplete != null)
                    OnLoadingComplete(this, EventArgs.Empty);
            }

            TouchCollection touchState = TouchPanel.GetState();
            // The list is reused, so it holds only this frame's gestures, and every widget
            // receives the same list, so each widget sees every tap.
            gestures.Clear();
            while (TouchPanel.IsGestureAvailable)
                gestures.Add(TouchPanel.ReadGesture());
            // Mouse input stands in only when no real touch is reported this frame.
            if (touchState.Count == 0)
                touchState = MouseTouch(gameTime);

            foreach (Widget w in Snapshot())
            {
                // A widget added after loading is loaded here, on the game thread.
                if (loading == Loading.Complete && !w.ManualLoading && !w.IsLoaded)
                    LoadWidget(w);
                // Fades move on for every widget, loaded or not. The widget's base Update calls
                // this again in the same frame, and the TotalGameTime check makes that second call
                // do nothing.
                w.UpdateTransition(gameTime);
                if (IsActive(w))
                {
                    w.HandleInput(touchState, gestures);
                    w.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// The desktop's touch panel reports no touches: where the game asks for the mouse as a
        /// touch point and for mouse gestures, the left button is the touch and a click a Tap.
        /// </summary>
        private TouchCollection MouseTouch(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed, wasDown = mouseDown;
            Vector2 position = mouse.Position.ToVector2();
            mouseDown = down;
            // A click becomes a Tap on the frame the button goes from down to up, at the release
            // position.
            if (wasDown && !down && TouchPanel.EnableMouseGestures && (TouchPanel.EnabledGestures & GestureType.Tap) != 0)
                gestures.Add(new GestureSample(GestureType.Tap, gameTime.TotalGameTime, position, Vector2.Zero, Vector2.Zero, Vector2.Zero));
            if (!TouchPanel.EnableMouseTouchPoint || !(down || wasDown))
                return new TouchCollection();
            // Example: with the button held on frames 1 to 3 and released on frame 4, the states
            // are Pressed, Moved, Moved, Released, and frame 5 returns an empty collection.
            TouchLocationState state = !down ? TouchLocationState.Released : wasDown ? TouchLocationState.Moved : TouchLocationState.Pressed;
            return new TouchCollection(new[] { new TouchLocation(0, state, position) });
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (Widget w in Snapshot())
                if (IsActive(w))
                    w.Draw(spriteBatch);
        }
    }
}
