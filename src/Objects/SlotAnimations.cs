/*
 * Draws and times the animations over a slot machine's reel area. SlotAnimations keeps three grids
 * of per-cell animations, indexed by reel column and visible row: symbol, overlay and win-alert
 * border. It fills them from a pay line through an AnimationPlayer, and SlotAnimationsOverlay
 * draws the overlay grid in its own sprite batch pass. The other widgets are self-contained timed
 * effects: a background dimmer, a teaser flash, a scatter reel glow, a sliding win banner with a
 * masked shine, a wild transform and a wild slide. Most timed effects share one pattern: Start
 * sets an enabled flag and starts a timer, and Update advances a small state machine that switches
 * timer phases. When the last phase's timer stops, the widget hides itself and raises OnFinished.
 */
using RENNONEX.Core;
using RENNONEX.Core.SpriteBatchExt;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Widgets;
using Wizard.Logic;
using Wizard.Reels;

namespace Wizard.Objects
{
    /// <summary>
    /// Holds the per-cell animation grids for every reel and row, and draws base animations,
    /// win-alert borders and symbol lights in Draw. Overlay animations are drawn separately through
    /// DrawOverlay.
    /// </summary>
    public class SlotAnimations : Widget
    {
        #region variables
        /// <summary>
        /// Supplies animation instances through GetAnimation; the grids only keep the references it
        /// returns.
        /// </summary>
        private AnimationPlayer aniPlayer;
        /// <summary>
        /// Base symbol animations, indexed [reel column, row]. StopAnimation removes only the
        /// SymbolWinAnimation entries, while Reset removes every entry.
        /// </summary>
        private SlotAnimation[,] animations = new SlotAnimation[Slotmachine.Reels, ReelInfo.MirrorHeight];
        /// <summary>
        /// Overlay animations, drawn only by DrawOverlay, with the same shake offset as the base
        /// grid.
        /// </summary>
        private SlotAnimation[,] animationsOverlay = new SlotAnimation[Slotmachine.Reels, ReelInfo.MirrorHeight];
        /// <summary>
        /// Win-alert borders are drawn at the cell's resting position without shake. They are
        /// cleared only by StopAnimation(true) or Reset, so a new pay line keeps earlier borders
        /// unless a complete stop is requested.
        /// </summary>
        private SlotAnimation[,] winalertborder = new SlotAnimation[Slotmachine.Reels, ReelInfo.MirrorHeight];
        /// <summary>
        /// One SlotLine per reel column. Draw and Animate(PayLine) index it by column for every
        /// reel, and InitDrawPositions reads its coordinates.
        /// </summary>
        private List<SlotLine> slotLines;
        private bool enabled;
        /// <summary>
        /// Top-left screen position of every cell, filled by InitDrawPositions and read by both
        /// draw passes.
        /// </summary>
        private Vector2[,] drawPositions = new Vector2[Slotmachine.Reels, ReelInfo.MirrorHeight];
        private Slotmachine slotmachine;
        /// <summary>
        /// Enabling recomputes the draw positions, so coordinates changed on the SlotLines while
        /// disabled are picked up. Disabling leaves the grids untouched; Reset is what clears them.
        /// </summary>
        public bool Enabled { get { return enabled; } set { enabled = value; if (value) { InitDrawPositions(); } } }
        protected Slotmachine Slotmachine { get { return (Slotmachine)Parent; } }
        #endregion variables

        #region contructor/destructor
        public SlotAnimations(IWidgetManager manager, IWidget parent, AnimationPlayer aniPlayer, List<SlotLine> slotLines, Slotmachine slotmachine)
            : base( manager, parent)
        {
            this.aniPlayer = aniPlayer;
            this.slotLines = slotLines;
            this.slotmachine = slotmachine;

            // Positions are computed from the SlotLines as they stand now. If their coordinates
            // change later, Enabled must be set true again to refresh them.
            InitDrawPositions();
        }
        #endregion constructor/destructor

        #region methods
        /// <summary>
        /// For each cell, the base animation is drawn first and then its border, so the border sits
        /// on top. The SlotLine light comes last, and only for cells that have an enabled base
        /// animation.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Enabled)
                return;

            for (int col=0; col<Slotmachine.Reels; col++)
                for (int slot=0; slot<ReelInfo.MirrorHeight; slot++)
                {
                    SlotAnimation sa = animations[col,slot];
                    if ((sa!=null)&& sa.Enabled)
                    {
                        Vector2 dp = drawPositions[col,slot];
                        // Only base and overlay animations follow the machine shake; borders keep
                        // their resting position.
                        if (slotmachine.Shaking)
                            dp += slotmachine.ShakingValue;

                        sa.Draw(spriteBatch, dp, ReelInfo.Scale, false);
                    }

                    sa = winalertborder[col,slot];
                    if ((sa != null) && sa.Enabled)
                    {
                        Vector2 dp = drawPositions[col,slot];
                        sa.Draw(spriteBatch, dp, ReelInfo.Scale, false);
                    }

                    //fake draw winning symbol lights
                    sa = animations[col,slot];
                    // The light is drawn here only when Light(slot) reports false, so a cell whose
                    // light the SlotLine already shows is not drawn twice.
                    if ((sa != null) && sa.Enabled)
                        if (!slotLines[col].Light(slot))
                            slotLines[col].DrawLight(spriteBatch, slot, false);
                }
        }

