/*
 * Keeps the state of the bar's ten buttons in four arrays indexed by the SlotGameBarButton value.
 * It draws them under three text lines: the status, the line and game pays, and the credit, bet,
 * win and free games. Callers push values through ShowPlayer, ShowWin and the Update methods, and
 * Draw only reads what they stored. The shown win counts from its current figure to the new one
 * through a Counter that Update advances. A tap goes to the first shown, enabled button whose
 * rectangle holds it, which stops that button blinking and raises OnButtonClick.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Localization;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;

namespace RENNONEX.UI
{
    /// <summary>
    /// The button bar at the bottom of the screen: the buttons, each shown or hidden, enabled,
    /// blinking (until tapped or hidden) and held down; the status, the pays of the lines and the
    /// game, the free games, and the player's balance, bet and (counting) win. A tap on a shown,
    /// enabled button raises OnButtonClick.
    /// </summary>
    public class SlotGameBar3 : Widget
    {
        /// <summary>
        /// The bar starts at y 690; a line number above PayLineCount reads as the scatter.
        /// </summary>
        private const int Top = 690, PayLineCount = 10;
        /// <summary>Where each button sits: slots 0 to 2 at the left, 3 and 4 at the right.</summary>
        private static readonly int[] Slot = { 4, 4, 2, 1, 3, 4, 0, 3, 3, 4 };
        /// <summary>
        /// Indexed by (int)SlotGameBarButton, so the enum's ten values must stay in step with
        /// Slot's ten entries.
        /// </summary>
        private readonly bool[] shown = new bool[Slot.Length], enabled = new bool[Slot.Length];
        private readonly bool[] blinking = new bool[Slot.Length], down = new bool[Slot.Length];
        private readonly Counter win = new Counter();
        private Texture2D bar, button;
        private SpriteFont font;
        private string linePays = "", gamePays = "";
        private int balance, bet, played, total;
        /// <summary>
        /// Game time summed in Update, which sets the blink phase.
        /// </summary>
        private TimeSpan clock;

        public event EventHandler<SlotGameBarEventArgs> OnButtonClick;

        public SlotGameBar3(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            // All ten buttons start enabled.
            for (int i = 0; i < Slot.Length; i++)
                enabled[i] = true;
            // The first layout shows Start, BetInc, BetDec, Paytable and Autostart; the others
            // stay hidden.
            SwitchButton(new SlotGameBarButton[] { SlotGameBarButton.Start, SlotGameBarButton.BetInc, SlotGameBarButton.BetDec,
                SlotGameBarButton.Paytable, SlotGameBarButton.Autostart });
            StatusText = "";
        }

        public string StatusText { get; set; }
        /// <summary>Free games are running: the count is shown and the game pays read as the feature's.</summary>
        public bool FreeGames { get; set; }

        public bool ButtonIsEnabled(SlotGameBarButton button)
        {
            return enabled[(int)button];
        }

        public void EnableButton(SlotGameBarButton button, bool value)
        {
            enabled[(int)button] = value;
        }

        public void BlinkButton(SlotGameBarButton button, bool value)
        {
            blinking[(int)button] = value;
        }

        public void DownButton(SlotGameBarButton button, bool value)
        {
            down[(int)button] = value;
        }

        public void SwitchButton(SlotGameBarButton button, bool value)
        {
            shown[(int)button] = value;
            // Hiding a button clears its blinking, so it does not blink when shown again; showing
            // it leaves blinking as it was.
            blinking[(int)button] &= value;
        }

        /// <summary>Shows exactly these buttons.</summary>
        public void SwitchButton(SlotGameBarButton[] buttons)
        {
            // A button is shown if it appears anywhere in the array and hidden otherwise, so an
            // empty array hides them all.
            for (int i = 0; i < Slot.Length; i++)
                SwitchButton((SlotGameBarButton)i, Array.IndexOf(buttons, (SlotGameBarButton)i) >= 0);
        }

        /// <summary>Shows the free games; the third value is always 0 in the callers.</summary>
        public void UpdateFreeGames(int played, int total, int c)
        {
            this.played = played;
            this.total = total;
            // Only the FreeGames setter turns this off again.
            FreeGames = true;
        }

        /// <summary>Line numbers above the pay lines are the scatter's.</summary>
        public void UpdateLinePays(int line, int value)
        {
            linePays = value <= 0 ? "" : line > PayLineCount ? Format("scatterpays", value) : Format("linepays", line, value);
        }

        public void UpdateGamePays(int value)
        {
            // The key depends on FreeGames at call time, so free games must be set before this
            // call to read as the feature's.
            gamePays = value <= 0 ? "" : Format(FreeGames ? "gamepays_feature" : "gamepays", value);
        }

        /// <summary>Shows the end of the win's count at once.</summary>
        public void AbortAnimation()
        {
            win.Stop();
        }

        internal void ShowPlayer(int balance, int bet)
        {
            this.balance = balance;
            this.bet = bet;
        }

        internal void ShowWin(int value, double milliseconds)
        {
            // Counts from win.Value, the figure on screen now, so a new target given mid-count
            // goes on from there and does not jump back.
            win.Start(win.Value, value, milliseconds);
        }

        internal static Rectangle ButtonRect(SlotGameBarButton button)
        {
            int slot = Slot[(int)button];
            // Slots 0 to 2 go from x 12 in 160-pixel steps, slots 3 and 4 from x 1100: Start (slot
            // 4) lands at x 1260 and BetDec (slot 1) at x 172, both at y 705 and 150 x 80.
            return new Rectangle(slot < 3 ? 12 + slot * 160 : 1100 + (slot - 3) * 160, Top + 15, 150, 80);
        }

        public override void LoadContent(ContentManager content)
        {
            bar = content.Load<Texture2D>("Gamebar/bar");
            button = content.Load<Texture2D>("Gamebar/button");
            font = content.Load<SpriteFont>("Core/Fonts/font");
        }

        public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
            foreach (Point tap in UIHelper.Taps(gestures))
            {
                for (int i = 0; i < Slot.Length; i++)
                {
                    // Buttons sharing a slot share a rectangle; the lowest-numbered one that is
                    // shown and enabled takes the tap, and the break keeps the others from getting
                    // it too.
                    if (shown[i] && enabled[i] && ButtonRect((SlotGameBarButton)i).Contains(tap))
                    {
                        blinking[i] = false;
                        if (OnButtonClick != null)
                            OnButtonClick(this, new SlotGameBarEventArgs((SlotGameBarButton)i));
                        break;
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // clock only grows; Draw uses its remainder against 800 ms.
            clock += gameTime.ElapsedGameTime;
            win.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Lit for the first 400 ms of every 800: at 1300 ms the remainder is 500, so the blink
            // is off.
            bool blinkOn = clock.TotalMilliseconds % 800 < 400;
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                // The bar fills the full width from Top to the bottom of the screen.
                spriteBatch.Draw(bar, new Rectangle(0, Top, manager.ScreenRect.Width, manager.ScreenRect.Height - Top), FadeColor);
                for (int i = 0; i < Slot.Length; i++)
                {
                    if (!shown[i])
                        continue;
                    // Disabled grey beats held orange, which beats the blink's yellow.
                    Color color = !enabled[i] ? Color.Gray : down[i] ? Color.Orange : blinking[i] && blinkOn ? Color.Yellow : Color.White;
                    // The label is the enum name in upper case, so Autostart reads AUTOSTART.
                    UIHelper.DrawButton(spriteBatch, button, font, ButtonRect((SlotGameBarButton)i), ((SlotGameBarButton)i).ToString().ToUpperInvariant(), color * transitionPosition);
                }
                string values = string.Format("CREDIT {0}   BET {1}   WIN {2}", balance, bet, win.Value);
                if (FreeGames)
                    values += string.Format("   FREE GAMES {0}/{1}", played, total);
                DrawLine(spriteBatch, StatusText, 0);
                // Trim drops the separator when either pay text is empty.
                DrawLine(spriteBatch, (linePays + "   " + gamePays).Trim(), 1);
                DrawLine(spriteBatch, values, 2);
            }
            finally
            {
                spriteBatch.End();
            }
        }

        private void DrawLine(SpriteBatch spriteBatch, string text, int line)
        {
            // Lines are 32 pixels apart from y 696, centred at x 791 and drawn at 0.8 scale.
            TextHelper.DrawText(spriteBatch, font, text, new Vector2(791, Top + 6 + line * 32), TextAlignment.taCenter, 0.8f, FadeColor);
        }

        private static string Format(string key, params object[] values)
        {
            // The localized text is the format string, so it must use no more placeholders than
            // the values passed, or string.Format throws.
            return string.Format(MultiLanguageSupport.GetLocalizedString(key), values);
        }
    }
}
