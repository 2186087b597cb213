/*
 * Runs a double-or-nothing gamble on a stake. Start sets the value and fades in, each Push doubles
 * or loses it, and Collect or Stop ends the round. BeginLoading loads the content on a thread-pool
 * worker, and Draw shows nothing until LoadContent has set loaded. A tap on the gamble area only
 * raises OnClickGamble and does not gamble, so the owner decides whether to call Push. A loss
 * starts a 1.5 second timer that Update advances, and AfterLoose is raised when it runs out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.RNG;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Timer;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;

namespace RENNONEX.Objects
{
    /// <summary>
    /// The gamble ladder, loaded on demand. It starts with a stake; each gamble doubles the value
    /// with even odds, or loses it: the value is then 0, the game is over, OnLoose is raised, and
    /// AfterLoose follows its short animation. Its gamble button raises OnClickGamble (the owner
    /// answers with Push); its collect button and Collect() raise OnClickCollect and close it.
    /// </summary>
    public class Ladder : Widget
    {
        /// <summary>
        /// Number of values drawn: the current one and the next five doubles.
        /// </summary>
        private const int Rungs = 6;
        private static readonly Rectangle LadderRect = new Rectangle(471, 40, 480, 640);
        internal static readonly Rectangle GambleRect = new Rectangle(980, 380, 150, 80), CollectRect = new Rectangle(980, 480, 150, 80);
        /// <summary>
        /// Static, so one load at a time across all ladders; volatile because the worker thread
        /// writes it and the game thread reads it.
        /// </summary>
        private static volatile bool isLoading;
        private readonly string textureName;
        private readonly SimpleTimer looseTimer = new SimpleTimer();
        /// <summary>
        /// LoadContent sets this on the worker thread after assigning the textures and font; Draw
        /// checks it first.
        /// </summary>
        private volatile bool loaded;
        /// <summary>
        /// True from Start until a loss, Collect or Stop; Push, Collect and the gamble area act
        /// only while it is set.
        /// </summary>
        private bool running;
        private Texture2D texture, button;
        private SpriteFont font;

        public event EventHandler OnLoose;
        public event EventHandler AfterLoose;
        public event EventHandler OnClickCollect;
        public event EventHandler OnClickGamble;

        public Ladder(IWidgetManager manager, IWidget parent, string textureName)
            : base(manager, parent)
        {
            this.textureName = textureName;
            ManualLoading = true;
        }

        public static bool IsLoading
        {
            get { return isLoading; }
        }

        public int Punkte { get; private set; }
        public bool GameOver { get; private set; }

        /// <summary>Loads the content from the "ladder" content on a worker thread, once.</summary>
        public void BeginLoading()
        {
            // A call while a load runs, or after one has finished, does nothing.
            if (loaded || isLoading)
                return;
            isLoading = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                ManualLoadContent(manager.ContentByName("ladder"));
                isLoading = false;
            });
        }

        public void Start(int value)
        {
            Punkte = value;
            GameOver = false;
            running = true;
            FadeInTransition(TimeSpan.FromMilliseconds(200));
        }

        /// <summary>Gambles the value: doubled or lost, with even odds.</summary>
        public void Push()
        {
            // Refuses a gamble outside a round or one that would overflow: int.MaxValue / 2 is
            // 1073741823, so 1073741823 still doubles to 2147483646 but 1073741824 is refused.
            if (!running || Punkte > int.MaxValue / 2)
                return;
            // A 0 doubles the value; any other result loses it.
            if (CasinoRNG.GetNumber(0, 2) == 0)
            {
                Punkte *= 2;
                manager.SoundManager.PlaySound("cash", false);
                return;
            }
            // The value, GameOver and running are set and the timer started before OnLoose, so
            // handlers already see Punkte 0 and GameOver true.
            Punkte = 0;
            GameOver = true;
            running = false;
            looseTimer.Start(TimeSpan.FromMilliseconds(1500));
            if (OnLoose != null)
                OnLoose(this, EventArgs.Empty);
        }

        public void Collect()
        {
            // Once the round has ended, a second collect raises nothing.
            if (!running)
                return;
            if (OnClickCollect != null)
                OnClickCollect(this, EventArgs.Empty);
            Stop();
        }

        public void Stop()
        {
            running = false;
            FadeOutTransition(TimeSpan.FromMilliseconds(200));
        }

        public override void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>(textureName);
            button = content.Load<Texture2D>("Gamebar/button");
            font = content.Load<SpriteFont>("Core/Fonts/font");
            loaded = true;
        }

        public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
            foreach (Point tap in UIHelper.Taps(gestures))
            {
                // Gamble taps count only while running; a tap in the collect area goes to Collect
                // even after the buttons are hidden, where the running check stops it.
                if (running && GambleRect.Contains(tap) && OnClickGamble != null)
                    OnClickGamble(this, EventArgs.Empty);
                else if (CollectRect.Contains(tap))
                    Collect();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The timer runs only after a loss.
            if (!looseTimer.Enabled)
                return;
            looseTimer.Update(gameTime);
            // AfterLoose is raised once, on the frame the timer stops, because later frames return
            // at the Enabled check.
            if (!looseTimer.Enabled && AfterLoose != null)
                AfterLoose(this, EventArgs.Empty);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!loaded)
                return;
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                // After a loss the ladder is tinted red and only the bottom value, 0, is drawn.
                spriteBatch.Draw(texture, LadderRect, GameOver ? Color.Red * transitionPosition : FadeColor);
                // The value now at the bottom rung, the values of the next gambles above it.
                for (int i = 0; i < (GameOver ? 1 : Rungs); i++)
                {
                    // Rungs are 100 pixels apart, starting 60 above Bottom 680: the first value
                    // sits at y 620, the sixth at 120.
                    Vector2 at = new Vector2(LadderRect.Center.X, LadderRect.Bottom - 60 - i * 100);
                    // Shifting a long by i gives Punkte times 2 to the i without int overflow, so
                    // a stake of 50 reads 50, 100, 200, 400, 800, 1600.
                    TextHelper.DrawTextEx(spriteBatch, font, ((long)Punkte << i).ToString(), at, TextAlignment.taCenter, 1f, (i == 0 ? Color.Yellow : Color.White) * transitionPosition);
                }
                if (running)
                {
                    UIHelper.DrawButton(spriteBatch, button, font, GambleRect, "GAMBLE", FadeColor);
                    UIHelper.DrawButton(spriteBatch, button, font, CollectRect, "COLLECT", FadeColor);
                }
            }
            finally
            {
                spriteBatch.End();
            }
        }
    }
}
