/*
 * Shows the winning pay lines of a spin one after another, then cycles through them in a loop
 * while a win sound plays. WinLines owns one WinLine overlay per pay line and builds a draw list
 * of the won ones in PlayAnimation. In Update it steps lineIndex each time the shared
 * "winline_duration" timer fires, tells the slot machine's animator to animate that line's
 * symbols, and raises events per line, at loop start and at the finish. WinSound chooses music by
 * win size, scatter and feature state, and plays a stop cue when its timer runs out or it is
 * stopped. WinLinePoints draws line markers at both screen edges, and WinLineInfo shows an info
 * image loaded on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNONEX.Core.Widgets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SpriteSheetRuntime;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Timer;
using RENNONEX.Core.SpriteBatchExt;
using Wizard.Logic;
using Wizard.Objects;

namespace Wizard.Reels
{    
    /// <summary>
    /// Overlay for one pay line: element positions are computed once at construction, and Draw
    /// renders them from the owner's shared line sprite sheet.
    /// </summary>
    public class WinLine : Widget
    {
        SimpleTimer timer = new SimpleTimer();
        /// <summary>
        /// Filled by CalcDrawPositions through ref, which may replace the array.
        /// </summary>
        WinLineElementInfo[] infos = new WinLineElementInfo[4];
        TimeSpan interval = TimeSpan.FromMilliseconds(300);
        PayLine line;
        PayLines lines;
        List<SlotLine> slotLines;
        WinLines winlines;
        bool started;

        public WinLine(IWidgetManager manager, IWidget parent, WinLines winlines, PayLine line, PayLines lines, List<SlotLine> slotLines)
            : base(manager, parent)
        {
            this.slotLines = slotLines;
            this.line = line;
            this.lines = lines;
            this.winlines = winlines;
            // Berechnet die Stellen die gezeichnet werden müssen
            WinLinesHelper.CalcDrawPositions(winlines.slotMachine, line, ref infos);
        }

        public PayLine PayLine
        {
            get { return line; }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Scatter wins draw no line overlay here.
            if (PayLine.Scatter) return; // SCATTER hat eigene Bilder

            // Each overlay opens and ends its own batch; finally ensures End runs even if a draw
            // throws, so the next Begin does not fail on an open batch.
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                foreach (var info in infos)
                {
                    // Zeichnet den Aktuellen Slot
                    var rect = WinLinesHelper.WinLineElementRect(winlines.sheetlines, info.Element);
                    // Centring the origin makes DrawPosition the element's centre, e.g. a 40x20
                    // rect gets origin (20,10).
                    Vector2 origin = new Vector2(rect.Width / 2, rect.Height / 2);
                    // Needs the owner's sheetlines, which is set only by WinLines.LoadContent.
                    spriteBatch.Draw(winlines.sheetlines.Texture, info.DrawPosition, rect, FadeColor, 0, origin, 1, SpriteEffects.None, 0);
                }
            }
            finally
            {
                spriteBatch.End();
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (started)
            {
                timer.Update(gameTime);
                // Restarts the timer whenever it lapses, so it runs in repeating 300 ms cycles
                // until Stop.
                if (!timer.Enabled)
                    timer.Start(interval);
            }
            base.Update(gameTime);
        }

        public void Start()
        {
            if (!started)
            {
                started = true;
                timer.Start(interval);
            }
        }

        public void Stop()
        {
            if (started)
            {
                started = false;
                timer.Stop();
            }
        }
    }

    public class WinLineEventArgs : EventArgs
    {
        PayLine payLine;
        bool loop;
        bool finished;
        public PayLine Line { get { return payLine; } }
        public bool Loop { get { return loop; } }
        public bool Finished { get { return finished; } }
        /// <summary>
        /// Carries the owner's loop and finished flags as they were when the event was raised.
        /// </summary>
        public WinLineEventArgs(PayLine payLine, bool loop, bool finished)
        {
            this.payLine = payLine;
            this.loop = loop;
            this.finished = finished;
        }
    }
    /// <summary>
    /// Drives the win presentation. lineIndex indexes both drawList and winLines, so the two lists
    /// must hold the won lines in the same order.
    /// </summary>
    public class WinLines : Widget
    {
        List<WinLine> items;
        List<WinLine> drawList;
        Slotmachine slotmachine;
        List<PayLine> winLines;
        PayLines payLines;
        /// <summary>
        /// -1 means no line is currently shown.
        /// </summary>
        int lineIndex = -1;
        /// <summary>
        /// Show indexes this by item, so it holds visibility for at most 11 pay lines.
        /// </summary>
        bool[] saveValues = new bool[11];
        bool active;
        /// <summary>
        /// Optional 1333 ms hold before the first line is stepped; an abort skips it.
        /// </summary>
        SimpleTimer tmrDelay = new SimpleTimer();
        bool loop;
        bool noLooping;
        bool summary;
        bool finished;
        bool aborted;
        /// <summary>
        /// Set once the finish has been raised, so it is raised only once per run.
        /// </summary>
        bool abortFinished;
        SlotAnimations slotAnimator;
        internal SpriteSheet sheetlines;        
        /// <summary>
        /// Keys into the manager's shared timer controller, registered in the constructor together
        /// with "abort_wait".
        /// </summary>
        const string timerName = "winline_duration";
        const string timerFinished = "winline_finished";

        protected ITimerController Timers
        {
            get { return manager.Timer; }
        }

        public PayLine CurrentLine
        {
            get
            {
                if (lineIndex >= 0)
                    return winLines[lineIndex];
                return null;
            }
        }

        public bool Aborted { get { return aborted; } }

        public event EventHandler<WinLineEventArgs> OnWinLineAnimation;

        public event EventHandler OnAnimationFinished;

        public event EventHandler OnAnimationStartLoop;

        public WinLines(IWidgetManager manager, IWidget parent, PayLines payLines, SlotAnimations slotAnimator, Slotmachine slotmachine)
            : base(manager, parent)
        {
            this.slotAnimator = slotAnimator;
            this.slotMachine = slotmachine;
            items = new List<WinLine>();
            drawList = new List<WinLine>();
            this.payLines = payLines;
            // The parent must be a Slotmachine, or the cast throws InvalidCastException;
            // slotMachine and slotmachine are filled from different arguments.
            this.slotmachine = (Slotmachine)parent;
            winSound = new WinSound(manager);
            Timers.AddTimer(timerName, TimeSpan.FromSeconds(1d));
            Timers.AddTimer(timerFinished, TimeSpan.Zero);
            Timers.AddTimer("abort_wait", TimeSpan.FromMilliseconds(400d));
            InitWinLines(payLines, slotmachine.SlotLines);
            // Content is loaded only through StartLoading, from the "winanimation" content
            // manager.
            ManualLoading = true;
        }

        public void StartLoading()
        {
            ThreadLoadingContent();
        }
                
        /// <summary>
        /// Runs on the calling thread; isLoading keeps Update and Draw idle for its duration.
        /// </summary>
        protected void ThreadLoadingContent()
        {
            isLoading = true;
            var contentManager = manager.ContentByName("winanimation");
            ManualLoadContent(contentManager);
            isLoading = false;
        }

        internal Slotmachine slotMachine;

        bool isLoading;

        public override void Update(GameTime gameTime)
        {
            if (isLoading) return;

            // The sound is updated even while inactive, so its stop cue still fires after the
            // lines are hidden.
            winSound.Update(gameTime);

            if (active)
            {
                tmrDelay.Update(gameTime);
                if (tmrDelay.Enabled && !aborted)
                    return;

                for (int i = 0; i < drawList.Count; i++)
                    drawList[i].Update(gameTime);


                // The run finishes when the total duration timer elapses or an abort is pending,
                // but only after "abort_wait" reports done.
                if (Timers.CheckTimerState(timerFinished) || aborted)
                {
                    if (!abortFinished)
                    {
                        if (!Timers.CheckTimer("abort_wait"))
                            return;

                        // On abort the finish timer is set through SetTimerState before the finish
                        // is raised.
                        if (aborted)
                            Timers.SetTimerState(timerFinished);

                        DoAnimationFinished();
                        // Returning here skips line stepping for this frame; later frames fall
                        // through because abortFinished is set.
                        aborted = false;
                        abortFinished = true;
                        return;
                    }
                }

                if (Timers.CheckTimer(timerName))
                {
                    // noLooping is reset only in PlayAnimation.
                    if (loop && noLooping) return;

                    // The line shown until now is at lineIndex; it stops before the next one starts.
                    if (lineIndex >= 0)
                        drawList[lineIndex].Stop();

                    lineIndex++;

                    if (loop && lineIndex >= drawList.Count)
                        lineIndex = -1;

                    // An empty drawList reaching this point would index drawList[0].
                    if (lineIndex >= drawList.Count)
                    {
                        // Alle Gewinnlinien sind gezeichnet, wir starten den riesen Loop
                        lineIndex = -1;
                        drawList[0].Start();
                        loop = true;
                        DoAnimationStartLoop();
                    }

                    if (active && lineIndex >= 0)
                    {
                        // In loop mode a single won line is not stepped again.
                        if (drawList.Count > 1 || !loop)
                        {
                            drawList[lineIndex].Start(); 
                            UpdateAnimation(lineIndex);
                        }
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (isLoading) return;
            if (!active) return;

            // Draws every visible item, not only those in drawList.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Visible)
                    items[i].Draw(spriteBatch);
            }

            base.Draw(spriteBatch);
        }

        public override void LoadContent(ContentManager content)
        {
            if (CanLoadContent)
            {
                // items and payLines share indices, and only won lines load their content.
                for (int i = 0; i < payLines.Count; i++)
                {
                    if (payLines[i].LineWon)
                    {
                        items[i].LoadContent(content);
                    }
                }
                // The big flag is a duration of at least 3000 ms, a win alert or more than four
                // matching symbols, the same test PlayWinSound uses.
                winSound.LoadContent(content, WinLineHelper.WinAnimationDuration(payLines) >= 3000f  || payLines.WinAlert || payLines.MaxWinCount > 4, payLines.MaxWinCount > 4, payLines.ScatterWin, slotmachine.Feature, slotmachine.PayLines.WinAlert);
                // Spritesheet mit den Zusatzlinien
                sheetlines = content.Load<SpriteSheet>("Games/Wizard/Textures/winlines");
            }
        }

        public override void UnLoadContent()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].UnLoadContent();
            }

            winSound.UnloadContent();
            // Spritesheet mit den Zusatzlinien
            sheetlines = null;

            base.UnLoadContent();
        }


        public void UpdateWinLines(PayLines payLines, List<SlotLine> slotLines)
        {
            InitWinLines(payLines, slotLines);
        }

        /// <summary>
        /// Rebuilds the hidden overlays, one per pay line. drawList keeps the old ones until the
        /// next PlayAnimation.
        /// </summary>
        protected void InitWinLines(PayLines payLines, List<SlotLine> slotLines)
        {
            items.Clear();
            for (int i = 0; i < payLines.Count; i++)
            {
                var winline = new WinLine(manager, this, this, payLines[i], payLines, slotLines);
                winline.Visible = false;
                items.Add(winline);
            }
        }

        /// <summary>
        /// Ignored while active, so StopAnimation or Show(false) must come first. Content should
        /// already be loaded through StartLoading.
        /// </summary>
        public void PlayAnimation(bool feature, bool delay)
        {
            if (!active)
            {
                winLines = payLines.GetWinLines();
                drawList.Clear();
                for (int i = 0; i < payLines.Count; i++)
                {
                    if (payLines[i].LineWon)
                        drawList.Add(items[i]);
                }
                lineIndex = -1;
                active = true;
                loop = false;
                Visible = true;
                noLooping = false;
                summary = false;
                finished = false;
                aborted = false;
                abortFinished = false;
                PlayWinSound(feature);
                tmrDelay.Stop();
                if (delay)
                    tmrDelay.Start(TimeSpan.FromMilliseconds(1333d));

                // With several wins all won lines show at once, until the first step hides all but
                // the current one.
                if (payLines.WinCount > 1)
                {
                    for (int i = 0; i < drawList.Count; i++)
                    {
                        drawList[i].Visible = true;
                    }
                }
            }
        }

        public void PlayWinSound(bool feature)
        {
            var duration = WinLineHelper.WinAnimationDuration(payLines);
            // The finish timer runs 600 ms past the win duration, e.g. 2400 ms gives 3000 ms.
            Timers.StartTimer(timerFinished, TimeSpan.FromMilliseconds(duration + 600));

            payLines.CalcTotalWin();
            winSound.PlayWinSound(duration, duration >= 3000f || payLines.WinAlert || payLines.MaxWinCount > 4, payLines.MaxWinCount > 4, payLines.ScatterWin, feature, payLines.WinAlert);
        }

        public void StopAnimation()
        {
            active = false;
            manager.Timer.StopTimer(timerName);
            for (int i = 0; i < drawList.Count; i++)
            {
                // Lines in TransitionOff are skipped.
                if (drawList[i].Visible && drawList[i].State != WidgetState.TransitionOff)
                    drawList[i].Visible = false;
            }
            drawList.Clear();
            winSound.StopWinSound();
            // Content is unloaded here, so the next run needs StartLoading again.
            UnLoadContent();
            lineIndex = -1;
        }

        /// <summary>
        /// Only acts while active. Without autostart, "abort_wait" is not started here, so the
        /// finish waits on that timer's existing state.
        /// </summary>
        public void AbortAnimation(bool autostart)
        {
            if (active)
            {
                winSound.StopWinSound();
                aborted = true;
                abortFinished = false;
                if (autostart)
                    Timers.StartTimer("abort_wait");
            }
        }

        /// <summary>
        /// Hiding saves each item's visibility and restores it on show. Both directions set active,
        /// which pauses or resumes Update stepping and Draw.
        /// </summary>
        public void Show(bool value)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (!value)
                {
                    saveValues[i] = items[i].Visible;
                    items[i].Visible = false;
                }
                else
                {
                    if (saveValues[i])
                        items[i].Visible = true;
                }
            }
            active = value;
        }

        /// <summary>
        /// Hides every line but lineIndex; callers pass lineIndex as index.
        /// </summary>
        protected void UpdateAnimation(int index)
        {
            for (int i = 0; i < drawList.Count; i++)
            {
                if (i != lineIndex)
                    if (drawList[i].Visible)
                        drawList[i].Visible = false;
            }

            var item = drawList[index];
            item.Visible = true;

            DoOnWinLineAnimation(winLines[index]);

            // Each branch restarts the step timer at 1333 ms.
            if (!loop)
            {
                if (!aborted && !abortFinished)
                {
                    if (lineIndex == drawList.Count - 1)
                        Timers.StartTimer(timerName, TimeSpan.FromMilliseconds(1333d));
                    else
                        Timers.StartTimer(timerName, TimeSpan.FromMilliseconds(1333d));
                }
                else                
                    Timers.StartTimer(timerName, TimeSpan.FromMilliseconds(1333d));
                
            }
            else
            {
                // The first loop-mode step sets summary and resets lineIndex to -1 without
                // restarting the timer. Later loop-mode steps restart it.
                if (!summary)
                {
                    summary = true;
                    lineIndex = -1;
                }
                else                
                    Timers.StartTimer(timerName, TimeSpan.FromMilliseconds(1333d));                
            }

            // Has the slot machine animate the symbols of this line.
            slotmachine.SlotAnimations.Animate(item.PayLine, false);
        }

        protected void DoOnWinLineAnimation(PayLine payLine)
        {
            if (OnWinLineAnimation != null)
                OnWinLineAnimation(this, new WinLineEventArgs(payLine, loop, finished));
        }

        protected void DoAnimationFinished()
        {
            // Later WinLineEventArgs carry this flag.
            finished = true;
            if (OnAnimationFinished != null)
                OnAnimationFinished(this, EventArgs.Empty);
        }

        protected void DoAnimationStartLoop()
        {
            if (OnAnimationStartLoop != null)
                OnAnimationStartLoop(this, EventArgs.Empty);
        }

        WinSound winSound;
    }

    public class WinLinePointsCanClickArgs : EventArgs
    {
        public bool CanClick;
        public int Lines;
    }

    public class WinLinePoints : Widget
    {
        /// <summary>
        /// Maps the marker drawn at row i to its texture row and disabled slot. The right-hand map
        /// differs from the left only at rows 1 and 8.
        /// </summary>
        private static int[] PosIndexMap = new int[] { 3, 5, 1, 9, 7, 0, 8, 2, 6, 4 };
        private static int[] PosIndexMapRight = new int[] { 3, 6, 1, 9, 7, 0, 8, 2, 5, 4 };
        /// <summary>
        /// Vertical offsets from y = 124, e.g. row 4 draws at 124 + 202 = 326.
        /// </summary>
        private static int[] OffsetMap = new int[] { 0, 24, 48, 72, 202, 226, 250, 403, 427, 451 };
        private Texture2D texture;
        private bool[] disabled = new bool[10];
        const int itemWidth = 26;
        const int itemHeight = 24;
        const int leftX = 12;
        const int rightX = 1242;
        public bool Enabled = true;

        public WinLinePoints(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
        }

        public override void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>("Moon/Textures/winlinepoints");
            base.LoadContent(content);
        }

        public override void UnLoadContent()
        {
            texture = null;
            base.UnLoadContent();
        }

        public void SwitchState(bool value)
        {
            for (int i = 0; i < 10; i++)
                disabled[i] = !value;
        }

        /// <summary>
        /// line is 1-based and goes through PosIndexMap to the disabled slot.
        /// </summary>
        protected void SwitchState(int line, bool value)
        {
            disabled[PosIndexMap[line - 1]] = !value;
        }

        /// <summary>
        /// Enables only slot line - 1 and disables every other; unlike the protected overload it
        /// indexes disabled directly.
        /// </summary>
        public void SwitchState(int line)
        {
            for (int i = 0; i < 10; i++)
                disabled[i] = i != line - 1;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                int y = 124;

                for (int i = 0; i < 10; i++)
                {
                    spriteBatch.Draw(texture, new Vector2(leftX, y + OffsetMap[i]), SrcRect(PosIndexMap[i], !(disabled[PosIndexMap[i]])), FadeColor);
                    spriteBatch.Draw(texture, new Vector2(rightX, y + OffsetMap[i]), SrcRect(PosIndexMapRight[i], !(disabled[PosIndexMapRight[i]])), FadeColor);
                }

            }
            finally
            {
                spriteBatch.End();
            }
            base.Draw(spriteBatch);
        }

        /// <summary>
        /// The texture is one column of 26x24 cells, rows 0-9 enabled and rows 10-19 disabled.
        /// Example: index 3 disabled gives y = 72 + 240 = 312.
        /// </summary>
        protected Rectangle SrcRect(int index, bool enabled)
        {
            if (enabled)
                return new Rectangle(0, index * itemHeight, itemWidth, itemHeight);
            else
                return new Rectangle(0, index * itemHeight + 10 * itemHeight, itemWidth, itemHeight);
        }
    }

    /// <summary>
    /// Info image loaded on a thread-pool thread into its own content manager, which is unloaded
    /// after the out transition.
    /// </summary>
    public class WinLineInfo : Widget
    {
        Texture2D texture;
        /// <summary>
        /// Static and volatile so the flag written by the pool thread is seen by the game thread.
        /// </summary>
        static volatile bool isLoading;

        public static bool IsLoading { get { return isLoading; } }

        public WinLineInfo(IWidgetManager manager, IWidget parent) : base(manager, parent)
        {
            ManualLoading = true;
            manager.CreateContent("winlineinfo", "Content");
        }

        public void StartLoading()
        {
            manager.InGameLoading = true;
            isLoading = true;
            // Draw needs the texture, so callers should wait until IsLoading is false.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ThreadLoadContent));
        }

        protected void ThreadLoadContent(object stateInfo)
        {
            ManualLoadContent(manager.ContentByName("winlineinfo"));
            manager.InGameLoading = false;
            isLoading = false;
        }

        protected override void DoAfterOutTransition()
        {
            UnLoadContent();
            manager.ContentByName("winlineinfo").Unload();
            // Forces a collection right after the content manager releases its assets.
            GC.Collect();
            base.DoAfterOutTransition();
        }

        public override void LoadContent(ContentManager content)
        {
            if (CanLoadContent)
            {
                texture = content.Load<Texture2D>("Moon/Textures/winlineInfo");
            }
            base.LoadContent(content);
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
                spriteBatch.Draw(texture, new Vector2(59, 132), FadeColor);
            }
            finally
            {
                spriteBatch.End();
            }

            base.Draw(spriteBatch);
        }

        protected override void DoInitWidget()
        {
            base.DoInitWidget();
        }
    }

    /// <summary>
    /// Plays and ends the win music; its "tmr_winsound" timer fires the stop cue 200 ms before the
    /// win duration ends.
    /// </summary>
    public class WinSound
    {
        IWidgetManager manager;
        string assetName;
        string stopAssetName;
        const string timerName = "tmr_winsound"; // timer für das stop
        bool enabled;
        bool needStop = true;
        public WinSound(IWidgetManager manager)
        {
            this.manager = manager;
            manager.Timer.AddTimer(timerName, TimeSpan.Zero);
        }

        public void PlayWinSound(double duration, bool big, bool fiveofakind, bool scatter, bool feature, bool winalert)
        {
            if (scatter)
            {
                assetName = "feature_win";
                manager.SoundManager.PlayMusic(assetName, false);
                // wir starten an einer kritschen stelle das stop geräusch
                manager.Timer.StartTimer(timerName, TimeSpan.FromMilliseconds(duration - 200));
                // A scatter win plays once without looping and gets no stop sound.
                needStop = false;
            }
            else
            {
                // A big win outside the feature uses the long sound; everything else uses the
                // short one.
                if (big && !feature)
                {                    
                    assetName = "winsoundlong";
                    stopAssetName = "winsoundlongstop";                   
                }
                else
                {
                    assetName = "winsoundshort";
                    stopAssetName = "winsoundstop";
                }
                
                // wir starten an einer kritschen stelle das stop geräusch
                manager.Timer.StartTimer(timerName, TimeSpan.FromMilliseconds(duration - 200));
                // A win alert adds an intro track played once before the looped main sound.
                if (winalert && !scatter && !feature)
                    manager.SoundManager.PlayMusic("winsoundlongstart", false);
                manager.SoundManager.PlayMusic(assetName, true);
                needStop = true;
            }
            enabled = true;
        }

        public void StopWinSound()
        {
            if (enabled)
            {
                enabled = false;
                manager.Timer.StopTimer(timerName);
                // Stopping early still plays the stop cue unless the win was a scatter.
                if (needStop) manager.SoundManager.PlayMusic(stopAssetName, false);
                manager.SoundManager.StopMusic(assetName);
            }
        }

        public void Update(GameTime gameTime)
        {
            if (!enabled) return;
            // The timer running out ends the sound the same way as StopWinSound, with the stop cue
            // first.
            if (manager.Timer.CheckTimerState(timerName))
            {
                if (needStop)
                {
                    manager.SoundManager.PlayMusic(stopAssetName, false);
                    manager.SoundManager.StopMusic(assetName);
                }                
                enabled = false;
            }
        }

        /// <summary>
        /// The flags choose the same branches as PlayWinSound, so matching values are needed for
        /// the played assets to be loaded.
        /// </summary>
        public void LoadContent(ContentManager content, bool big, bool fiveofakind, bool scatter, bool feature, bool winalert)
        {
            if (scatter)
            {
                manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/Feature/feature_win");
                manager.SoundManager.LoadSound(content, "Games/Wizard/Sounds/winalert");

            }
            else
            {
                if (big && !feature)
                {
                    manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/winsounds/winsoundlong");
                    manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/winsounds/winsoundlongstart");
                    manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/winsounds/winsoundlongstop");
                }
                else
                {
                    manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/winsounds/winsoundshort");
                    manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/winsounds/winsoundstop");
                }

                if (!feature && !scatter)
                    manager.SoundManager.LoadMusic(content, "Core/Sounds/musicloopwait");

                if (winalert)
                {
                    manager.SoundManager.LoadSound(content, "Games/Wizard/Sounds/winalert");
                    manager.SoundManager.LoadSound(content, "Core/Sounds/cashrain");
                }
            }
        }

        /// <summary>
        /// Removes every win sound name regardless of which were loaded.
        /// </summary>
        public void UnloadContent()
        {
            manager.SoundManager.RemoveMusic("winsoundshort");
            manager.SoundManager.RemoveMusic("winsoundlong");
            manager.SoundManager.RemoveMusic("winsoundlongstart");
            manager.SoundManager.RemoveMusic("winsoundstop");
            manager.SoundManager.RemoveMusic("winsoundlongstop");
            manager.SoundManager.RemoveSound("winalert");
            manager.SoundManager.RemoveMusic("musicloopwait");
            manager.SoundManager.RemoveMusic("feature_win");
            manager.SoundManager.RemoveSound("cashrain");
        }
    }
}
