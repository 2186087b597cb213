/*
 * Draws one reel as a vertical strip of symbol indices scrolled by a pixel offset. The constructor
 * or Init sizes the strip and starts the offset near its end, SetSlots fills it, and SpinPosition
 * moves it. Both draw methods turn the offset into a top strip index plus a fractional row. Draw
 * clips the first and last rows to exactly RowCount rows of height, while DrawDirect draws whole
 * symbols across extra rows, drawing either the regular or the oversize symbols in one call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wizard.Logic;
using SpriteSheetRuntime;
using Wizard.Objects;

namespace Wizard.Reels
{
    /// <summary>
    /// A strip of symbols scrolled by a pixel offset, drawn RowCount rows high with scatter
    /// teasers drawn on top.
    /// </summary>
    public class VirtualReel
    {
        private int slotCount;
        private int[] slots;
        /// <summary>
        /// Pixel offset into the strip: each 188 px (one Height) of increase moves the top visible
        /// slot one index further along the array.
        /// </summary>
        private int spinPosition = 0;
        private Slotmachine slotmachine;
        private TeaserAnimation teaser;

        public VirtualReel(int slotCount, Slotmachine slotmachine, TeaserAnimation teaser)
        {
            this.slotCount = slotCount;
            this.slotmachine = slotmachine;
            this.teaser = teaser;

            this.slots = new int[slotCount];
            // Starts RowCount + 3 slots up from the strip's end; for 20 slots and 3 rows this is
            // 14 * 188 = 2632.
            this.spinPosition = (slotCount - (ReelInfo.RowCount + 3)) * ReelInfo.Height;
        }
        public void Init(int slotCount)
        {
            this.slotCount = slotCount;

            this.slots = new int[slotCount];
            // Same start offset as the constructor; the array is replaced, so any slots set
            // earlier are lost.
            this.spinPosition = (slotCount - (ReelInfo.RowCount + 3)) * ReelInfo.Height;

        }

        public int SpinPosition
        {
            get { return spinPosition; }
            set
            {
                // Only the lower bound is clamped, so negative offsets stop at 0, where Draw's top
                // slot is index 1.
                spinPosition = value;
                if (spinPosition < 0)
                {
                    spinPosition = 0;
                }
            }
        }

        public int SlotCount
        {
            get { return slotCount;  }
        }
        public void SetSlots(int[] slots)
        {
            // Copies into the existing array, so the input may not be longer than SlotCount, and
            // later changes to the caller's array are not seen.
            slots.CopyTo(this.slots, 0);
        }
        public int[] GetSlots
        {
            get { return slots;  }
        }

        public void Draw(SpriteBatch batch, Rectangle destRect, bool blur, Color fadeColor, int speed, bool end)
        {
            SpriteSheet sheetSymbols = this.slotmachine.sheetSymbols;

            // slotsAt counts the rows between the offset and the strip end. With 20 slots and
            // spinPosition 2726 it is (3760 - 2726) / 188 = 5.5, giving topSlot 19 - 6 + 2 = 15
            // and fracPart 0.5.
            float slotsAt = (((slotCount) * (float) ReelInfo.Height) - spinPosition) / ReelInfo.Height;

            
            int topSlot = (slotCount-1) - ((int) Math.Ceiling(slotsAt)) + 2;
            decimal fracPart = (decimal)(slotsAt) - decimal.Truncate((decimal)(slotsAt));

            int remainingHeight = ReelInfo.RowCount * ReelInfo.Height;

            Rectangle rec = new Rectangle(destRect.X, destRect.Y, ReelInfo.Width, ReelInfo.Height);
            // With fracPart 0.5, the first row is 94 px high, leaving 470 of the 564 px window;
            // with no fraction, a full 188 px row is taken.
            if (fracPart > 0)
            {
                rec.Height = (int)(ReelInfo.Height * fracPart);
                remainingHeight -= (int)(ReelInfo.Height * fracPart);
            }
            else
            {
                remainingHeight -= ReelInfo.Height;
            }

            Rectangle recSrc = sheetSymbols.SourceRectangle(slots[topSlot]);
            // The source is shifted down by the hidden part, so the top row shows the bottom of
            // its symbol: a 94 px offset and 94 px height in the example.
            int difference = ReelInfo.Height - rec.Height;
            int visibleHeight = rec.Height;
            recSrc.Height = visibleHeight;
            recSrc.Offset(0, difference);

            batch.Draw(sheetSymbols.Texture, new Vector2(rec.Left, rec.Top), recSrc, fadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);

            // Draw Teaser
            if (SlotInfo.IsScatter((SlotSymbol)slots[topSlot]) && teaser.Enabled)
            {
                // The Blank frame, clipped to the same visible height, goes under the teaser.
                recSrc = sheetSymbols.SourceRectangle((int)SlotSymbol.Blank);
                recSrc.Height = visibleHeight;
                recSrc.Offset(0, difference);
                teaser.Draw(batch, new Vector2(rec.Left, rec.Top), recSrc, ReelInfo.Scale);
            }

            rec.Offset(0, rec.Height * ReelInfo.Scale);

            // Continuing the example, slots 16 and 17 are drawn at 188 px and slot 18 gets the
            // remaining 94 px, for 94 + 188 + 188 + 94 = 564 in all.
            for (int i = 1; i <= ReelInfo.RowCount; i++)
            {
                int height = ReelInfo.Height;
                // The last row is cut to what remains so the reel never draws past RowCount rows.
                if ((remainingHeight - ReelInfo.Height) < 0)
                {
                    height = remainingHeight;
                }

                rec.Height = height;
                recSrc = sheetSymbols.SourceRectangle(slots[topSlot + i]);
                recSrc.Height = height;
                batch.Draw(sheetSymbols.Texture, new Vector2(rec.Left, rec.Top), recSrc, fadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                // Draw Teaser
                if (SlotInfo.IsScatter((SlotSymbol)slots[topSlot + i]) && teaser.Enabled)
                {
                    recSrc = sheetSymbols.SourceRectangle((int)SlotSymbol.Blank);
                    recSrc.Height = height;
                    teaser.Draw(batch, new Vector2(rec.Left, rec.Top), recSrc, ReelInfo.Scale);
                }

                if (i > 0)
                {
                    remainingHeight -= ReelInfo.Height;
                }

                if (topSlot + i + 1 >= slotCount)
                {
                    break;
                }

                rec.Offset(0, ReelInfo.Height * ReelInfo.Scale);
            }
        }
        public void DrawDirect(SpriteBatch batch, Rectangle destRect, bool blur, Color fadeColor, int speed, bool end, bool oversize)
        {
            
            SpriteSheet sheetSymbols = this.slotmachine.sheetSymbols;

            
            float height = ReelInfo.Height;

            float slotsAt = (((slotCount) * (float)ReelInfo.Height) - spinPosition) / ReelInfo.Height;
            
            // Unlike Draw there is no +2 and the loop starts at i = 1, so the first symbol drawn
            // sits one row above destRect; with slotsAt 6 it is slot 14 at destRect.Y - 188.
            int topSlot = (slotCount-1) - ((int)Math.Ceiling(slotsAt));
            decimal fracPart = (decimal)(slotsAt) - decimal.Truncate((decimal)(slotsAt));

            Vector2 drawLoc = new Vector2(destRect.X, destRect.Y - ReelInfo.Height * 2);
            // For fracPart 0.5 the start is destRect.Y - 376 + 188 + 94 - 188 = destRect.Y - 282,
            // which puts the second symbol's lower half at the top of destRect, as in Draw.
            if (fracPart > 0)
            {
                drawLoc.Y += height + (int)(height * (float)fracPart);
            }
            else
            {
                drawLoc.Y += height * 2;
            }
            drawLoc.Y -= height;
            
            // Draws RowCount + 3 rows, the visible ones plus the rows around them.
            for (int i = 1; i < ReelInfo.RowCount + 4; i++)
            {
                Rectangle recSrc = sheetSymbols.SourceRectangle(slots[topSlot + i]);
                // With oversize false, only regular symbols are drawn, each on a Blank backing;
                // with oversize true, only oversize symbols are drawn, shifted up and left by 14
                // by 60 px.
                if(  (!oversize && !SlotInfo.IsOversizeSymbol((SlotSymbol)slots[topSlot + i])) || 
                    (oversize && SlotInfo.IsOversizeSymbol((SlotSymbol)slots[topSlot + i]))  )
                {
                batch.Draw(sheetSymbols.Texture, drawLoc, sheetSymbols.SourceRectangle((int)SlotSymbol.Blank), fadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                batch.Draw(sheetSymbols.Texture, oversize ? drawLoc - new Vector2(14, 60) : drawLoc, recSrc, fadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);

                }
                // Draw Teaser
                if (SlotInfo.IsScatter((SlotSymbol)slots[topSlot + i]) && teaser.Enabled)
                {
                    // The teaser is drawn for scatters in either mode, at the same 14 by 60
                    // offset.
                    teaser.Draw(batch, drawLoc - new Vector2(14, 60), sheetSymbols.SourceRectangle((int)SlotSymbol.ScatterBlur), ReelInfo.Scale);
                }
                if (topSlot + i + 1 >= slotCount)
                {
                    break;
                }

                drawLoc.Y += height;
            }

        }    
    }
    
}