        /// <summary>
        /// Opens and closes its own sprite batch. The End in finally runs even if a draw throws, so
        /// the batch is never left open for the next pass.
        /// </summary>
        public void DrawOverlay(SpriteBatch spriteBatch)
        {
            if (!Enabled)
                return;

            SpriteBatchExtension.Begin(spriteBatch);

            try
            {
                for (int col = 0; col < Slotmachine.Reels; col++)
                    for (int slot = 0; slot < ReelInfo.MirrorHeight; slot++)
                    {
                        SlotAnimation sa = animationsOverlay[col, slot];
                        if ((sa != null) && sa.Enabled)
                        {
                            Vector2 dp = drawPositions[col, slot];
                            if (slotmachine.Shaking)
                                dp += slotmachine.ShakingValue;

                            sa.Draw(spriteBatch, dp, ReelInfo.Scale, false);
                        }
                    }
            }
            finally
            {
                spriteBatch.End();
            }
        }

        /// <summary>
        /// The line parameter is the reel column. An overlay request fills only the overlay grid
        /// and ignores winalert, while a base request may also add a border. aniType must map to an
        /// animation, because the result is dereferenced directly. The border lookup may yield
        /// null, and the cell is then left without a border.
        /// </summary>
        public void Animate(int line, int slot, SlotAnimationType aniType, bool overlay, bool winalert)
        {
            if (overlay)
            {
                animationsOverlay[line, slot] = aniPlayer.GetAnimation(aniType);

                if (!animationsOverlay[line, slot].Enabled)
                    animationsOverlay[line, slot].Enabled = true;
            }
            else
            {
                animations[line, slot] = aniPlayer.GetAnimation(aniType);

                if (!animations[line, slot].Enabled)
                    animations[line, slot].Enabled = true;

                if (winalert)
                {
                    // The border is its own instance from the player, independent of the symbol
                    // animation chosen above.
                    winalertborder[line, slot] = aniPlayer.GetAnimation(SlotAnimationType.WinalertBorder);
                    if (winalertborder[line, slot] != null)
                        winalertborder[line, slot].Enabled = true;
                }
            }
        }

        /// <summary>
        /// Replaces the current win animations with those of one pay line and marks each cell's
        /// animation state on its SlotLine.
        /// </summary>
        public void Animate(PayLine winLine, bool feature)
        {
            // Clears earlier win animations but keeps borders, so borders from previous lines stay
            // on screen.
            StopAnimation(false);

            int count = 0;
            int[,] slotMap = new int[Slotmachine.Reels, ReelInfo.MirrorHeight];

            // ToSlotMap writes one value per cell. Zero and -2 mean the cell is not animated, 1
            // means a plain win animation, and any value above 1 selects the win-alert variant
            // plus a border.
            winLine.ToSlotMap(ref slotMap, true, feature);

            // Cells are visited column by column: all rows of column 0, then column 1, and so on.
            // The symbol index count depends on this order.
            for (int col = slotMap.GetLowerBound(0); col <= slotMap.GetUpperBound(0); col++)
                for (int slot = slotMap.GetLowerBound(1); slot <= slotMap.GetUpperBound(1); slot++)
                {
                    if ((slotMap[col, slot] != 0)&&(slotMap[col,slot] != -2))
                    {
                        // For lines below 26, count advances only on animated cells, so the third
                        // animated cell in visiting order reads Symbol(2).
                        SlotAnimationType aniType = AnimationHelper.WinPatternToType(winLine.Symbol(count), slotMap[col, slot]>1);
                        Animate(col, slot, aniType, false, slotMap[col,slot]>1);
                        slotLines[col].SetAnimation(slot, true);

                        // Together with the unconditional increment below, exactly one of the two
                        // increments runs per cell. They never both run.
                        if (winLine.Line < 26)
                            count++;
                    }
                    else
                        slotLines[col].SetAnimation(slot, false);
                        
                    if (winLine.Line >= 26)
                        count++; //wild symbols always count up
                }
        }
  
