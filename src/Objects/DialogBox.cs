using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Localization;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Timer;
using RENNONEX.Core.Widgets;
using SpriteSheetRuntime;

namespace Wizard.Objects
{
    /// <summary>
    /// The feature's message box. At the feature's start the player touches the orb, which then
    /// picks the free games (8, 10 or 12); the other messages stay for the time given. It is
    /// loaded by its owner, from the "dialog" content.
    /// </summary>
    public class DialogBox : Widget
    {
        private static readonly Vector2 boxPosition = new Vector2(261, 100);
        private static readonly TimeSpan fadeTime = TimeSpan.FromMilliseconds(200);

        private readonly SphereTouchAnimation touch;
        private readonly SphereNumberAnimation number;
        private readonly SimpleTimer timer = new SimpleTimer();
        private volatile SpriteSheet sheet;
        private SpriteFont font;
        private DialogBoxType type;
        private bool open;
        private bool chosen;

        public event EventHandler OnSelect;

        public DialogBox(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            ManualLoading = true;
            // The orbs sit centred on the box's glow; they are widgets of the manager too, drawn
            // over the box, and draw nothing until started.
            touch = new SphereTouchAnimation(manager, this) { Position = new Vector2(561, 153), ManualLoading = true };
            touch.OnClick += Touch_OnClick;
            number = new SphereNumberAnimation(manager, this) { Position = new Vector2(611, 203), ManualLoading = true };
            number.OnSelect += Number_OnSelect;
            number.OnFinished += Number_OnFinished;
        }

        public int FreeGames { get; private set; }
        public int FeatureGewinn { get; set; }

        /// <summary>
        /// The start box once the chosen number has been shown; the others once their time ran out.
        /// </summary>
        public bool CanClose
        {
            get { return open && (type == DialogBoxType.FeatureStart ? chosen : !timer.Enabled); }
        }

        public bool ShowMessageBox(DialogBoxType type)
        {
            return ShowMessageBox(type, TimeSpan.Zero);
        }

        /// <summary>
        /// Opens the box: true on the call that opens it, false while it is open.
        /// </summary>
        public bool ShowMessageBox(DialogBoxType type, TimeSpan time)
        {
            if (open)
                return false;
            this.type = type;
            open = true;
            chosen = false;
            timer.Start(time);
            if (type == DialogBoxType.FeatureStart)
                touch.Start();
            FadeInTransition(fadeTime);
            return true;
        }

        /// <summary>
        /// Closes the box once it can close, or at once with force; true when it is closed.
        /// </summary>
        public bool EndMessageBox(bool force)
        {
            if (open && (force || CanClose))
            {
                open = false;
                touch.Stop();
                number.Stop();
                FadeOutTransition(fadeTime);
            }
            return !open;
        }

        public override void AddedToManager()
        {
            manager.AddWidget(touch);
            manager.AddWidget(number);
        }

        public override void RemovedFromManager()
        {
            manager.RemoveWidget(touch);
            manager.RemoveWidget(number);
        }

        public override void LoadContent(ContentManager content)
        {
            touch.LoadContent(content);
            number.LoadContent(content);
            font = content.Load<SpriteFont>("Core/Fonts/font");
            // Set last: Draw waits for it.
            sheet = content.Load<SpriteSheet>("Games/Wizard/Textures/dialog");
        }

        public override void UnLoadContent()
        {
            sheet = null;
            touch.UnLoadContent();
            number.UnLoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            timer.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            SpriteSheet frames = sheet;
            if (frames == null)
                return;
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                spriteBatch.Draw(frames.Texture, boxPosition, frames.SourceRectangle(0), FadeColor);
                string text = Text();
                Vector2 size = font.MeasureString(text);
                spriteBatch.DrawString(font, text, new Vector2(boxPosition.X + (frames.SourceRectangle(0).Width - size.X) / 2, 540), FadeColor);
            }
            finally
            {
                spriteBatch.End();
            }
        }

        private string Text()
        {
            switch (type)
            {
                case DialogBoxType.FeatureEnd:
                    return MultiLanguageSupport.GetLocalizedString("status_feature_end") + "\n" +
                        string.Format(MultiLanguageSupport.GetLocalizedString("gamepays_feature"), FeatureGewinn);
                case DialogBoxType.FeatureRetrigger:
                    return MultiLanguageSupport.GetLocalizedString("status_feature_retrigger");
                default:
                    return MultiLanguageSupport.GetLocalizedString("status_feature");
            }
        }

        private void Touch_OnClick(object sender, EventArgs e)
        {
            number.Start(8);
        }

        private void Number_OnSelect(object sender, EventArgs e)
        {
            FreeGames = number.FreeGames;
            if (OnSelect != null)
                OnSelect(this, EventArgs.Empty);
        }

        private void Number_OnFinished(object sender, EventArgs e)
        {
            chosen = true;
        }
    }
}
