/*
 * Runs one reel column of the slot machine: it keeps a symbol strip and the symbols showing in
 * each row, scrolls the strip during a spin, then eases it to a stop. Spin builds a new strip with
 * the old symbols at its end and the new result near its start, and each Update moves SpinPosition
 * down until the stop phase takes over. Once the reel stops, drawing switches from scrolling
 * through VirtualReel to drawing each row on its own. The reel shares the parent Slotmachine's
 * StopValues matrix, PAR sheet, symbol sheet, shake state and the other reels through SlotLines,
 * and the wild and scatter animations change symbols there.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using RENNONEX.Core.Animation;
using RENNONEX.Core.Timer;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Widgets;

using Wizard.Logic;
using SpriteSheetRuntime;
using Wizard.Objects;

namespace Wizard.Reels
{
    public class SlotLine : Widget
    {
        /// <summary>
        /// The parent widget cast to its concrete type; the reel reads the shared matrix, PAR
        /// sheet, sprite sheet, shake state and neighbouring reels through it.
        /// </summary>
        private Slotmachine slotMachine;
        /// <summary>
        /// The full symbol strip that VirtualReel scrolls through; its length changes on each Spin.
        /// </summary>
        private int[] slots;
        /// <summary>
        /// The symbol id in each visible row, top to bottom; this is what the reel reports as its
        /// result and what it draws while stopped.
        /// </summary>
        private int[] stops = new int[ReelInfo.RowCount];
        /// <summary>
        /// Rows flagged here are left out of the stopped drawing, so another widget can animate
        /// that row in their place.
        /// </summary>
        private bool[] animated = new bool[ReelInfo.RowCount];
        private bool[] light = new bool[ReelInfo.RowCount];
        private bool spinningFlag = false;
        private bool stopFlag = false;
        private bool breakFlag = false;
        /// <summary>
        /// The SpinPosition at which the new stops are in view; Spin sets it to RowCount rows down
        /// the strip.
        /// </summary>
        private int stopValue;
        /// <summary>
        /// Pixels left to scroll at full speed; Update subtracts speed from it, and the stop phase
        /// starts when it reaches zero while state is still -1.
        /// </summary>
        private int distance;
        /// <summary>
        /// Pixels subtracted from SpinPosition on each Update in which the reel moves.
        /// </summary>
        private int speed;
        private bool stopEventTriggered = false;
        private bool stopped = false;
        private int lineIndex;
        /// <summary>
        /// Strip index handed to and returned from GenerateStripe, and stored in the matrix by
        /// CopyTo; it starts at -1.
        /// </summary>
        private int reelIndex = -1;
        private VirtualReel virtualReel;
        private Texture2D textureLight;
        /// <summary>
        /// Stop-phase step: -1 while scrolling at full speed, then 0, 2, 3, 4, 5 and 15 while the
        /// reel overshoots, pauses and eases back onto stopValue.
        /// </summary>
        private int state = 0;
        private bool blur = false;
        private bool spinEnd = false;
        private Vector2 position;
        /// <summary>
        /// Overshoot in pixels below stopValue, measured in state 4 and eased back out in state 5.
        /// </summary>
        private int offs;
        /// <summary>
        /// Set when Stop cuts a spin short; PlayBonusReelrun then stops the scatter reel-run music
        /// and skips starting it.
        /// </summary>
        private bool userstop = false;
        private TimeBasedAnimation animation = new TimeBasedAnimation();
        private TimeBasedAnimation animationStart = new TimeBasedAnimation();
        private SimpleTimer timerDelay = new SimpleTimer();
        private TeaserAnimation teaserAnimation;

        private WildTransformAnimation transformAnimation;
        /// <summary>
        /// True from StartTransform until the transform animation raises OnFinished.
        /// </summary>
        private bool transforming = false;

        private ScatterReelAnimation scatterReelAnimation;
        private WildMoveAnimation wildMoveAnimation;

        public override Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /* Koordinate pojedinog slota */
        public int SlotX
        {
            get { return (int)Position.X; }
        }
        /// <summary>
        /// Uses the unscaled ReelInfo.Height, so row 2 sits at Position.Y + 2 * Height.
        /// </summary>
        public int SlotY(int index)
        {
            return (int)Position.Y + (index * ReelInfo.Height);
        }

        public SlotSymbol Symbol(int index)
        {
            return (SlotSymbol)(stops[index]);
        }

        public void SwitchSymbol(int index, SlotSymbol symbol)
        {
            this.stops[index] = (int)symbol;
        }

        /// <summary>
        /// Stays true through the whole settling phase, not only while scrolling at full speed, and
        /// turns false only when state 15 clears both flags.
        /// </summary>
        public bool IsSpinning
        {
            get { return (this.spinningFlag || this.stopFlag); }
        }

        public int LineIndex
        {
            get { return this.lineIndex; }
        }

        /// <summary>
        /// Becomes true only when the settle sequence reaches state 15; Spin sets it back to false.
        /// </summary>
        public bool Stopped
        {
            get { return this.stopped; }
        }

        public bool Light(int slot)
        {
            return this.light[slot];
        }

        public bool Transforming
        {
            get { return this.transforming; }
        }

        /// <summary>
        /// Raised once per spin, on the first Update of the stop phase and before the reel has
        /// finished settling.
        /// </summary>
        public event EventHandler OnStop;

        public SlotLine(IWidgetManager manager, IWidget parent, int lineIndex)
            : base(manager, parent)
        {
            // The parent must be a Slotmachine, because the cast throws otherwise.
            this.slotMachine = (Slotmachine)(parent);

            this.lineIndex = lineIndex;

            teaserAnimation = new TeaserAnimation(manager, this, slotMachine);
            teaserAnimation.Visible = false;

            // The reel passes itself in twice: once as the parent widget and once as the reel
            // whose symbols get transformed.
            transformAnimation = new WildTransformAnimation(manager, this, this);
            transformAnimation.Visible = false;
            transformAnimation.OnTransform += new EventHandler(transformAnimation_OnTransform);
            transformAnimation.OnFinished += new EventHandler(transformAnimation_OnFinished);

            scatterReelAnimation = new ScatterReelAnimation(manager, this);
            scatterReelAnimation.Visible = false;

            wildMoveAnimation = new WildMoveAnimation(manager, this, slotMachine);
            wildMoveAnimation.Visible = false;
            wildMoveAnimation.OnFinished += new EventHandler(WildMoveAnimation_OnFinished);

            // Every row starts lit.
            for(int a = 0; a < ReelInfo.RowCount; a++)
                light[a] = true;

            // Each later reel gets a longer strip, so it scrolls further and lands after the reels
            // to its left. Reel 0 has 4*RowCount slots, and each step in lineIndex adds
            // RowCount+3 more.
            this.slots = new int[4 * ReelInfo.RowCount + (lineIndex * (ReelInfo.RowCount + 3))];

            // The virtual reel gets the same length as the slots array, so indices near SlotCount
            // address the end of that strip.
            virtualReel = new VirtualReel((4 * ReelInfo.RowCount + (lineIndex * (ReelInfo.RowCount + 3))), slotMachine, teaserAnimation);
        }

        /// <summary>
        /// When the moving wild finishes on this reel, the reel to its left becomes all Wizard,
        /// both in that SlotLine's stops and in the shared StopValues matrix, so drawing and the
        /// evaluation agree. Reel 0 has no left neighbour and changes nothing. Rows 0 to 2 are
        /// written by index.
        /// </summary>
        void WildMoveAnimation_OnFinished(object sender, EventArgs e)
        {
            if(this.lineIndex - 1 >= 0)
            {
                slotMachine.SlotLines[this.lineIndex - 1].SwitchSymbol(0, SlotSymbol.Wizard);
                slotMachine.SlotLines[this.lineIndex - 1].SwitchSymbol(1, SlotSymbol.Wizard);
                slotMachine.SlotLines[this.lineIndex - 1].SwitchSymbol(2, SlotSymbol.Wizard);

                slotMachine.StopValues.SetValues(this.lineIndex - 1, 0, SlotSymbol.Wizard);
                slotMachine.StopValues.SetValues(this.lineIndex - 1, 1, SlotSymbol.Wizard);
                slotMachine.StopValues.SetValues(this.lineIndex - 1, 2, SlotSymbol.Wizard);
            }
        }

        void transformAnimation_OnFinished(object sender, EventArgs e)
        {
            this.transforming = false;
        }

        /// <summary>
        /// Runs at the point in the transform animation where the symbols switch: each row that is
        /// not already a Wizard becomes one.
        /// </summary>
        void transformAnimation_OnTransform(object sender, EventArgs e)
        {
            for(int a = 0; a < ReelInfo.RowCount; a++)
            {
                if(this.stops[a] != (int)SlotSymbol.Wizard)
                {
                    this.SwitchSymbol(a, SlotSymbol.Wizard);
                }
            }
        }

        public override void LoadContent(ContentManager content)
        {
            // Load reel light.
            textureLight = content.Load<Texture2D>(@"Core/Textures/blank");

            teaserAnimation.LoadContent(content);

            transformAnimation.LoadContent(content);
            scatterReelAnimation.LoadContent(content);

            base.LoadContent(content);
        }

        public override void UnLoadContent()
        {
            textureLight = null;

            teaserAnimation.UnLoadContent();

            transformAnimation.UnLoadContent();

            scatterReelAnimation.UnLoadContent();

            base.UnLoadContent();
        }

        public void LoadFeatureContent(ContentManager content)
        {
        }

        public void UnloadFeatureContent()
        {
        }

        public void StartScatterReelrun()
        {
            scatterReelAnimation.Start();
        }

        public void StopScatterReelrun()
        {
            scatterReelAnimation.Stop();
        }

        /// <summary>
        /// Transforms only when HasWild holds, that is, a single Wizard in the middle row. The rows
        /// that are not Wizard are marked for the animation, and transforming stays true until its
        /// OnFinished handler runs.
        /// </summary>
        public void StartTransform()
        {
            if(!HasWild)
                    return;

            bool[] positions = new bool[ReelInfo.RowCount];

            for(int a = 0; a < ReelInfo.RowCount; a++)
            {
                if(Symbol(a) != SlotSymbol.Wizard)
                {
                    positions[a] = true;
                }
            }

            transformAnimation.Start(positions);
            transforming = true;
        }

        public override void Update(GameTime gameTime)
        {
            // The child animations advance every frame, whether or not the reel is spinning.
            teaserAnimation.Update(gameTime);

            transformAnimation.Update(gameTime);

            scatterReelAnimation.Update(gameTime);

            wildMoveAnimation.Update(gameTime);

            timerDelay.Update(gameTime);
            if(!timerDelay.Enabled && animationStart.Enabled)
                animationStart.Update(gameTime);

            // Nothing moves unless the reel is scrolling or settling. A stopped reel only advances
            // its child animations.
            if(spinningFlag || stopFlag)
            {
                // The settle sequence runs one step per Update, before the movement code below.
                // Trace with no wrap: the state 0 frame sets speed 70 and then scrolls 70 past
                // stopValue, the state 2 frame scrolls 10 more, and state 3 sets speed 0, so state
                // 4 measures offs = 80.
                if(stopFlag && !breakFlag)
                {
                    switch(state)
                    {
                        case 0:
                            speed = 70;
                            state = 2;
                            break;
                        case 1:
                            speed = 30;
                            state = 3;
                            break;
                        case 2:
                            speed = 10;
                            state = 3;
                            break;
                        case 3:
                            speed = 0;
                            blur = false;
                            // A short pause before the ease-back begins.
                            animation.Start(TimeSpan.FromMilliseconds(10), 1);
                            state = 4;
                            break;
                        case 4:
                            animation.Update(gameTime);
                            if(!animation.Enabled)
                            {
                                state = 5;
                                // offs is positive when the reel has overshot below stopValue, for
                                // example 80 after the states 0 and 2 steps.
                                offs = stopValue - virtualReel.SpinPosition;
                                animation.Start(TimeSpan.FromMilliseconds(190), -1);
                            }
                            break;
                        case 5:
                            animation.Update(gameTime);
                            if(!animation.Enabled)
                            {
                                state = 15;
                            }

                            speed = 0;

                            // Eases from the overshoot back toward stopValue as animation.Position
                            // changes. When Position is 0 the reel sits exactly on stopValue, and
                            // when it is 1 it sits offs pixels below.
                            virtualReel.SpinPosition = this.stopValue - (int)(Math.Round(offs * animation.Position));
                            break;
                        case 15:
                            // Final step: clears both flags so IsSpinning goes false, snaps
                            // exactly onto stopValue and marks the reel stopped.
                            stopFlag = false;
                            spinningFlag = false;
                            breakFlag = false;

                            virtualReel.SpinPosition = stopValue;

                            stopped = true;
                            speed = 0;

                            break;
                    }

                    // stopEventTriggered is reset in Spin, so OnStop fires once per spin even
                    // though this block runs every settling frame.
                    if(!stopEventTriggered)
                    {
                        stopEventTriggered = true;

                        if(OnStop != null)
                        {
                            OnStop(this, EventArgs.Empty);
                        }
                    }
                }

                // The full-speed scroll has used up its distance, or Stop zeroed it. The reel
                // snaps to stopValue and switches into the settle phase at state 0.
                if(distance <= 0 && state == -1)
                {
                    virtualReel.SpinPosition = stopValue;

                    stopFlag = true;
                    spinningFlag = false;
                    speed = 0;
                    blur = false;

                    virtualReel.SpinPosition -= speed;

                    // The plain stop sound is skipped when a teaser took over, when the reel or
                    // the machine already counts as stopped, or when this reel is the shift
                    // target. Reel 0 uses "reelstop" and reel n uses "reelstop" followed by n.
                    if(!PlayBonusReelrun() && !this.stopped && !slotMachine.Stopped && !shift)
                    {
                        if(lineIndex == 0)
                        {
                            manager.SoundManager.PlaySound("reelstop", false);
                        }
                        else
                        {
                            manager.SoundManager.PlaySound("reelstop" + lineIndex.ToString(), false);
                        }
                    }

                    // Setting state to 0 also keeps this branch from running again, since it needs
                    // state -1.
                    state = 0;
                }
                else if(!timerDelay.Enabled)
                {
                    // Movement is gated only on timerDelay, so it also runs during the settle
                    // states that set a nonzero speed.
                    distance -= speed;
                    virtualReel.SpinPosition -= speed;
                    if(virtualReel.SpinPosition < 0)
                    {
                        // Scrolling past the top wraps to the end of the strip, minus the
                        // overshoot. For example, -30 becomes (SlotCount - RowCount) * Height -
                        // 30.
                        virtualReel.SpinPosition = (virtualReel.SlotCount - ReelInfo.RowCount) * ReelInfo.Height - Math.Abs(virtualReel.SpinPosition);
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Rectangle destRect = new Rectangle(
                (int)Position.X,
                (int)Position.Y,
                ReelInfo.Width,
                ReelInfo.Height * ReelInfo.RowCount);

            // While scrolling, VirtualReel draws the strip at SpinPosition. It is called with
            // false and then true as the last argument, and blur is on until the settle phase
            // clears it.
            if((spinningFlag || stopFlag) && !breakFlag)
            {
                this.virtualReel.DrawDirect(spriteBatch, destRect, blur, FadeColor, speed, spinEnd, false);
                this.virtualReel.DrawDirect(spriteBatch, destRect, blur, FadeColor, speed, spinEnd, true);
            }
            else
            {
                /* Provjera da se neki od slotova animira, osim kod stop-a gdje mora uvijek crtati sve slotove sa stop simbolima */
                bool skip = false;
                for(int a = 0; a < ReelInfo.RowCount; a++)
                {
                    if(animated[a])
                    {
                        skip = true;
                        break;
                    }
                }

                int maxSlots = ReelInfo.RowCount;

                /* Crtanje pojedinog slota ukoliko se reel ne vrti, a sveukupno crtanje samo prvih 3 slotova */
                if(!skip || (virtualReel.SpinPosition == stopValue && !breakFlag))
                {
                    Vector2 pos = Position;

                    // First pass: regular-size symbols, one row per ScaledHeight step. While the
                    // machine shakes, a Blank tile is drawn under each symbol at the shaken
                    // position.
                    for(int a = 0; a < maxSlots; a++)
                    {
                        if(!animated[a] && !SlotInfo.IsOversizeSymbol((SlotSymbol)(stops[a])))
                        {
                            SpriteSheet sheet = slotMachine.sheetSymbols;
                            Rectangle rect = sheet.SourceRectangle(stops[a]);

                            if(slotMachine.Shaking)
                            {
                                spriteBatch.Draw(sheet.Texture, pos + slotMachine.ShakingValue, sheet.SourceRectangle((int)SlotSymbol.Blank), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                                spriteBatch.Draw(sheet.Texture, pos + slotMachine.ShakingValue, rect, FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                            }
                            else
                            {
                                spriteBatch.Draw(sheet.Texture, pos, rect, FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                            }
                        }

                        pos.Y += ReelInfo.ScaledHeight;
                    }

                    pos = Position;
                    // Second pass: oversize symbols go after the regular ones so they overlap the
                    // rows around them. Each one sits on a Blank tile in its cell and is drawn 14
                    // px left and 60 px up from the cell's corner. A scatter also gets the teaser
                    // overlay while the teaser runs.
                    for(int a = 0; a < maxSlots; a++)
                    {
                        if(!animated[a] && SlotInfo.IsOversizeSymbol((SlotSymbol)(stops[a])))
                        {
                            SpriteSheet sheet = slotMachine.sheetSymbols;
                            Rectangle rect = sheet.SourceRectangle(stops[a]);

                            Vector2 anchor = pos - new Vector2(14, 60);

                            spriteBatch.Draw(sheet.Texture, (slotMachine.Shaking ? pos + slotMachine.ShakingValue : pos), sheet.SourceRectangle((int)SlotSymbol.Blank), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                            spriteBatch.Draw(sheet.Texture, slotMachine.Shaking ? anchor + slotMachine.ShakingValue : anchor, rect, FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                            if(SlotInfo.IsScatter((SlotSymbol)(stops[a])))
                            {
                                if(teaserAnimation.Enabled)
                                    teaserAnimation.Draw(spriteBatch, slotMachine.Shaking ? anchor + slotMachine.ShakingValue : anchor, slotMachine.sheetSymbols.SourceRectangle((int)SlotSymbol.ScatterBlur), ReelInfo.Scale);
                            }
                        }

                        pos.Y += ReelInfo.ScaledHeight;
                    }

                    Vector2 shake = slotMachine.Shaking ? slotMachine.ShakingValue : new Vector2(0, 0);

                    /* Crtanje dijela oversize simbola koji nazire s prvog reela */
                    if(SlotInfo.IsOversizeSymbol((SlotSymbol)(slots[7])))
                    {
                        spriteBatch.Draw(slotMachine.sheetSymbols.Texture, new Vector2(this.position.X, this.position.Y + ReelInfo.ScaledHeight * ReelInfo.RowCount) + shake, slotMachine.sheetSymbols.SourceRectangle((int)SlotSymbol.Blank), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                        spriteBatch.Draw(slotMachine.sheetSymbols.Texture, new Vector2(this.position.X, this.position.Y + ReelInfo.ScaledHeight * ReelInfo.RowCount) - new Vector2(14, 60) + shake, slotMachine.sheetSymbols.SourceRectangle( slots[7]), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                    }

                    // Transform animation.
                    if(transformAnimation.Enabled)
                    {
                        transformAnimation.Draw(spriteBatch);
                    }
                }
                else
                {
                    this.virtualReel.DrawDirect(spriteBatch, destRect, false, FadeColor, speed, spinEnd, false);
                    this.virtualReel.DrawDirect(spriteBatch, destRect, false, FadeColor, speed, spinEnd, true);
                }
            }

            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Same output as Draw, split into two passes by the oversize flag. With false it draws the
        /// scrolling strip, regular symbols, Blank tiles under oversize cells, the oversize
        /// neighbours above and below the window, the transform animation and the wild move. With
        /// true it draws only the oversize symbols and their teaser. When every reel is drawn with
        /// false before any with true, oversize symbols land on top of the neighbouring reels.
        /// </summary>
        public void DrawEx(SpriteBatch spriteBatch, bool oversize)
        {
            Rectangle destRect = new Rectangle(
                (int)Position.X,
                (int)Position.Y,
                ReelInfo.Width,
                ReelInfo.Height * ReelInfo.RowCount);

            if((spinningFlag || stopFlag) && !breakFlag)
            {
                if(!oversize)
                {
                    this.virtualReel.DrawDirect(spriteBatch, destRect, blur, FadeColor, speed, spinEnd, false);
                    this.virtualReel.DrawDirect(spriteBatch, destRect, blur, FadeColor, speed, spinEnd, true);
                }
            }
            else
            {
                /* Provjera da se neki od slotova animira, osim kod stop-a gdje mora uvijek crtati sve slotove sa stop simbolima */
                bool skip = false;
                for(int a = 0; a < ReelInfo.RowCount; a++)
                {
                    if(animated[a])
                    {
                        skip = true;
                        break;
                    }
                }

                int maxSlots = ReelInfo.RowCount;

                /* Crtanje pojedinog slota ukoliko se reel ne vrti, a sveukupno crtanje samo prvih 3 slotova */
                if(!skip || (virtualReel.SpinPosition == stopValue && !breakFlag))
                {
                    Vector2 pos = Position;

                    for(int a = 0; a < maxSlots; a++)
                    {
                        if(!animated[a])
                        {
                            // On the base pass an oversize row gets only its Blank background, and
                            // its symbol waits for the oversize pass.
                            if(SlotInfo.IsOversizeSymbol((SlotSymbol)(stops[a])) && !oversize)
                            {
                                spriteBatch.Draw(slotMachine.sheetSymbols.Texture, slotMachine.Shaking ? pos + slotMachine.ShakingValue : pos, slotMachine.sheetSymbols.SourceRectangle((int)SlotSymbol.Blank), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                            }

                            if(!SlotInfo.IsOversizeSymbol((SlotSymbol)(stops[a])) && !oversize)
                            {
                                SpriteSheet sheet = slotMachine.sheetSymbols;
                                Rectangle rect = sheet.SourceRectangle(stops[a]);

                                if(slotMachine.Shaking)
                                {
                                    spriteBatch.Draw(sheet.Texture, pos + slotMachine.ShakingValue, sheet.SourceRectangle((int)SlotSymbol.Blank), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                                    spriteBatch.Draw(sheet.Texture, pos + slotMachine.ShakingValue, rect, FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                                }
                                else
                                {
                                    spriteBatch.Draw(sheet.Texture, pos, rect, FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                                }
                            }
                        }

                        pos.Y += ReelInfo.ScaledHeight;
                    }

                    pos = Position;
                    for(int a = 0; a < maxSlots; a++)
                    {
                        if(!animated[a] && SlotInfo.IsOversizeSymbol((SlotSymbol)(stops[a])) && oversize)
                        {
                            SpriteSheet sheet = slotMachine.sheetSymbols;
                            Rectangle rect = sheet.SourceRectangle(stops[a]);

                            Vector2 anchor = pos - new Vector2(14, 60);

                            spriteBatch.Draw(sheet.Texture, slotMachine.Shaking ? anchor + slotMachine.ShakingValue : anchor, rect, FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                            if(SlotInfo.IsScatter((SlotSymbol)(stops[a])) && oversize)
                            {
                                if(teaserAnimation.Enabled)
                                    teaserAnimation.Draw(spriteBatch, slotMachine.Shaking ? anchor + slotMachine.ShakingValue : anchor, slotMachine.sheetSymbols.SourceRectangle((int)SlotSymbol.ScatterBlur), ReelInfo.Scale);
                            }
                        }

                        pos.Y += ReelInfo.ScaledHeight;
                    }

                    Vector2 shake = slotMachine.Shaking ? slotMachine.ShakingValue : new Vector2(0, 0);

                    /* Crtanje dijela oversize simbola koji nazire s prvog reela */
                    if(SlotInfo.IsOversizeSymbol((SlotSymbol)(slots[7])) && !oversize)
                    {
                        spriteBatch.Draw(slotMachine.sheetSymbols.Texture, new Vector2(this.position.X, this.position.Y + ReelInfo.ScaledHeight * ReelInfo.RowCount) - new Vector2(14, 60) + shake, slotMachine.sheetSymbols.SourceRectangle(slots[7]), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                    }

                    /* Crtanje dijela oversize simbola koji nazire s posljednjeg reela */
                    if(SlotInfo.IsOversizeSymbol((SlotSymbol)(slots[3])) && !oversize)
                    {
                        spriteBatch.Draw(slotMachine.sheetSymbols.Texture, new Vector2(this.position.X, this.position.Y - ReelInfo.ScaledHeight) - new Vector2(14, 60) + shake, slotMachine.sheetSymbols.SourceRectangle(slots[3]), FadeColor, 0, Vector2.Zero, ReelInfo.Scale, SpriteEffects.None, 0);
                    }

                    // Transform animation.
                    if(transformAnimation.Enabled && !oversize)
                    {
                        transformAnimation.Draw(spriteBatch);
                    }
                }
                else if(!oversize)
                {
                    this.virtualReel.DrawDirect(spriteBatch, destRect, false, FadeColor, speed, spinEnd, false);
                    this.virtualReel.DrawDirect(spriteBatch, destRect, false, FadeColor, speed, spinEnd, true);
                }
            }

            if(!oversize)
                wildMoveAnimation.Draw(spriteBatch);
        }

        public void DrawScatterReel(SpriteBatch spriteBatch)
        {
            // The scatter reel animation is anchored at the reel's top row before it draws.
            scatterReelAnimation.Position = new Vector2(SlotX, SlotY(0));
            if(scatterReelAnimation.Enabled)
            {
                scatterReelAnimation.Draw(spriteBatch);
            }
        }

        public override void Initialize()
        {
            GenerateSlots();
        }

        /// <summary>
        /// Writes the row symbols and the strip index into this reel's column of the matrix.
        /// </summary>
        public void CopyTo(SlotMatrix matrix)
        {
            for(int a = 0; a < ReelInfo.RowCount; a++)
                matrix.SetValues(LineIndex, a, (SlotSymbol)(stops[a]));

            matrix.ReelIndex[LineIndex] = reelIndex;
        }

        public void CopyFrom(SlotMatrix matrix, bool feature)
        {
            for(int a = 0; a < ReelInfo.RowCount; a++)
                slots[a] = (int)matrix.GetValues(LineIndex, a);

            // tmp has SlotCount entries, and the loop below copies it over every index of slots,
            // so slots must be no longer than SlotCount.
            int[] tmp = new int[virtualReel.SlotCount];
            slotMachine.PARSheet.GenerateStripe(tmp, LineIndex, ReelInfo.RowCount, ref this.reelIndex, feature);

            // The strip index comes from the matrix, and this replaces the value GenerateStripe
            // wrote through ref.
            reelIndex = matrix.ReelIndex[LineIndex];

            for(int a = this.slots.GetLowerBound(0); a <= this.slots.GetUpperBound(0); a++)
            {
                this.slots[a] = tmp[a];
            }

            // The current stops are placed at SlotCount-(RowCount+1) up to SlotCount-2, next to
            // the start position set below, so the reel keeps showing the same symbols after the
            // strip is replaced.
            int localIndex = ReelInfo.RowCount + 1;
            int localStopsIndex = 0;
            while(localIndex >= 2)
            {
                slots[virtualReel.SlotCount - localIndex] = stops[localStopsIndex];
                localIndex--;
                localStopsIndex++;
            }

            virtualReel.SetSlots(slots);
            // With RowCount rows this start position shows the stops copied in just above, so the
            // visible symbols stay the same.
            virtualReel.SpinPosition = ReelInfo.Height * (virtualReel.SlotCount - ReelInfo.RowCount);
        }

        public override void AddedToManager()
        {
            base.AddedToManager();
        }

        public override void RemovedFromManager()
        {
            base.RemovedFromManager();
        }

        public void SwitchLight(int index, bool value)
        {
            this.light[index] = value;
        }

        public void DrawLight(SpriteBatch batch, int slot, bool batchDraw)
        {
        }

        /// <summary>
        /// Builds a fresh strip, and takes the stops from SlotCount-(RowCount+2) up to
        /// SlotCount-3.
        /// </summary>
        public void GenerateSlots()
        {
            // The strip comes from the PAR sheet for this reel, with the feature flag choosing
            // which strips it uses.
            slotMachine.PARSheet.GenerateStripe(this.slots, LineIndex, ReelInfo.RowCount, ref this.reelIndex, slotMachine.Feature);

            int localIndex = ReelInfo.RowCount + 2;
            // Trace with RowCount 3: localIndex runs 5, 4, 3, so stops are slots[SlotCount-5],
            // slots[SlotCount-4] and slots[SlotCount-3]. Spin places the old stops at these same
            // indices.
            for(int a = this.stops.GetLowerBound(0); a <= this.stops.GetUpperBound(0); a++)
            {
                this.stops[a] = this.slots[virtualReel.SlotCount - localIndex];
                localIndex--;
            }

            this.virtualReel.SetSlots(this.slots);
        }

        /// <summary>
        /// Puts the matrix result back at the end of the current strip and into stops. The strip
        /// array from GetSlots is changed in place and then handed back through SetSlots. Rows 0 to
        /// 2 go to SlotCount-5 up to SlotCount-3, where the view starts, and row 0 is repeated at
        /// SlotCount-2, below that view.
        /// </summary>
        public void Restore(SlotMatrix matrix)
        {
            int[] strip = virtualReel.GetSlots;

            strip[virtualReel.SlotCount - 5] = (int)matrix.GetValues(this.LineIndex, 0);
            strip[virtualReel.SlotCount - 4] = (int)matrix.GetValues(this.LineIndex, 1);
            strip[virtualReel.SlotCount - 3] = (int)matrix.GetValues(this.LineIndex, 2);
            strip[virtualReel.SlotCount - 2] = (int)matrix.GetValues(this.LineIndex, 0);

            virtualReel.SetSlots(strip);

            this.stops[0] = (int)matrix.GetValues(this.LineIndex, 0);
            this.stops[1] = (int)matrix.GetValues(this.LineIndex, 1);
            this.stops[2] = (int)matrix.GetValues(this.LineIndex, 2);
        }

        public void SetAnimation(int index, bool value)
        {
            this.animated[index] = value;
        }

        public void Spin(SlotMatrix matrix, int order, bool shift, int shiftIndex)
        {
            // The old strip's slot below the stop view is kept, so it can stay under the old stops
            // at the start of the new spin.
            int belowView = slots[7];

            // Reels later in the stop order get longer strips and so scroll further. For example,
            // RowCount 3 and order 2 give 12 + 8 + 4 = 24.
            virtualReel.Init((4 * ReelInfo.RowCount) + (order * (ReelInfo.RowCount + 1)) + 4);

            slots = new int[virtualReel.SlotCount];
            int[] oldStops = new int[ReelInfo.RowCount];
            for(int a = 0; a < ReelInfo.RowCount; a++)
                oldStops[a] = stops[a];

            for(int a = 0; a < ReelInfo.RowCount; a++)
            {
                stops[a] = (int)matrix.GetValues(this.LineIndex, a);
            }

            int[] tmp = new int[virtualReel.SlotCount];
            // GenerateStripe takes reelIndex by ref and gets the matrix's strip index minus one.
            this.reelIndex = this.slotMachine.StopValues.ReelIndex[this.lineIndex] - 1;
            slotMachine.PARSheet.GenerateStripe(tmp, LineIndex, ReelInfo.RowCount, ref this.reelIndex, slotMachine.Feature);

            for(int a = this.slots.GetLowerBound(0); a <= this.slots.GetUpperBound(0); a++)
            {
                this.slots[a] = tmp[a];
            }

            // The new result goes into slots 4 to 6, which are in view at stopValue when RowCount
            // is 3.
            slots[4] = stops[0];
            slots[5] = stops[1];
            slots[6] = stops[2];

            // The old stops and the symbol below them go at the end of the strip, where the start
            // position below shows them, so the reel starts out still showing its previous result.
            slots[virtualReel.SlotCount - 5] = oldStops[0];
            slots[virtualReel.SlotCount - 4] = oldStops[1];
            slots[virtualReel.SlotCount - 3] = oldStops[2];
            slots[virtualReel.SlotCount - 2] = belowView;

            this.spinningFlag = true;
            this.stopFlag = false;
            this.virtualReel.SetSlots(this.slots);
            // The start position shows the old stops, and stopValue (RowCount rows down) shows
            // the new stops in slots 4 to 6. distance is the number of pixels to scroll at speed
            // 80 before settling starts.
            this.virtualReel.SpinPosition = ReelInfo.Height * (virtualReel.SlotCount - (ReelInfo.RowCount + 3));
            this.stopValue = ReelInfo.RowCount * ReelInfo.Height;
            this.distance = this.virtualReel.SpinPosition - stopValue;
            this.speed = 80;
            this.stopEventTriggered = false;
            this.stopped = false;
            this.blur = true;
            // State -1 means full-speed scrolling. The settle sequence in Update starts only after
            // distance is used up.
            this.state = -1;
            this.spinEnd = false;
            this.userstop = false;
            // The 300 ms start animation only advances in Update while timerDelay is off.
            this.animationStart.Start(TimeSpan.FromMilliseconds(300), 1);

            if(shift)
            {
                wildMoveAnimation.Start(this.lineIndex);
            }

            // The shift flag is set after the wild move starts. It stays set for the whole spin
            // and holds back the stop sound and the feature teaser on the target reel.
            this.shift = shiftIndex == this.lineIndex;
        }

        public void StopWildMoveAnimation()
        {
            wildMoveAnimation.Stop();
        }

        /// <summary>
        /// Only cuts a reel short during full-speed scrolling: it jumps to the stop position and
        /// zeroes distance, so the next Update enters the settle phase. A reel that is already
        /// settling is left alone.
        /// </summary>
        public void Stop()
        {
            if(this.spinningFlag)
            {
                this.virtualReel.SpinPosition = stopValue;
                distance = 0;
                userstop = true;

                timerDelay.Stop();
                animationStart.Stop();
                manager.SoundManager.StopMusic("scatterreelrun");
            }
        }

        bool shift = false;

        /// <summary>
        /// True only for exactly one Scatter among the rows.
        /// </summary>
        protected bool HasScatter
        {
            get
            {
                int count = 0;
                for(int a = 0; a < ReelInfo.RowCount; a++)
                    if(stops[a] == (int)SlotSymbol.Scatter)
                        count++;

                return count == 1;
            }
        }

        /// <summary>
        /// The loop returns false as soon as row 1 is not a Wizard, so this is true only for a
        /// single Wizard in the middle row. Example: Wizard, Wizard, Cherry counts 2 and fails, and
        /// Cherry, Wizard, Cherry counts 1 and passes.
        /// </summary>
        protected bool HasWild
        {
            get
            {
                int count = 0;
                for(int a = 0; a < ReelInfo.RowCount; a++)
                    if(stops[a] == (int)SlotSymbol.Wizard)
                        count++;
                    else if(a == 1)
                    {
                        return false;
                    }

                return count == 1;
            }
        }

        /// <summary>
        /// True when every row is a Wizard.
        /// </summary>
        protected bool IsTransformed
        {
            get
            {
                int count = 0;
                for(int a = 0; a < ReelInfo.RowCount; a++)
                    if(stops[a] == (int)SlotSymbol.Wizard)
                        count++;

                return count == ReelInfo.RowCount;
            }
        }

        /// <summary>
        /// Starts any teaser that belongs to this reel stopping and returns true when one starts,
        /// which tells Update to skip the plain stop sound. In the feature, a middle-row Wizard
        /// plays the teaser unless this reel is the shift target. Otherwise reel 0 needs one
        /// scatter so far, reel 2 needs two, and reel 4 needs three in total. Reels 1 and 3 never
        /// start a teaser here.
        /// </summary>
        protected bool PlayBonusReelrun()
        {
            if(userstop)
            {
                manager.SoundManager.StopMusic("scatterreelrun");
            }

            if(slotMachine.Feature)
            {
                if(HasWild && !shift)
                {
                    manager.SoundManager.PlayMusicNew("teaser");
                    return true;
                }
            }
            else
            {
                // Scatter count on reels up to this one, taken from the shared result matrix;
                // reels 0 and 2 test it, and it names the teaser sound.
                int count = slotMachine.StopValues.ScatterCountToLine(lineIndex);

                switch(lineIndex)
                {
                    case 0:
                        if(count >= 1)
                        {
                            manager.SoundManager.PlayMusic("teaser" + count.ToString(), false);
                            teaserAnimation.Start();
                            return true;
                        }
                        break;
                    case 2:
                        if(count >= 2)
                        {
                            manager.SoundManager.PlayMusic("teaser" + count.ToString(), false);
                            if(!userstop)
                            {
                                manager.SoundManager.PlayMusic("scatterreelrun", false);

                                // Starts the scatter reel run on reel 4, the one reel still able
                                // to add a third scatter, unless the player stopped the reels.
                                slotMachine.SlotLines[4].StartScatterReelrun();
                            }
                            slotMachine.StopReelRunSound();
                            teaserAnimation.Start();
                            return true;
                        }
                        break;
                    case 4:
                        if(slotMachine.StopValues.ScatterCount >= 3)
                        {
                            manager.SoundManager.PlayMusic("teaser" + count.ToString(), false);
                            teaserAnimation.Start();
                            return true;
                        }
                        else
                        {
                            // Without three scatters, reel 4 ends the scatter reel-run music and
                            // its animation, unless the player stopped the reels.
                            if(!userstop)
                            {
                                if(!slotMachine.Feature)
                                {
                                    manager.SoundManager.StopMusic("scatterreelrun");
                                    this.StopScatterReelrun();
                                }
                            }
                        }
                        break;
                }

                return false;
            }

            return false;
        }
    }
}
