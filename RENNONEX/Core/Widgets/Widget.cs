using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Interfaces;

namespace RENNONEX.Core.Widgets
{
    /// <summary>
    /// A part of the screen owned by the widget manager: it loads its content, fades in and out,
    /// and is updated, drawn and given the input while it is visible.
    /// </summary>
    public class Widget : IWidget
    {
        protected IWidgetManager manager;
        /// <summary>
        /// Fade progress from 0 (hidden) to 1 (fully shown).
        /// </summary>
        protected float transitionPosition = 1f;
        private TimeSpan transitionTime;
        private bool exitUnload, exitRemove;
        private TimeSpan transitionUpdated = TimeSpan.MinValue;

        public event EventHandler AfterInTransition;
        public event EventHandler AfterOutTransition;

        public Widget(IWidgetManager manager, IWidget parent)
        {
            this.manager = manager;
            Parent = parent;
            Visible = true;
            Color = Color.White;
            State = WidgetState.Active;
            ContentName = "default";
        }

        public IWidget Parent { get; private set; }
        public bool Visible { get; set; }
        public WidgetState State { get; private set; }
        public Color Color { get; set; }
        public Color FadeColor { get { return Color * transitionPosition; } }
        public virtual Vector2 Position { get; set; }
        public Vector2 TopLeft { get { return Position; } set { Position = value; } }
        /// <summary>The name of the manager's content that the widget loads from.</summary>
        public string ContentName { get; set; }
        /// <summary>Content is loaded only through ManualLoadContent, never by the manager.</summary>
        public bool ManualLoading { get; set; }
        /// <summary>True for a widget the manager loads, and while ManualLoadContent runs.</summary>
        public bool CanLoadContent { get { return !ManualLoading || manualLoadRunning; } }
        private volatile bool manualLoadRunning;
        internal volatile bool IsLoaded;

        public virtual void Initialize()
        {
            DoInitWidget();
        }

        public virtual void LoadContent(ContentManager content)
        {
        }

        public virtual void UnLoadContent()
        {
        }

        public void ManualLoadContent(ContentManager content)
        {
            manualLoadRunning = true;
            try
            {
                LoadContent(content);
                IsLoaded = true;
            }
            finally
            {
                manualLoadRunning = false;
            }
        }

        /// <summary>
        /// Moves a running fade on; a widget that is not the manager's is moved on by its owner's
        /// call of Update.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            UpdateTransition(gameTime);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        public virtual void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
        }

        public virtual void AddedToManager()
        {
        }

        public virtual void RemovedFromManager()
        {
        }

        public virtual void FadeInTransition(TimeSpan time)
        {
            Visible = true;
            StartTransition(WidgetState.TransitionOn, time);
        }

        public virtual void FadeOutTransition(TimeSpan time)
        {
            StartTransition(WidgetState.TransitionOff, time);
        }

        /// <summary>
        /// Fades the widget out, then unloads its content and removes it from the manager as asked.
        /// </summary>
        public void ExitWidget(bool unloadContent, bool removeFromManager, TimeSpan time)
        {
            exitUnload = unloadContent;
            exitRemove = removeFromManager;
            FadeOutTransition(time);
        }

        internal void SetFocus()
        {
            DoSetFocus();
        }

        private void StartTransition(WidgetState state, TimeSpan time)
        {
            State = state;
            transitionTime = time;
            transitionPosition = state == WidgetState.TransitionOn ? 0f : 1f;
            UpdateTransition(TimeSpan.Zero);
        }

        /// <summary>
        /// Moves a running fade on once a frame; the manager calls it every frame.
        /// </summary>
        internal void UpdateTransition(GameTime gameTime)
        {
            if (gameTime.TotalGameTime == transitionUpdated)
                return;
            transitionUpdated = gameTime.TotalGameTime;
            UpdateTransition(gameTime.ElapsedGameTime);
        }

        internal void UpdateTransition(TimeSpan elapsed)
        {
            if (State != WidgetState.TransitionOn && State != WidgetState.TransitionOff)
                return;
            float step = transitionTime > TimeSpan.Zero ? (float)(elapsed.TotalMilliseconds / transitionTime.TotalMilliseconds) : 1f;
            if (State == WidgetState.TransitionOn)
            {
                transitionPosition = Math.Min(1f, transitionPosition + step);
                if (transitionPosition >= 1f)
                {
                    State = WidgetState.Active;
                    DoAfterInTransition();
                    if (AfterInTransition != null)
                        AfterInTransition(this, EventArgs.Empty);
                }
            }
            else
            {
                transitionPosition = Math.Max(0f, transitionPosition - step);
                if (transitionPosition <= 0f)
                {
                    State = WidgetState.Hidden;
                    Visible = false;
                    OnFadedOut();
                    if (AfterOutTransition != null)
                        AfterOutTransition(this, EventArgs.Empty);
                    if (exitUnload)
                        UnLoadContent();
                    if (exitRemove)
                        manager.RemoveWidget(this);
                    exitUnload = exitRemove = false;
                }
            }
        }

        internal virtual void OnFadedOut()
        {
            DoAfterOutTransition();
        }

        protected virtual void DoInitWidget()
        {
        }

        protected virtual void DoSetFocus()
        {
        }

        protected virtual void DoAfterInTransition()
        {
        }

        protected virtual void DoAfterOutTransition()
        {
        }
    }
}
