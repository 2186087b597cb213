/*
 * Turns the base widget's load, update, draw and fade-out hooks into steps for subclasses to fill.
 * LoadContent runs DoLoadContent, then AfterLoadContent, then sets isLoaded. Update runs DoUpdate
 * before the base update, Draw hands FadeColor to DoDraw, and OnFadedOut calls
 * DoAfterOutTransition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Interfaces;

namespace RENNONEX.Core.Widgets
{
    /// <summary>
    /// A widget with a size and scale whose subclasses fill in the steps of loading, updating and
    /// drawing; DoDraw is given the fade colour.
    /// </summary>
    public class Widget2 : Widget
    {
        /// <summary>True once the content was loaded, until it is unloaded.</summary>
        protected bool isLoaded;

        public Widget2(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            // Scale starts at 1 rather than the default 0.
            Scale = 1f;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public float Scale { get; set; }
        public bool InTransition
        {
            get { return State == WidgetState.TransitionOn || State == WidgetState.TransitionOff; }
        }

        public override void LoadContent(ContentManager content)
        {
            DoLoadContent(content);
            AfterLoadContent();
            // The flag is set only after both steps return, so it stays false if either throws.
            isLoaded = true;
        }

        public override void UnLoadContent()
        {
            // Only clears the flag: nothing is released here, and the base is not called.
            isLoaded = false;
        }

        public override void Update(GameTime gameTime)
        {
            DoUpdate(gameTime);
            // Subclass changes made in DoUpdate are in place before the base update runs.
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            DoDraw(spriteBatch, FadeColor);
        }

        internal override void OnFadedOut()
        {
            DoAfterOutTransition();
        }

        protected virtual void DoLoadContent(ContentManager content)
        {
        }

        protected virtual void AfterLoadContent()
        {
        }

        protected virtual void DoUpdate(GameTime gameTime)
        {
        }

        protected virtual void DoDraw(SpriteBatch spriteBatch, Color color)
        {
        }

        /// <summary>
        /// The 'new' modifier hides any base member of this name, so OnFadedOut reaches this chain
        /// and not the base one.
        /// </summary>
        protected internal new virtual void DoAfterOutTransition()
        {
        }
    }
}
