/*
 * Shows a paged pay table over the game: a sprite sheet background for each page plus payout
 * amounts for twelve symbol entries, computed from the player's current bet. StartLoading loads
 * the content on a thread-pool thread, and the content is freed again after each fade-out; the
 * static isLoading flag and manager.InGameLoading mark a load in progress. ShowPayTable resets to
 * the first page, recomputes the amounts and fades in. MoveToNextPage cycles through three pages,
 * and DoDraw uses the page index to choose which entries to draw.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using RENNONEX.Core.Widgets;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Animation;
using SpriteSheetRuntime;
using RENNONEX.Core.UI;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.RNG;
using RENNONEX.Logic;
using Wizard.Logic;

namespace Wizard.GameScreens
{
    internal class PayTableScreen : Widget2
    {
        public static bool IsLoading
        {
            get
            {
                return isLoading;
            }
        }

        private SpriteSheet sheet;
        /// <summary>
        /// Holds one payout string per entry and line (12 entries, 3 lines each), filled by
        /// UpdatePayOut.
        /// </summary>
        private string[,] text = new string[12, 3];
        private PlayerLogic player;
        private SpriteFont font, fontInfo;
        private int pageIndex;
        /// <summary>
        /// This field is static, so it is shared by every instance and readable through IsLoading
        /// without a reference to the screen.
        /// </summary>
        static bool isLoading;

        public PayTableScreen(IWidgetManager manager, IWidget parent, PlayerLogic player)
            : base(manager, parent)
        {
            ManualLoading = true;
            this.player = player;
        }


        protected override void DoLoadContent(ContentManager content)
        {
            if (CanLoadContent)
            {
                sheet = content.Load<SpriteSheet>("Games/Wizard/Backgrounds/paytable");
                font = content.Load<SpriteFont>("Games/Wizard/Textures/fontpaytable");
                fontInfo = content.Load<SpriteFont>("Gamebar/fontMessage");
                // The widget's size is taken from the first page's source rectangle.
                Width = SourceRect(0).Width;
                Height = SourceRect(0).Height;
                isLoading = false;
                manager.InGameLoading = false;
            }
        }
        
        public override void UnLoadContent()
        {
            sheet = null;
            font = null;
            fontInfo = null;
            base.UnLoadContent();
        }

        protected override void DoDraw(SpriteBatch spriteBatch, Color color)
        {
            // Spacing is stored on the SpriteFont object itself, so it is set again before each
            // use.
            fontInfo.Spacing = -2f;
            spriteBatch.Begin();
            try
            {
                spriteBatch.Draw(sheet.Texture, Position, SourceRect(pageIndex), color);

				switch(pageIndex)
                {
                    case 0:
                        // Page 0 shows entries 0 to 8 and page 1 shows entries 9 to 11; the third
                        // page shows only its background and the page label.
                        for(int a = text.GetLowerBound(0); a < 9; a++)
                        {
                            for(int b = 0; b < PayTableHelper.TextCount[a]; b++)
                            {
                                DrawScore(spriteBatch, a, b, color);
                            }
                        }
                        break;

                    case 1:
                        for (int a = 9; a <= text.GetUpperBound(0); a++)
                        {
                            for (int b = 0; b < PayTableHelper.TextCount[a]; b++)
                            {
                                DrawScore(spriteBatch, a, b, color);
                            }
                        }
                        break;
                }

				// The page label is one-based; for example, index 1 shows "2 / 3".
				TextHelper.DrawText(spriteBatch, fontInfo, (pageIndex + 1).ToString() + " / 3", Position + new Vector2(580, 580), TextAlignment.taCenter, 0.5f, color);
            }
            finally
            {
                spriteBatch.End();
            }
        }

        protected internal override void DoAfterOutTransition()
        {
            // Content is released once the fade-out finishes. DoDraw uses sheet and the fonts, so
            // the content needs a fresh load before the screen is drawn again.
            ReleaseContent();
            base.DoAfterOutTransition();
        }

        public void StartLoading()
        {
            isLoading = true;
            manager.InGameLoading = true;
            // Loading runs off the calling thread; DoLoadContent clears both flags set here when
            // it loads.
            ThreadPool.QueueUserWorkItem(ThreadLoadingContent);
        }

        public void ReleaseContent()
        {
            if (isLoaded)
            {
                Visible = false;
                UnLoadContent();
                // Besides dropping this widget's references, this unloads the shared "paytable"
                // content manager and forces a garbage collection, so the freed textures are
                // reclaimed right away.
                manager.ContentByName("paytable").Unload();
                GC.Collect();
            }
        }

        public void ShowPayTable()
        {
            pageIndex = 0;
            
            // The amounts reflect the bet at the moment of showing; UpdatePayTable recomputes them
            // if the bet changes while the table is open.
            UpdatePayOut(player.Einsatz);
            
            TopLeft = new Vector2(128, 65);
            FadeInTransition(TimeSpan.FromMilliseconds(100));
        }

        public void HidePaytable()
        {
            FadeOutTransition(TimeSpan.FromMilliseconds(100));
        }

        public void UpdatePayTable()
        {
            UpdatePayOut(player.Einsatz);
        }

        public void MoveToNextPage()
        {
            manager.SoundManager.PlaySoundNew("click");
            // Pages wrap around: 0 → 1 → 2 → 0.
            if (pageIndex + 1 > 2)
            {
                pageIndex = 0;
                return;
            }

            ++pageIndex;
        }

        protected void UpdatePayOut(float bet)
        {
            for (int a = text.GetLowerBound(0); a <= text.GetUpperBound(0); a++)
            {
                for (int b = 0; b < PayTableHelper.TextCount[a]; b++)
                {
                    // Entry a is symbol value a + 1, and line b is the count 5 − b, so the three
                    // lines list 5, 4 and 3 of a kind. The product is truncated toward zero: a
                    // multiplier of 10 with a bet of 2.5 gives "25", and 12.9 would show as "12".
                    text[a, b] = ((int)(OddsTable.GetMultiplier((SlotSymbol)(a + 1), 5 - b) * bet)).ToString();
                }
            }
        }
        
        protected void DrawScore(SpriteBatch batch, int a, int b, Color color)
        {
            font.Spacing = 1f;
            // The text is right-aligned on the layout point, shifted by the screen's Position and
            // raised by 2 pixels.
            TextHelper.DrawTextEx(batch, font, text[a, b], PayTableHelper.TextPosition(a, b) + Position - new Vector2(0f, 2f),
                    TextAlignment.taRight, 1f, color);
        }

        protected void ThreadLoadingContent(object stateInfo)
        {
            ManualLoadContent(manager.ContentByName("paytable"));
        }

        protected Rectangle SourceRect(int page)
        {
            return sheet.SourceRectangle(page);
        }
    }
}