        /// <summary>
        /// Disables and removes only SymbolWinAnimation entries from the base and overlay grids;
        /// animations of other types stay and keep drawing. With complete set, every border is
        /// removed whatever its type.
        /// </summary>
        public void StopAnimation(bool complete)
        {
            for (int col=0; col<Slotmachine.Reels; col++)
                for (int slot=0; slot<ReelInfo.MirrorHeight; slot++)
            {
                SlotAnimation sa = animations[col,slot];
                if ((sa != null) && (sa is SymbolWinAnimation))
                {
                    sa.Enabled = false;
                    animations[col,slot] = null;
                }
                sa = animationsOverlay[col,slot];
                if ((sa != null) && (sa is SymbolWinAnimation))
                {
                    sa.Enabled = false;
                    animationsOverlay[col,slot] = null;
                }
                if (complete)
                {
                    sa = winalertborder[col,slot];
                    if (sa != null)
                    {
                        sa.Enabled = false;
                        winalertborder[col,slot] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the widget off without recomputing positions, then disables and removes every
        /// entry of all three grids regardless of type.
        /// </summary>
        public void Reset()
        {
            Enabled = false;
            for (int col = 0; col < Slotmachine.Reels; col++)
                for (int slot = 0; slot < ReelInfo.MirrorHeight; slot++)
                {
                    SlotAnimation sa = animations[col, slot];
                    if (sa != null)
                    {
                        sa.Enabled = false;
                        animations[col,slot] = null;
                    }
                    sa = animationsOverlay[col,slot];
                    if (sa != null)
                    {
                        sa.Enabled = false;
                        animationsOverlay[col,slot] = null;
                    }
                    sa = winalertborder[col,slot];
                    if (sa != null)
                    {
                        sa.Enabled = false;
                        winalertborder[col,slot] = null;
                    }
                }
        }

        /// <summary>
        /// Rows are stacked downward from SlotY(0) in steps of ScaledHeight rather than read from
        /// SlotY(row). With SlotY(0) = 100 and ScaledHeight = 150, row 2 lands at y = 400.
        /// </summary>
        protected void InitDrawPositions()
        {
            for (int col = 0; col < slotLines.Count; col++)
            {
                Vector2 startDp = new Vector2(slotLines[col].SlotX, slotLines[col].SlotY(0));
                for (int slot = 0 ; slot < ReelInfo.MirrorHeight; slot++)
                {
                    drawPositions[col,slot] = startDp;
                    startDp.Y += ReelInfo.ScaledHeight;
                }
            }
        }

        protected Vector2 DrawPosition(Vector2 position)
        {
            return position;
        }
        #endregion methods
    }

    /// <summary>
    /// Draws the overlay grid of a shared SlotAnimations instance as a widget of its own. Overlay
    /// animations therefore appear wherever this widget is drawn, separately from the base grid.
    /// </summary>
    public class SlotAnimationsOverlay : Widget
    {
        #region variables
        private SlotAnimations animations;
        #endregion variables

        #region constructor/destructor 
        public SlotAnimationsOverlay(IWidgetManager manager, IWidget parent, SlotAnimations animations )
            : base(manager, parent)
        {
            this.animations = animations;
        }
        #endregion constructor/destructor 

        #region methods
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (animations.Enabled)
                animations.DrawOverlay(spriteBatch);
        }
        #endregion methods
    }

    /// <summary>
    /// Darkens the whole screen with a black quad whose strength follows Opacity and the widget's
    /// transition. Draw has no enabled check and relies on the widget system to skip it.
    /// </summary>
    public class BackgroundLight : Widget
    {
        #region variables
        private Texture2D texture;
        /// <summary>
        /// Multiplied by transitionPosition when drawn. At 0.6 and a half-finished transition
        /// (0.5), the quad is 30 percent black.
        /// </summary>
        public float Opacity = 0.6f;
        #endregion variables

        #region constructor/destructor
        public BackgroundLight(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }
        #endregion constructor/destructor

        #region methods
        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // A blank texture stretched over ScreenRect gives a solid colour fill.
            texture = content.Load<Texture2D>("Core/Textures/blank");
        }

        public override void UnLoadContent()
        {
            texture = null;

            base.UnLoadContent();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            SpriteBatchExtension.Begin(spriteBatch);

            try
            {
                // Color multiplied by a float scales every channel including alpha, so the quad
                // fades as one unit.
                spriteBatch.Draw(texture, manager.ScreenRect, Color.Black * Opacity * transitionPosition);
            }
            finally
            {
                spriteBatch.End();
            }

        }
        #endregion methods
    }

    /// <summary>
    /// Plays a two-phase fade of a symbol frame: a 150 ms phase, then a 600 ms phase started with
    /// the opposite second argument. After that it hides itself and raises OnFinished.
    /// timer.Position is used as the fade factor in every draw overload.
    /// </summary>
    public class TeaserAnimation : Widget
    {
        #region variables
        public event EventHandler OnFinished;
        private Slotmachine slotmachine;
        /// <summary>
        /// -1 idle, 0 first phase, 1 second phase; Update only acts in states 0 and 1.
        /// </summary>
        private int _state = -1;
        private bool enabled = false;
        private RENNONEX.Core.Animation.TimeBasedAnimation timer = new RENNONEX.Core.Animation.TimeBasedAnimation();
        private Vector2 position;
        #endregion variables

        #region properties
        public override Vector2 Position { get { return position; } set { position = value; } }
        public bool Enabled { get { return enabled; } }
        #endregion properties

        #region construtor/destructor
        public TeaserAnimation(IWidgetManager manager, IWidget parent, Slotmachine slotmachine)
            : base(manager, parent)
        {
            this.slotmachine = slotmachine;
        }
        #endregion construtor/destructor

        #region methods
        public void Start()
        {
            // Restarting while already running simply restarts the first phase.
            timer.Start(TimeSpan.FromMilliseconds(150), 1);

            _state = 0;
            enabled = true;
            Visible = true;
        }

        #region content laoding
        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
        }

        public override void UnLoadContent()
        {
            base.UnLoadContent();
        }
        #endregion content loading

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!enabled)
                return;

