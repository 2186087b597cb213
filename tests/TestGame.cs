using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Egypt;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Widgets;
using RENNONEX.Menu;
using RENNONEX.Objects;
using RENNONEX.UI;
using Wizard.GameScreens;
using Wizard.Reels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests that need a MonoGame Game share this collection: only one Game may exist at a time.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>A Game with its graphics device, not run.</summary>
    public class TestGame : Game
    {
        public TestGame()
        {
            GameDriver.ReadyMonoGame();
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            ((IGraphicsDeviceManager)graphics).CreateDevice();
        }
    }

    /// <summary>
    /// Runs a real game on the test thread and plays steps on its game thread: each step is tried
    /// once a frame until it returns true; after the last one the game exits.
    /// </summary>
    public class GameDriver : GameComponent
    {
        private readonly Queue<Func<bool>> steps = new Queue<Func<bool>>();
        private TimeSpan stepTime;
        private int done;

        public GameDriver(Game game)
            : base(game)
        {
            game.Components.Add(this);
        }

        public GameDriver Then(Func<bool> step)
        {
            steps.Enqueue(step);
            return this;
        }

        public GameDriver Then(Action action)
        {
            return Then(() => { action(); return true; });
        }

        public override void Update(GameTime gameTime)
        {
            stepTime += gameTime.ElapsedGameTime;
            Assert.True(stepTime < TimeSpan.FromSeconds(30), "step " + done + " did not finish");
            if (steps.Count == 0)
                Game.Exit();
            else if (steps.Peek()())
            {
                steps.Dequeue();
                done++;
                stepTime = TimeSpan.Zero;
            }
        }

        public void Run()
        {
            using (Game)
                Game.Run();
            Assert.Empty(steps);
        }

        /// <summary>
        /// Readies MonoGame for another game in this process: this test's thread becomes its UI
        /// thread (MonoGame takes the first game's, and xunit may run a test on another), the GL
        /// contexts of the games before, whose windows are gone, are dropped (deleting them
        /// crashes), and the sound system that the game before shut down starts again.
        /// </summary>
        public static void ReadyMonoGame()
        {
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Environment.CurrentManagedThreadId);
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController").GetMethod("EnsureInitialized").Invoke(null, null);
        }

        /// <summary>The first widget of a type that the game's manager holds.</summary>
        public static T Widget<T>(Game game)
        {
            WidgetManager manager = game.Components.OfType<WidgetManager>().SingleOrDefault();
            return manager == null ? default(T) : manager.Snapshot().OfType<T>().FirstOrDefault();
        }

        /// <summary>A field of the game's classes, private ones included, by name.</summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Starts the game server stand-in on a free loopback port and points the account at it.</summary>
        public static GameServer.Server StartServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            PlayerAccount.Instance.ServerUrl = "http://127.0.0.1:" + port + "/";
            return new GameServer.Server(port);
        }
    }

    /// <summary>
    /// The game as GameActivity builds it, with the game server stand-in; its first step waits
    /// until loading is over, the loading screen is gone and the game screen is shown.
    /// </summary>
    internal class PlayedGame
    {
        public readonly SlotmachineGame Game = new SlotmachineGame();
        public readonly GameDriver Driver;
        public GameScreen Screen;
        public Player Player;
        public SlotGameBar3 Bar;
        public Slotmachine Machine;
        private readonly GameServer.Server server = GameDriver.StartServer();

        public PlayedGame()
        {
            GameDriver.ReadyMonoGame();
            Driver = new GameDriver(Game).Then(() =>
            {
                Screen = GameDriver.Widget<GameScreen>(Game);
                if (GameDriver.Widget<LoadingScreen>(Game) != null || Screen.State != WidgetState.Active)
                    return false;
                Player = GameDriver.Field<Player>(Screen, "player");
                Bar = GameDriver.Field<SlotGameBar3>(Screen, "playerUI");
                Machine = GameDriver.Field<Slotmachine>(Screen, "slotMachine");
                return true;
            });
        }

        public GameState State
        {
            get { return GameDriver.Field<GameState>(Screen, "gameState"); }
        }

        /// <summary>
        /// Fixes the boards: each reel's strip is its symbols (hex digits, a reel a word) and a
        /// Nine, so PARS draws the given three.
        /// </summary>
        public void Board(string board)
        {
            List<int>[] strips = GameDriver.Field<List<int>[]>(Machine.PARSheet, "vReels");
            string[] reels = board.Split(' ');
            for (int i = 0; i < 5; i++)
                strips[i] = (reels[i] + "c").Select(c => Convert.ToInt32(c.ToString(), 16)).ToList();
        }

        /// <summary>A tap on a button of the bar, as the widget manager hands it on.</summary>
        public void Tap(SlotGameBarButton button)
        {
            Vector2 at = SlotGameBar3.ButtonRect(button).Center.ToVector2();
            Bar.HandleInput(new TouchCollection(), new List<GestureSample> { new GestureSample(GestureType.Tap, TimeSpan.Zero, at, Vector2.Zero, Vector2.Zero, Vector2.Zero) });
        }

        public void Run()
        {
            using (server)
                Driver.Run();
        }
    }
}
