/*
 * Unit tests of the core pieces, each driven by hand: named timers by setting Now, animations,
 * timers and fades by explicit elapsed times, the random range by repeated draws, and text lookup
 * by its fallbacks. CoreGameTests needs a TestGame, runs in the "Game" collection, and checks that
 * the widget manager loads widgets on a separate thread and reports completion on the updating
 * thread, and that ZipContentManager caches, reads and unloads content. Probe is the widget both
 * classes observe: it records each hook it receives, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RENNONEX.Core.Animation;
using RENNONEX.Core.Compression;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Localization;
using RENNONEX.Core.RNG;
using RENNONEX.Core.Timer;
using RENNONEX.Core.Widgets;
using SpriteSheetRuntime;
using Xunit;

namespace Tests
{
    /// <summary>A widget that records what the manager and its fades do to it.</summary>
    class Probe : Widget
    {
        /// <summary>
        /// Holds "load", "update", "in" and "out" in the order the hooks ran.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Managed thread id of the LoadContent call, compared with the thread OnLoadingThread
        /// reports.
        /// </summary>
        public int LoadThread;
        /// <summary>
        /// CanLoadContent as seen inside LoadContent, which is true during a load and false after a
        /// manual one.
        /// </summary>
        public bool CouldLoad;
        /// <summary>
        /// With manual true the manager's own loading pass leaves the widget unloaded until
        /// ManualLoadContent is called.
        /// </summary>
        public Probe(IWidgetManager manager, bool manual) : base(manager, null) { ManualLoading = manual; }
        public override void LoadContent(ContentManager content) { LoadThread = Environment.CurrentManagedThreadId; CouldLoad = CanLoadContent; Calls.Add("load"); }
        public override void Update(GameTime gameTime) { Calls.Add("update"); }
        protected override void DoAfterInTransition() { Calls.Add("in"); }
        protected override void DoAfterOutTransition() { Calls.Add("out"); }
    }

    public class CoreTests
    {
        /// <summary>
        /// Only the elapsed time is set; the total stays at zero.
        /// </summary>
        static GameTime Step(int ms)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms));
        }

        [Fact]
        public void NamedTimersFireOncePerPeriodAndRestart()
        {
            TimerController timers = new TimerController();
            // Period 500 ms: at Now 499 the timer is not due, at 500 it is.
            timers.AddTimer("auto", TimeSpan.FromMilliseconds(500));
            timers.Now = TimeSpan.FromMilliseconds(499);
            Assert.False(timers.CheckTimer("auto"));
            timers.Now = TimeSpan.FromMilliseconds(500);
            // CheckTimerState reports a due timer without consuming it, because the CheckTimer
            // right after still returns true; CheckTimer consumes it, so the next call is false
            // until Now reaches 1000.
            Assert.True(timers.CheckTimerState("auto"));
            Assert.True(timers.CheckTimer("auto"));
            Assert.False(timers.CheckTimer("auto"));
            timers.Now = TimeSpan.FromMilliseconds(1000);
            Assert.True(timers.CheckTimer("auto"));

            // Restarting at Now 1000 with a 2 s period leaves the timer not due; SetTimerState
            // forces it due, and after StopTimer it stays not due even at 10 s, as it does right
            // after StartTimer restarts it.
            timers.StartTimer("auto", TimeSpan.FromSeconds(2));
            Assert.False(timers.CheckTimerState("auto"));
            timers.SetTimerState("auto");
            Assert.True(timers.CheckTimerState("auto"));
            timers.StopTimer("auto");
            timers.Now = TimeSpan.FromSeconds(10);
            Assert.False(timers.CheckTimerState("auto"));
            timers.StartTimer("auto");
            Assert.False(timers.CheckTimerState("auto"));
        }

        [Fact]
        public void AnimationsRunBothWaysAndTimersEnd()
        {
            TimeBasedAnimation up = new TimeBasedAnimation(), down = new TimeBasedAnimation();
            // Worked example: 25 ms of a 100 ms run gives 0.25 going up and 0.75 going down;
            // another 100 ms overshoots to 125 ms, which ends both animations at exactly 1 and 0.
            up.Start(TimeSpan.FromMilliseconds(100), 1);
            down.Start(TimeSpan.FromMilliseconds(100), -1);
            up.Update(Step(25));
            down.Update(Step(25));
            Assert.Equal(0.25f, up.Position, 3);
            Assert.Equal(0.75f, down.Position, 3);
            up.Update(Step(100));
            down.Update(Step(100));
            Assert.False(up.Enabled || down.Enabled);
            Assert.Equal(1f, up.Position);
            Assert.Equal(0f, down.Position);

            SimpleTimer timer = new SimpleTimer();
            // 40 of 50 ms leaves the timer running; the next 10 ms reaches exactly 50 and ends it.
            timer.Start(TimeSpan.FromMilliseconds(50));
            timer.Update(Step(40));
            Assert.True(timer.Enabled);
            timer.Update(Step(10));
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void WidgetFadesInAndOut()
        {
            Probe w = new Probe(null, false);
            int after = 0;
            w.AfterOutTransition += (s, e) => after++;
            // Hidden first, to show that FadeInTransition itself makes the widget visible.
            w.Visible = false;
            w.FadeInTransition(TimeSpan.FromMilliseconds(200));
            Assert.True(w.Visible);
            Assert.Equal(WidgetState.TransitionOn, w.State);
            w.UpdateTransition(TimeSpan.FromMilliseconds(100));
            // 100 of 200 ms is half way: 255 × 0.5 = 127.5, and the alpha is expected to be 127.
            Assert.Equal(127, w.FadeColor.A);
            w.UpdateTransition(TimeSpan.FromMilliseconds(100));
            Assert.Equal(WidgetState.Active, w.State);
            // A zero duration finishes the fade at once: Hidden, invisible, and both the override
            // and the AfterOutTransition event run once.
            w.FadeOutTransition(TimeSpan.Zero);
            Assert.Equal(WidgetState.Hidden, w.State);
            Assert.False(w.Visible);
            Assert.Equal(new[] { "in", "out" }, w.Calls);
            Assert.Equal(1, after);
        }

        [Fact]
        public void RngStaysWithinItsBounds()
        {
            HashSet<int> seen = new HashSet<int>();
            // 300 draws from GetNumberRange(0, 3) must give exactly 0, 1 and 2: 3 is never drawn,
            // and the chance that one of the three values never appears is about 3 × (2/3)^300.
            for (int i = 0; i < 300; i++)
                seen.Add(CasinoRNG.GetNumberRange(0, 3));
            Assert.Equal(new HashSet<int> { 0, 1, 2 }, seen);
        }

        [Fact]
        public void TextsFallBackToEnglishThenTheKey()
        {
            // Initialize runs first; the "xx" text must not win over English, a missing key comes
            // back as itself, and the texture path comes back unchanged.
            MultiLanguageSupport.Initialize();
            MultiLanguageSupport.AddLocalizedString("en", "status_win", "WINNER!");
            MultiLanguageSupport.AddLocalizedString("xx", "status_win", "other");
            Assert.Equal("WINNER!", MultiLanguageSupport.GetLocalizedString("status_win"));
            Assert.Equal("nokey", MultiLanguageSupport.GetLocalizedString("nokey"));
            Assert.Equal("Core/Textures/ladder", MultiLanguageSupport.FormatLocalizedTexture("Core/Textures/ladder", "ladder"));
        }
    }

    [Collection("Game")]
    public class CoreGameTests
    {
        [Fact]
        public void ManagerLoadsOnALoadingThreadThenCompletes()
        {
            using (TestGame game = new TestGame())
            {
                // Both probes are added before Initialize, so the loading pass sees them.
                IWidgetManager manager = WidgetManager.CreateInstance(game, "Content");
                Probe auto = new Probe(manager, false), manual = new Probe(manager, true);
                manager.AddWidget(auto);
                manager.AddWidget(manual);
                int threadEvent = 0, completeThread = 0;
                // Both ids start at 0, and the loop below waits until the completion handler has
                // recorded one.
                manager.OnLoadingThread += (s, e) => threadEvent = Environment.CurrentManagedThreadId;
                manager.OnLoadingComplete += (s, e) => completeThread = Environment.CurrentManagedThreadId;
                manager.Initialize();
                GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                ((IUpdateable)manager).Update(time);
                // Up to 100 updates 10 ms apart, about a second, give the loading thread time to
                // finish; completion is raised from an Update call on this thread.
                for (int i = 0; i < 100 && completeThread == 0; i++)
                {
                    Thread.Sleep(10);
                    ((IUpdateable)manager).Update(time);
                }
                // Completion arrives on the test thread, loading on another thread, and the
                // automatic probe loaded on that loading thread while loading was allowed; the
                // manual probe was never loaded.
                int me = Environment.CurrentManagedThreadId;
                Assert.Equal(me, completeThread);
                Assert.NotEqual(me, threadEvent);
                Assert.Equal(threadEvent, auto.LoadThread);
                Assert.True(auto.CouldLoad);
                Assert.DoesNotContain("load", manual.Calls);
                ((IUpdateable)manager).Update(time);
                Assert.Contains("update", auto.Calls);

                // Loading by hand through the "default" content manager allows loading during the
                // call and forbids it after.
                manual.ManualLoadContent(manager.ContentByName("default"));
                Assert.True(manual.CouldLoad);
                Assert.False(manual.CanLoadContent);
            }
        }

        [Fact]
        public void ContentManagerReadsTexturesSheetsAndRawFilesAndUnloads()
        {
            using (TestGame game = new TestGame())
            {
                // Names given to Load are relative to the "Content" root; loading the same name
                // again returns the same cached texture.
                ZipContentManager content = new ZipContentManager(game.Services, "Content");
                Texture2D background = content.Load<Texture2D>("Games/Wizard/Backgrounds/background");
                Assert.Equal(1422, background.Width);
                Assert.Same(background, content.Load<Texture2D>("Games/Wizard/Backgrounds/background"));
                SpriteSheet symbols = content.Load<SpriteSheet>("Games/Wizard/Symbols/symbols");
                Assert.Equal(222, symbols.SourceRectangle(14).Width);
                // OpenStreamRaw takes the path with the "Content/" prefix, unlike Load;
                // parsheet.dat has five lines, one per reel.
                using (StreamReader reader = new StreamReader(content.OpenStreamRaw("Content/Games/Wizard/parsheet.dat")))
                    Assert.Equal(5, reader.ReadToEnd().Trim().Split('\n').Length);
                content.OpenStreamRaw("Content/Core/Sounds/Click.wav").Dispose();
                // Unload disposes the cached texture and the sprite sheet's texture.
                content.Unload();
                Assert.True(background.IsDisposed);
                Assert.True(symbols.Texture.IsDisposed);
            }
        }
    }
}