            // Draws a fixed frame of the symbol sheet at Position.
            spriteBatch.Draw(slotmachine.SheetSymbols.Texture, position, slotmachine.SheetSymbols.SourceRectangle(13), Color * timer.Position);
        }

        /// <summary>
        /// Same fade as Draw, but at a caller-given position and source frame.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 dp, Rectangle sourceRect)
        {
            if (!enabled)
                return;
            spriteBatch.Draw(slotmachine.SheetSymbols.Texture, dp, sourceRect, Color * timer.Position);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 dp, Rectangle sourceRect, float scale)
        {
            if (!enabled)
                return;

            // Integer halves of the frame size; a width of 151 gives an origin x of 75.
            Vector2 center = new Vector2(sourceRect.Width/2, sourceRect.Height/2);

            // Pulses the size with the timer. At Position 1 the frame is 5 percent larger, so with
            // scale 0.8 the final scale is 0.84.
            float scaleFactor = 1+0.05f*timer.Position;

            // With the origin at the frame centre and the draw point shifted by that centre, the
            // frame grows around its middle while an unscaled frame still starts at dp.
            spriteBatch.Draw(slotmachine.SheetSymbols.Texture, dp + center, sourceRect, Color * timer.Position, 0, center, scaleFactor * scale, SpriteEffects.None, 0);
        }

        public override void Update(GameTime gameTime)
        {
            if (enabled)
            {
                // The timer is advanced before the state check, so a phase that ends this frame
                // switches on the same frame.
                timer.Update(gameTime);
                switch (_state)
                {
                    case 0:
                        if (!timer.Enabled)
                        {
                            _state = 1;
                            timer.Start(TimeSpan.FromMilliseconds(600), -1);
                        }
                        break;
                    case 1:
                        if (!timer.Enabled)
                        {
                            Visible = false;
                            _state = -1;
                            enabled = false;

                            // Raised after the state is reset, so a handler may call Start again
                            // without the reset undoing it.
                            if (OnFinished != null)
                                OnFinished(this, EventArgs.Empty);
                        }
                        break;
                }
            }

            base.Update(gameTime);
        }
        #endregion methods
    }

    /// <summary>
    /// Glows a scatter reel texture additively. A 550 ms phase is followed by a 2600 ms phase
    /// started with the opposite second argument, and then OnFinished is raised. Stop cancels at
    /// any point without raising OnFinished.
    /// </summary>
    public class ScatterReelAnimation : Widget
    {
        #region variables
        public event EventHandler OnFinished;
        private RENNONEX.Core.Animation.TimeBasedAnimation timer = new RENNONEX.Core.Animation.TimeBasedAnimation();
        private int _state = -1;
        private Texture2D texture;
        private bool enabled = false;
        private Vector2 position;
        #endregion variables

        #region properties
        public override Vector2 Position { get { return position; } set { position = value; } }
        public bool Enabled { get { return enabled; } }
        #endregion properties

        #region construtor/destructor
        public ScatterReelAnimation(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }
        #endregion construtor/destructor

        #region methods
        public void Start()
        {
            timer.Start(TimeSpan.FromMilliseconds(550), 1);

            _state = 0;
            enabled = true;
            Visible = true;
        }

        public void Stop()
        {
            // Stopping the timer and resetting the state means a later Start begins cleanly from
            // phase 0.
            timer.Stop();

            enabled = false;
            Visible = false;
            _state = -1;
        }

        #region content laoding
        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            texture = content.Load<Texture2D>("Games/Wizard/Textures/scatterreel");
        }

        public override void UnLoadContent()
        {
            texture = null;
        }
        #endregion content loading

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!enabled)
                return;

            // Additive blending adds each draw onto the screen, so the three identical draws below
            // make the glow about three times as bright until the colour saturates.
            SpriteBatchExtension.Begin(spriteBatch, SpriteSortMode.Deferred, BlendState.Additive);

            try
            {
                spriteBatch.Draw(texture, position, Color * timer.Position);
                spriteBatch.Draw(texture, position, Color * timer.Position);
                spriteBatch.Draw(texture, position, Color * timer.Position);
            }
            finally
            {
                spriteBatch.End();
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (enabled)
            {
                timer.Update(gameTime);

                switch (_state)
                {
                    case 0:
                        {
                            if (!timer.Enabled)
                            {
                                _state = 1;
                                timer.Start(TimeSpan.FromMilliseconds(2600), -1);
                            }
                            break;
                        }
                    case 1:
                        {
                            if (!timer.Enabled)
                            {
                                Visible = false;
                                _state = -1;
                                enabled = false;

                                if (OnFinished != null)
                                    OnFinished(this, EventArgs.Empty);
                            }
                            break;
                        }
                }
            }
            base.Update(gameTime);
        }
        #endregion methods
    }

    /// <summary>
    /// Shows a win banner with a counting text that slides in from above. A shine sweeps across it,
    /// clipped to a stencil mask. Frame 0 of the sheet holds two halves stacked vertically: the top
    /// half is the visible plate and the bottom half is the mask shape. Frame 1 is the shine.
    /// </summary>
    public class WinFieldAnimation : Widget2
    {
        #region variables
        private RENNONEX.Core.Animation.TimeBasedAnimation animation = new RENNONEX.Core.Animation.TimeBasedAnimation();
        private RENNONEX.Core.Animation.TimeBasedAnimation animation_move = new RENNONEX.Core.Animation.TimeBasedAnimation();
        private int _state = -1;
        private int _moveState = -1;
        private SpriteSheetRuntime.SpriteSheet sheet;
        private RENNONEX.Core.UI2.SpriteFontText text;
        private bool enabled = false;
        /// <summary>
        /// stencilMask writes the mask, and stencilTexture later limits the shine to it. Both are
        /// created in InitRenderStateObjects and disposed in ReleaseRenderStateObjects.
        /// </summary>
        private DepthStencilState stencilMask;
        private DepthStencilState stencilTexture;
        private AlphaTestEffect alphaEffect;
        private GraphicsDevice device;
        #endregion variables

        #region construtor/destructor
        public WinFieldAnimation(IWidgetManager manager, IWidget parent, GraphicsDevice device)
            : base(manager, parent)
        {
            this.device = device;
            // The text is a child of this widget, so it is drawn and updated through the widget
            // tree.
            text = new RENNONEX.Core.UI2.SpriteFontText(manager, this, "Games/Egypt/Textures/winfieldfont");
            text.ContentName = "winanimation";
            text.TextColor = Color.White;
            text.Spacing = -5;
            text.Alignment = RENNONEX.Core.UI2.TextAlignment.taCenter;
            text.Text = "";
        }
        #endregion construtor/destructor

        #region methods

        protected override void DoLoadContent(Microsoft.Xna.Framework.Content.ContentManager defaultContent)
        {
            sheet = defaultContent.Load<SpriteSheetRuntime.SpriteSheet>("Games/Egypt/Textures/winfield");

            this.Width = sheet.SourceRectangle(0).Width;
            // The widget is only as tall as one half of frame 0.
            this.Height = sheet.SourceRectangle(0).Height / 2;

            InitRenderStateObjects();
        }

        protected override void AfterLoadContent()
        {
            this.TopLeft = Vector2.Zero;
            text.TopLeft = Position + new Vector2(546, 56);
            // The text is placed while TopLeft is still zero. The banner is then centred
            // horizontally and parked at y = -192, the value the slide-in formula in DoUpdate
            // gives at Position 1.
            this.TopLeft = new Vector2(0 + (manager.ScreenRect.Width / 2 - Width / 2), -192);

            base.AfterLoadContent();
        }

        public override void UnLoadContent()
        {
            sheet = null;
            ReleaseRenderStateObjects();
            base.UnLoadContent();
        }

        /// <summary>
        /// Starts the count-up from basevalue to value over time, the looping shine sweep and the
        /// 200 ms slide-in together.
        /// </summary>
        public void Start(int basevalue, int value, TimeSpan time)
        {
            enabled = true;

            text.Text = "";
            text.Text = basevalue.ToString();
            text.AnimateValue(value, time);

            animation.Start(TimeSpan.FromMilliseconds(1800), 1);
            _state = 0;
            _moveState = 0;

            Visible = true;
            text.Visible = true;
            animation_move.Start(TimeSpan.FromMilliseconds(200), -1);
        }

        /// <summary>
        /// Stopping hides the banner and its text and aborts the count-up. A later Start restarts
        /// both timers.
        /// </summary>
        public void Stop()
        {
            text.AbortAnimation();
            animation.Stop();
            enabled = false;
            Visible = false;
            text.Visible = false;
            _state = -1;
        }

        /// <summary>
        /// Cuts only the count-up short; the banner and shine keep running.
        /// </summary>
        public void Abort()
        {
            if (enabled)
                text.AbortAnimation();
        }

        #region draw

        protected override void DoDraw(SpriteBatch spriteBatch, Color color)
        {
            if (!enabled)
                return;

            // The stencil is cleared to 0 each frame, so only this frame's mask can let the shine
            // through.
            device.Clear(ClearOptions.Stencil, Color.Transparent, 0, 0);

            // Mask pass: the bottom half of frame 0 is drawn with the alpha test effect. Every
            // texel that survives the test writes stencil 1 through Always/Replace.
            SpriteBatchExtension.Begin(spriteBatch, SpriteSortMode.Immediate, BlendState.AlphaBlend, null, stencilMask, null, alphaEffect);
            try
            {
                // The frame-0 rectangle is cut to one half and moved down by that height to select
                // its bottom half.
                Rectangle source = sheet.SourceRectangle(0);
                source.Height = Height;
                source.Offset(0, Height);
                spriteBatch.Draw(sheet.Texture, Position + new Vector2(1, 0), source, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }
            finally
            {
                spriteBatch.End();
            }

            SpriteBatchExtension.Begin(spriteBatch);
            
            try
            {
                // The plate is taken from the texture origin rather than from frame 0's rectangle,
                // so frame 0 has to start at the texture's top-left.
                Rectangle source = new Rectangle(0, 0, Width, Height);
                spriteBatch.Draw(sheet.Texture, Position, source, color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
            }
            finally
            {
                spriteBatch.End();
            }

            // Shine pass: LessEqual against reference 1 passes only where the stored stencil is at
            // least 1, so only inside the mask. Additive blending then brightens the plate there.
            SpriteBatchExtension.Begin(spriteBatch, SpriteSortMode.Immediate, BlendState.Additive, null, stencilTexture, null, alphaEffect);
            try
            {
                // Sweeps the shine 1400 px horizontally. It starts 500 px left of the banner at
                // Position 0 and ends 900 px right of it at Position 1.
                spriteBatch.Draw(sheet.Texture, Position - new Vector2(500,0) + new Vector2(1400,0)*animation.Position, sheet.SourceRectangle(1), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }
            finally
            {
                spriteBatch.End();
            }
        }
        #endregion draw

        /// <summary>
        /// Two state machines run side by side: _moveState drives the slide-in, and _state drives
        /// the shine sweep.
        /// </summary>
        protected override void DoUpdate(GameTime gameTime)
        {
            if (enabled)
            {
                switch (_moveState)
                {
                    case 0:
                        {
                            animation_move.Update(gameTime);
                            // TopLeft is not written on the frame a phase ends, so the banner
                            // keeps the last position computed before the switch.
                            if (!animation_move.Enabled)
                            {
                                animation_move.Start(TimeSpan.FromMilliseconds(50), 1);
                                _moveState = 1;

                            }
                            else
                                TopLeft = new Vector2(0 + (manager.ScreenRect.Width / 2 - Width / 2), 28 - 220 * animation_move.Position);
                            break;
                        }
                    case 1:
                        {
                            animation_move.Update(gameTime);
                            if (!animation_move.Enabled)
                            {
                                _moveState = 2;
                                animation_move.Start(TimeSpan.FromMilliseconds(50), -1);
                            }
                            else
                                TopLeft = new Vector2(0 + (manager.ScreenRect.Width / 2 - Width / 2), 28 - 24 * animation_move.Position);
                            break;
                        }
                    case 2:
                        {
                            animation_move.Update(gameTime);
                            if (!animation_move.Enabled)
                            {
                                _moveState = -1;
                            }
                            else
                                TopLeft = new Vector2(0 + (manager.ScreenRect.Width / 2 - Width / 2), 8 - 4 * animation_move.Position);

                            break;
                        }
                }

                // The sweep alternates between an 1800 ms phase and a 900 ms phase started with
                // the opposite second argument. It repeats for as long as the widget is enabled
                // and never finishes on its own; only Stop ends it.
                switch (_state)
                {
                    case 0:
                        {
                            animation.Update(gameTime);

                            if (!animation.Enabled)
                            {
                                animation.Start(TimeSpan.FromMilliseconds(900), -1);
                                _state = 1;
                            }
                            break;
                        }

                    case 1:
                        {
                            animation.Update(gameTime);
                            if (!animation.Enabled)
                            {
                                animation.Start(TimeSpan.FromMilliseconds(1800), 1);
                                _state = 0;
                            }
                            break;
                        }
                }
            }

            base.DoUpdate(gameTime);
        }

        protected void InitRenderStateObjects()
        {
            this.stencilMask = new DepthStencilState();
            this.stencilMask.StencilEnable = true;
            this.stencilMask.StencilFunction = CompareFunction.Always;
            this.stencilMask.StencilPass = StencilOperation.Replace;
            this.stencilMask.ReferenceStencil = 1;
            this.stencilMask.DepthBufferEnable = false;

            this.stencilTexture = new DepthStencilState();
            this.stencilTexture.StencilEnable = true;
            this.stencilTexture.StencilFunction = CompareFunction.LessEqual;
            this.stencilTexture.StencilPass = StencilOperation.Keep;
            this.stencilTexture.ReferenceStencil = 1;
            this.stencilTexture.DepthBufferEnable = false;

            // Maps virtual screen coordinates to clip space for the custom effect, with the
            // half-pixel translation used for sprite rendering. This keeps the passes lined up
            // with sprites drawn by the default batch.
            Matrix projectionMatrix = Matrix.CreateTranslation(-0.5f, -0.5f, 0) * Matrix.CreateOrthographicOffCenter(0, SpriteBatchExtension.VirtualWidth, SpriteBatchExtension.VirtualHeight, 0, 0, 1);

            this.alphaEffect = new AlphaTestEffect(device);
            this.alphaEffect.Projection = projectionMatrix;
            // With the effect's default comparison, texels of alpha 22 or lower (out of 255) are
            // discarded, so faint edges write neither colour nor stencil in the mask pass.
            this.alphaEffect.ReferenceAlpha = 22;
        }

        /// <summary>
        /// Each object is disposed only if it has not been disposed already and is then nulled, so
        /// repeated calls do nothing. DoLoadContent creates fresh objects again.
        /// </summary>
        protected void ReleaseRenderStateObjects()
        {
            if (this.stencilMask != null && !this.stencilMask.IsDisposed)
                this.stencilMask.Dispose();
            this.stencilMask = null;

            if (this.stencilTexture != null && !this.stencilTexture.IsDisposed)
                this.stencilTexture.Dispose();
            this.stencilTexture = null;


            if (alphaEffect != null && !alphaEffect.IsDisposed)
                alphaEffect.Dispose();
            this.alphaEffect = null;
        }

        #endregion methods
    }

    /// <summary>
    /// Plays a transform movie on every row of one reel after a 400 ms delay. Rows flagged in the
    /// map get the first movie and the others get the second. OnTransform is raised when the first
    /// movie finishes, and OnFinished is raised when Update sees it disabled.
    /// </summary>
    public class WildTransformAnimation : Widget
    {
        #region variables
        public event EventHandler OnFinished;
        public event EventHandler OnTransform;
        private bool enabled = false;
        private SymbolMovieAnimation animation;
        private SymbolMovieAnimation animation2;
        private RENNONEX.Core.Timer.SimpleTimer timerDelay = new RENNONEX.Core.Timer.SimpleTimer();
        private SlotLine slotline;
        private bool[] map;
        #endregion variables

        #region properties
        public bool Enabled { get { return enabled; } }
        #endregion properties

        #region construtor/destructor
        public WildTransformAnimation(IWidgetManager manager, IWidget parent, SlotLine slotline)
            : base(manager, parent)
        {
            this.slotline = slotline;

            // Only the first movie is wired to OnTransform, and only its state decides when the
            // widget finishes; the second movie never ends the effect.
            this.animation = new SymbolMovieAnimation("Games/Wizard/Symbols/animation_transform", 15, 15, SlotAnimationType.None);
            animation.Type = AnimationType.RunOnce;
            animation.OnFinished += new EventHandler(animation_OnFinished);
            this.animation2 = new SymbolMovieAnimation("Games/Wizard/Symbols/animation_transform2", 15, 15, SlotAnimationType.None);
            animation2.Type = AnimationType.RunOnce;
        }
        #endregion construtor/destructor

        #region methods
        /// <summary>
        /// map needs at least ReelInfo.RowCount entries, because Draw reads one flag per row. The
        /// array is kept by reference rather than copied.
        /// </summary>
        public void Start(bool[] map)
        {
            this.map = map;
            animation.Enabled = true;
            animation2.Enabled = true;

            enabled = true;
            Visible = true;
            timerDelay.Start(TimeSpan.FromMilliseconds(400));
        }

        #region content laoding
        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            this.animation.LoadContent(content);
            this.animation2.LoadContent(content);
        }

        void animation_OnFinished(object sender, EventArgs e)
        {
            if (OnTransform != null)
                OnTransform(this, EventArgs.Empty);
        }

        public override void UnLoadContent()
        {
            this.animation.ReleaseContent();
            this.animation2.ReleaseContent();            
        }
        #endregion content loading

        public override void Update(GameTime gameTime)
        {
            if (enabled)
            {
                // While the delay runs, Update returns before advancing the movies. Draw still
                // shows them during that time because it checks only the enabled flags.
                if (timerDelay.Enabled)
                {
                    timerDelay.Update(gameTime);

                    if (timerDelay.Enabled)
                        return;

                    // Plays on the frame the delay ends, and the movies start advancing in that
                    // same frame. After that the branch is skipped because the timer stays
                    // disabled.
                    manager.SoundManager.PlaySound("expand", false);
                }

                animation.Update(gameTime);
                animation2.Update(gameTime);

                if (!animation.Enabled)
                {
                    // Visible is left as it is; only the enabled flag stops further drawing.
                    enabled = false;

                    if (OnFinished != null)
                        OnFinished(this, EventArgs.Empty);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if ((enabled) && (animation.Enabled))
            {
                for (int i = 0; i < ReelInfo.RowCount; i++ )
                    if (map[i])
                        animation.Draw(spriteBatch, new Vector2(slotline.SlotX, slotline.SlotY(i)), FadeColor, false);
                    else
                        animation2.Draw(spriteBatch, new Vector2(slotline.SlotX, slotline.SlotY(i)), FadeColor, false);
            }
        }
        #endregion methods
    }

    /// <summary>
    /// Slides the wizard symbol on every row of one reel horizontally onto the previous reel over
    /// 500 ms with smooth easing, plays a nudge sound and raises OnFinished once. The symbols keep
    /// drawing at the target until Stop.
    /// </summary>
    public class WildMoveAnimation : Widget
    {
        #region variables
        public event EventHandler OnFinished;
        private Slotmachine slotmachine;
        private int startIndex;
        private RENNONEX.Core.Animation.TimeBasedAnimation animation = new RENNONEX.Core.Animation.TimeBasedAnimation();
        private RENNONEX.Core.Timer.SimpleTimer timerDelay = new RENNONEX.Core.Timer.SimpleTimer();
        private Vector2[] dps = new Vector2[ReelInfo.RowCount];
        private bool enabled = false;
        private bool finished = false;
        /// <summary>
        /// Static, so it is shared by every instance. Once any instance has played the sound, no
        /// instance plays it again until something sets this back to false; nothing in this class
        /// does.
        /// </summary>
        public static bool SoundTriggered = false;
        #endregion variables

        #region construtor/destructor
        public WildMoveAnimation(IWidgetManager manager, IWidget parent, Slotmachine slotmachine)
            : base(manager, parent)
        {
            this.slotmachine = slotmachine;
        }
        #endregion construtor/destructor

        #region methods
        public void Start(int startIndex)
        {
            this.startIndex = startIndex;

            for (int i = 0; i < ReelInfo.RowCount; i++)
                dps[i] = new Vector2(slotmachine.SlotLines[startIndex].SlotX, slotmachine.SlotLines[startIndex].SlotY(i));

            animation.Start(TimeSpan.FromMilliseconds(500), 1);
            finished = false;
            enabled = true;
            Visible = true;
        }

        public void Stop()
        {
            finished = false;
            enabled = false;
            Visible = false;

            timerDelay.Stop();
            animation.Stop();
        }

        public override void Update(GameTime gameTime)
        {
            if (enabled)
            {
                timerDelay.Update(gameTime);
                if (timerDelay.Enabled)
                    return;

                if (!SoundTriggered)
                {
                    manager.SoundManager.PlaySound("nudge", false);
                    SoundTriggered = true;
                }
                // The finished flag limits OnFinished to once per Start, while enabled stays true
                // so Draw keeps showing the symbols at their target.
                if (!animation.Enabled)
                {
                    if (!finished)
                    {
                        if (OnFinished != null)
                            OnFinished(this, EventArgs.Empty);
                        finished = true;
                    }
                }
                else
                {
                    // The timer is advanced before the positions are computed, so the frame it
                    // ends on already uses its final Position.
                    animation.Update(gameTime);
                    for (int i = 0; i < ReelInfo.RowCount; i++)
                    {
                        Vector2 dp = Vector2.Zero, dpo = new Vector2(slotmachine.SlotLines[startIndex].SlotX, slotmachine.SlotLines[startIndex].SlotY(i));
                        // Reel 0 has no left neighbour, so its target lies one reel width to the
                        // left of its own position.
                        if (startIndex < 1)
                            dp = new Vector2(slotmachine.SlotLines[startIndex].SlotX - ReelInfo.Width, slotmachine.SlotLines[startIndex].SlotY(i));
                        else
                            dp = new Vector2(slotmachine.SlotLines[startIndex - 1].SlotX, slotmachine.SlotLines[startIndex - 1].SlotY(i));

                        // Only X is eased; Y comes from the target row. From X 500 to 300 at
                        // Position 0.25, SmoothStep gives 0.15625 of the way, so X is 468.75.
                        dps[i] = new Vector2(MathHelper.SmoothStep(dpo.X, dp.X, animation.Position), dp.Y);
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (enabled)
                for (int i = 0; i < ReelInfo.RowCount; i++)
                    spriteBatch.Draw(slotmachine.sheetSymbols.Texture, dps[i], slotmachine.sheetSymbols.SourceRectangle((int)SlotSymbol.Wizard), FadeColor);
        }
        #endregion methods
    }
}
