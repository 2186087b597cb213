/*
 * Drives a five-reel slot widget through its spin cycle as a state machine held in slotState.
 * Start draws the result and prices it on a copy of the matrix before any reel moves. Update then
 * walks the states frame by frame: Starting launches the reels at staggered times. Spinning waits
 * for every reel to stop, loads win animation content on a thread-pool worker and lets wild
 * transformations finish. Finished waits on a timer and either begins the win or returns to Ready,
 * and Animation starts win line playback. Draw layers the board, stencil-clipped reels, the magic
 * line, symbols and win lines in a fixed order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using RENNONEX.Core;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Widgets;
using RENNONEX.Core.RNG;
using RENNONEX.Core.Logic;
using RENNONEX.Core.SpriteBatchExt;
using Wizard.Logic;
using System.Threading;

namespace Wizard.Reels
{
	/// <summary>
	/// Owns the five reels, the pay lines, the win line player and the particle effects, and routes
	/// their events out as its own.
	/// </summary>
	public class Slotmachine : Widget
	{
		#region fields
		private Texture2D gameBoard;
		private Texture2D magicLine;
		internal SpriteSheetRuntime.SpriteSheet sheetSymbols;

		private List<SlotLine> slotLines;
		/// <summary>
		/// The matrix the reels spin to; oldStopValues keeps the matrix from before the latest draw
		/// so RestoreReels can put it back.
		/// </summary>
		private SlotMatrix stopValues;
		private SlotMatrix oldStopValues;
		private PayLines payLines;
		/// <summary>
		/// Filled by ToSlotMap in Start with one cell per reel and mirror row.
		/// </summary>
		private int[,] animationMap;
		private SlotMachineState slotState;
		private WinLines winLines;
		/// <summary>
		/// Set in the Finished state when the pay lines report a win alert or a scatter win; it
		/// makes the Animation state wait on the animation_wait timer.
		/// </summary>
		private bool winalert;

		private Objects.AnimationPlayer aniPlayer;
		private Objects.SlotAnimations slotAnimations;
		private Objects.SlotAnimationsOverlay slotAnimationsOverlay;
		private PARS parSheet = new PARS();
		/// <summary>
		/// Volatile like the loading flags below because the loader thread and the game loop share
		/// this group of fields.
		/// </summary>
		private volatile bool animationStarted = false;
		private bool stopped = false;
		private bool feature = false;

		/// <summary>
		/// animationLoading is true only while ThreadLoadContent runs; animationLoadingStarted
		/// marks that loading was requested for this stop, so it is not queued twice.
		/// </summary>
		private volatile bool animationLoading = false;
		private volatile bool animationLoadingStarted = false;
		private volatile bool animationLoaded = false;
		private bool winLineAnimation = false;

		private Texture2D textureBlank;

		/// <summary>
		/// Frames to wait after all reels stop before loading starts; Start sets it to 3.
		/// </summary>
		private int waitframes = 0;

		/// <summary>
		/// Makes sure the reel run music is stopped once per spin, not every frame after the reels
		/// stop.
		/// </summary>
		private bool reelrunstopped = false;
		private bool animationEnabled = false;

		/// <summary>
		/// Becomes true only once win playback has started, and is cleared again by Start and
		/// Rewin.
		/// </summary>
		private bool canstop = false;
		public bool AutoStart = false;
		public int FreeGames;
		public bool Respin;
		public bool Shaking;
		public Vector2 ShakingValue;

		private int totalWin = 0;
		private int scatterCount = 0;
		private int wildcount = 0;

		private string reelrunAsset = "reelrun";

		private Core.Particles.CoinParticles coins;
		private Core.Particles.GlowParticles glows;
		private Core.Particles.ParticleFireWorks fireworks;

		internal Objects.ReelHeader header;
		private DepthStencilState stencilMask = null;
		private DepthStencilState stencilTexture = null;
		// The number of reels.
		internal const int Reels = 5;
		/// <summary>
		/// Filled by ShiftWildsMap before each new draw; true at index l means reel l takes part in
		/// the wild shift during a free game.
		/// </summary>
		bool[] shiftmap = new bool[Reels];

		/// <summary>
		/// True while at least one reel still runs its wild transformation; the Spinning state will
		/// not advance until it clears.
		/// </summary>
		private bool transforming = false;
		#endregion
		/// <summary>
		/// InitLines must run first, because SlotAnimations receives the slotLines list when it is
		/// constructed.
		/// </summary>
		public Slotmachine(IWidgetManager manager, IWidget parent) :
			base(manager, parent)
		{
			slotLines = new List<SlotLine>();
			InitLines();
			stopValues = new SlotMatrix();
			oldStopValues = new SlotMatrix();
			payLines = new PayLines();
			// One cell for every reel and mirror row.
			animationMap = new int[Reels, ReelInfo.MirrorHeight];
			aniPlayer = new Objects.AnimationPlayer(manager, this);
			aniPlayer.Visible = true;
			slotAnimations = new Objects.SlotAnimations(manager, this, aniPlayer, slotLines, this);
			slotAnimations.Visible = true;
			slotAnimationsOverlay = new Objects.SlotAnimationsOverlay(manager, this, slotAnimations);
			slotAnimationsOverlay.Visible = true;
			winLines = new WinLines(manager, this, payLines, slotAnimations, this);
			winLines.Visible = false;
			// The win line player drives the line win, finished and loop-start events, which are
			// passed on as OnLineWin, OnFinished and AfterWin.
			winLines.OnWinLineAnimation += DoOnWinLineAnimation;
			winLines.OnAnimationFinished += DoOnWinLinesAnimationFinished;
			winLines.OnAnimationStartLoop += DoOnWinLinesAnimationLoopStart;
			coins = new Core.Particles.CoinParticles(manager, this);
			coins.Visible = false;
			glows = new Core.Particles.GlowParticles(manager, this);
			glows.Visible = false;
			fireworks = new Core.Particles.ParticleFireWorks(manager, this);
			header = new Objects.ReelHeader(manager, this);
			header.Visible = false;
		}

		public List<SlotLine> SlotLines
		{
			get { return slotLines; }
		}

		public PayLines PayLines
		{
			get { return payLines; }
		}

		/// <summary>
		/// The actual Player
		/// </summary>
		public RENNONEX.Objects.Player Player 
		{
			get;
			set;
		}

		/// <summary>
		/// Flag Slots stopped
		/// </summary>
		public bool Stopped
		{
			get { return stopped; }
		}

		/// <summary>
		/// Actual State of the SlotSlotMachine
		/// </summary>
		public SlotMachineState SlotState
		{
			get { return slotState; }
		}

		/// <summary>
		/// The Animations for Slot Symbols
		/// </summary>
		public Objects.SlotAnimations SlotAnimations
		{
			get { return slotAnimations; }
		}

		public Objects.AnimationPlayer AnimationPlayer
		{
			get { return aniPlayer; }
		}

		public SlotMatrix StopValues
		{
			get { return stopValues; }
		}

		/// <summary>
		/// provides the Slotmachines Paytable
		/// </summary>
		public PARS PARSheet
		{
			get { return parSheet; }
		}

		public bool WinlineAnimation
		{
			get { return winLineAnimation; }
		}

		public bool CanStop
		{
			get { return canstop; }
		}

		public int TotalWin
		{
			get { return totalWin; }
		}

		/// <summary>
		/// Also pushes the flag into the pay lines. Leaving the feature clears the scatter and wild
		/// counts, and entering it resets the spin counter that FeatureNeeded uses.
		/// </summary>
		public bool Feature
		{
			get { return feature; }
			set
			{
				feature = value;
				payLines.Feature = value;
				if (!value)
				{
					scatterCount = 0;
					wildcount = 0;
				}
				if (value)
				{
					spins = 0;
				}
			}
		}

		public Core.Particles.CoinParticles Coins
		{
			get { return coins; }
		}

		public Core.Particles.GlowParticles Glows
		{
			get { return glows; }
		}

		public Core.Particles.ParticleFireWorks Fireworks
		{
			get { return fireworks; }
		}

		public int ScatterCount
		{
			get { return scatterCount; }
		}

		#region public Events

		/// <summary>
		/// Triggered when Reels are stopped and a Line wins
		/// </summary>
		public event EventHandler<WinLineEventArgs> OnLineWin;
		/// <summary>
		/// Triggered when the Reels are stopped and all Lines are checked
		/// </summary>
		public event EventHandler OnFinished;
		/// <summary>
		/// Triggered when any Line of the Reels is winning
		/// </summary>
		public event EventHandler OnWin;
		/// <summary>
		/// Triggered before the Winning starts, to easy overwrite the winning, like the bonus game
		/// </summary>
		public event EventHandler OnStartWinning;
		/// <summary>
		/// Triggered when the Machine endless loops the winlineanimation for the win and first animation has stopped.
		/// </summary>
		public event EventHandler AfterWin;

		/// <summary>
		/// Triggered on a spezial win
		/// </summary>
		public event EventHandler OnWinAlert;

		/// <summary>
		/// Event for WinAnimation
		/// </summary>
		public event EventHandler OnAnimation;

		/// <summary>
		/// Event to stop current Animations
		/// </summary>
		public event EventHandler OnStopAnimation;

		public event EventHandler OnStopWinAnimation;

		#endregion
		/// <summary>
		/// Spritesheet with all Symbols of the Slotmachine
		/// </summary>
		public SpriteSheetRuntime.SpriteSheet SheetSymbols
		{
			get { return sheetSymbols; }
		}

		public bool AnimationAborted
		{
			get { return winLines.Aborted; }
		}

		/// <summary>
		/// Each read advances a countdown, so reading it has side effects. When the counter is at
		/// or below zero it is reseeded from CasinoRNG between 70 and 200 and false is returned.
		/// Otherwise it decrements and returns true when it reaches zero. For example, after a
		/// reseed to 100 the next 99 reads return false and the 100th returns true. Start reads it
		/// only for base game spins with CheckRTP set.
		/// </summary>
		protected bool FeatureNeeded
		{
			get
			{
				if (spins <= 0)
				{
					spins = CasinoRNG.GetNumberRange(70, 200);
				}
				else
				{
					spins--;
					if (spins <= 0)
					{
						return true;
					}
				}
				return false; 
			}
		}

		/// <summary>
		/// Returns every reel to the matrix saved before the last draw.
		/// </summary>
		public void RestoreReels()
		{
			foreach (SlotLine sl in slotLines)
			{
				sl.Restore(oldStopValues);
			}
		}

		/// <summary>
		/// Saves the current matrix as the restore point, then lets each reel generate its own
		/// symbols.
		/// </summary>
		public void GenerateReels()
		{
			stopValues.CopyTo(oldStopValues);
			foreach (SlotLine sl in slotLines)
			{
				sl.GenerateSlots();
			}
		}

		#region public overridden methods

		/// <summary>
		/// The timers get default durations here; Update and Start restart them with their own
		/// durations.
		/// </summary>
		public override void Initialize()
		{
			// The PAR sheet is sized to the reel and row counts and is read from the content
			// manager registered as default.
			parSheet.Initialize(Reels, ReelInfo.RowCount, manager.ContentByName("default") as RENNONEX.Core.Compression.ZipContentManager);
			manager.Timer.AddTimer("finished_wait",
				TimeSpan.FromMilliseconds(320));
			manager.Timer.AddTimer("animation_wait",
				TimeSpan.FromSeconds(2));
			manager.Timer.AddTimer("animation_delay",
				TimeSpan.FromMilliseconds(500));
			foreach (SlotLine subslot in slotLines)
			{
				subslot.Initialize();
			}

			base.Initialize();
		}

		/// <summary>
		/// The symbol sheet is loaded before the reels, and the stencil states used by Draw are
		/// created here and freed in UnLoadContent.
		/// </summary>
		public override void LoadContent(ContentManager content)
		{
			sheetSymbols = content.Load<SpriteSheetRuntime.SpriteSheet>("Games/Wizard/Symbols/symbols");

			foreach (SlotLine subslot in slotLines)
			{
				subslot.LoadContent(content);
			}
			aniPlayer.LoadAll();
			textureBlank = content.Load<Texture2D>("Core/Textures/blank");
			gameBoard = content.Load<Texture2D>("Games/Wizard/Backgrounds/background");
			magicLine = content.Load<Texture2D>("Games/Wizard/Textures/magicline");
			header.LoadContent(content);
			InitRenderStateObjects();
			base.LoadContent(content);
		}

		public override void UnLoadContent()
		{
			gameBoard = null;
			magicLine = null;
			textureBlank = null;
			sheetSymbols = null;
			header.UnLoadContent();
			foreach (SlotLine subslot in slotLines)
			{
				subslot.UnLoadContent();
			}
			slotAnimations.UnLoadContent();
			aniPlayer.UnLoadContent();
			ReleaseRenderStateObjects();
		}


		/// <summary>
		/// Reels and header update every frame. The state checks run in order Starting, Spinning,
		/// Finished, Animation, so one frame can pass through more than one state.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			//
			// Update all Subcomponents
			//
			header.Update(gameTime);
			foreach (SlotLine subslot in slotLines)
			{
				subslot.Update(gameTime);
			}
			// The animation player and win lines are skipped while the worker thread loads their
			// content.
			if (!animationLoading)
			{
				aniPlayer.Update(gameTime);
				winLines.Update(gameTime);
			}
			//
			// Check the State of the Reels
			//
			if (Shaking)
			{
				// A new random offset of roughly six pixels either way each frame gives the shake.
				ShakingValue = new Vector2(CasinoRNG.GetNumberRange(-6, 6), CasinoRNG.GetNumberRange(-6, 6));
			}
			//
			// Check if all Reels are stopped
			//
			if (slotState == SlotMachineState.Starting)
			{
				// StartSlotsSpinning switches the state to Spinning, so this runs for one frame
				// only.
				this.StartSlotsSpinning();
			}

			if (slotState == SlotMachineState.Spinning)
			{
				// The machine counts as stopped only when no reel reports running.
				bool slotsRunning = false;
				foreach (SlotLine sl in slotLines)
				{
					if (!sl.Stopped)
					{
						slotsRunning = true;
						break;
					}
				}
				if (!slotsRunning)
				{
					if (!reelrunstopped)
					{
						StopReelRunSound();
						reelrunstopped = true;
					}
					//
					// if slotmachine all stopped, start the loading of the AnimationsContent
					//
					if (!animationLoadingStarted)
					{
						// Holds off loading for a few frames after the last reel stops; each
						// return leaves the rest of the state handling for a later frame.
						if (waitframes > 0)
						{
							waitframes--;
							return;
						}
						// Returns right after requesting the load; the next frame sees
						// animationLoadingStarted and waits here until animationLoading clears.
						LoadSlotAnimations();
						return;
					}
					else
					{
						if (animationLoading)
						{
							return;
						}
					}
					//
					// if Wilds trigger a transformation
					//
					if ((wildcount > 0) && !transforming  && (scatterCount < 3))
					{
						// Wilds start a transformation on every reel, unless three or more
						// scatters landed.
						foreach (SlotLine sl in slotLines)
						{
							sl.StartTransform();
						}
						transforming = true;
					}
					// Transforming is recomputed from the reels each frame, starting with the
					// frame that began it, and the state stays Spinning until no reel transforms.
					if (transforming)
					{
						transforming = false;
						foreach (SlotLine sl in slotLines)
						{
							if (sl.Transforming)
							{
								transforming = true;
							}
						}
						if (transforming)
						{
							return;
						}
					}
					//
					// After everything is done..
					//
					foreach (SlotLine sl in slotLines)
					{
						// The loading flag is cleared so a later Rewin, which puts the state back
						// to Spinning, loads animations again.
						sl.StopWildMoveAnimation();
					}
					slotState = SlotMachineState.Finished;
					animationLoadingStarted = false;
					// The pause before the win depends on the outcome: 620 ms for a win with three
					// or more scatters or any wild, 420 ms for other wins, 520 ms for no win in
					// the feature and 320 ms for no win in the base game.
					if (payLines.WinCount > 0)
					{
						if ((scatterCount >= 3) || (wildcount > 0))
						{
							manager.Timer.StartTimer("finished_wait", TimeSpan.FromMilliseconds(620));
						}
						else
						{
							manager.Timer.StartTimer("finished_wait", TimeSpan.FromMilliseconds(420));
						}
					}
					else
					{
						if (this.Feature)
						{
							manager.Timer.StartTimer("finished_wait", TimeSpan.FromMilliseconds(520));
						}
						else
						{
							manager.Timer.StartTimer("finished_wait", TimeSpan.FromMilliseconds(320));
						}
					}
				}
			}
			if (slotState == SlotMachineState.Finished)
			{
				// Respin is taken from the stopped matrix here, and Start reads it on the next
				// spin to decide whether a free game is used up.
				Respin = Feature && stopValues.Respin;
				// Waits until the finished_wait timer reports true. Without a win, OnFinished is
				// raised and the state goes back to Ready.
				if (manager.Timer.CheckTimerState("finished_wait"))
				{
					if (payLines.WinCount != 0) 
					{
						DoWin();
						StartSlotAnimationByMap(false);
						slotState = SlotMachineState.Animation;
						// Check for spezial win
						winalert = payLines.WinAlert || payLines.ScatterWin;
						// A special win shakes the reels, plays the alert sound and arms a 1800 ms
						// animation_wait timer that holds back the Animation state.
						if (winalert)
						{
							Shaking = true;
							manager.SoundManager.PlaySound("winalert", false);
							manager.Timer.StartTimer("animation_wait",
								TimeSpan.FromMilliseconds(1800));
							DoWinAlert();
						}
						if (OnAnimation != null)
						{
							OnAnimation(this, EventArgs.Empty);
						}
					}
					else
					{
						this.DoOnWinLinesAnimationFinished(this, EventArgs.Empty);
					}
				}
			}
			if (slotState == SlotMachineState.Animation)
			{
				// Without an alert this starts on the first Animation frame; with one it waits for
				// animation_wait.
				if (!winalert || (manager.Timer.CheckTimerState("animation_wait")))
				{
					if (!animationStarted) // and winalert finished
					{
						Shaking = false;
						// Particles are loaded only when WinAlert is set, and winalert without
						// ScatterWin implies WinAlert, so they start only once their content has
						// been loaded.
						if (winalert && !payLines.ScatterWin)
						{
							coins.Start();
							glows.Start();
							fireworks.StartWin();
						}
						// A win alert with more than one win plays the symbol animations that
						// StartSlotAnimationByMap skipped when it was called without force.
						if ((payLines.WinAlert) && (payLines.WinCount > 1))
						{
							// Play the Wildmove winalert animations
							StartSlotAnimationByMap(true);
						}
						// animationStarted keeps this block from running more than once per win;
						// canstop then lets callers stop the playback.
						winLines.PlayAnimation(feature, payLines.WinCount > 1);
						animationStarted = true;
						DoOnStartWinning();
						canstop = true;
					}
				}
			}
			base.Update(gameTime);
		}

		/// <summary>
		/// Order matters: the board and header go first, then the black reel backs while shaking,
		/// the stencil window, the clipped reel layer, the magic line, the symbols on top, scatter
		/// reels, win lines and the animation overlay.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			SpriteBatchExtension.Begin(spriteBatch);
			try
			{
				spriteBatch.Draw(gameBoard, manager.ScreenRect, FadeColor);
			}
			finally
			{
				spriteBatch.End();
			}
			//
			// Draw Header
			//
			header.Draw(spriteBatch);
			// Mask
			if (Shaking)
			{
				// While shaking, each reel column gets a black back 564 pixels high so the moving
				// symbols do not show the board behind them.
				SpriteBatchExtension.Begin(spriteBatch);
				try
				{
					for (int i = 0; i < slotLines.Count; i++)
					{
						Rectangle recback = new Rectangle(slotLines[i].SlotX, slotLines[i].SlotY(0), ReelInfo.Width, 564);
						spriteBatch.Draw(textureBlank, recback, Color.Black);
					}
				}
				finally
				{
					spriteBatch.End();
				}
			}

			// The stencil state writes reference 1 wherever this quad covers, whatever its colour,
			// so this marks the reel window without drawing anything visible.
			SpriteBatchExtension.Begin(spriteBatch, SpriteSortMode.Deferred, null, null, stencilMask, null);
			try
			{
				// The window runs from the left edge of the first reel to the right edge of the
				// last reel, scaled width included, and is 564 pixels high.
				Rectangle winRect = new Rectangle(slotLines[0].SlotX, slotLines[0].SlotY(0),
					slotLines[Reels - 1].SlotX + ReelInfo.ScaledWidth -
					slotLines[0].SlotX, 564);
				spriteBatch.Draw(textureBlank, winRect, Color.Transparent);
			}
			finally
			{
				spriteBatch.End();
			}


			//
			// Draw all SlotLines as base, for the Background of the holder
			//
			SpriteBatchExtension.Begin(spriteBatch, SpriteSortMode.Deferred, null, null, stencilTexture, null);
			try
			{
				// With the LessEqual test against reference 1, only pixels where the stencil holds
				// 1 or more pass, so reels and symbol animations are clipped to the window marked
				// above.
				foreach (SlotLine subslot in slotLines)
				{
					subslot.DrawEx(spriteBatch, false);
				}
				slotAnimations.Draw(spriteBatch);
			}
			finally
			{
				spriteBatch.End();
			}
			//
			// draws the magicline from out to in
			//
			SpriteBatchExtension.Begin(spriteBatch);
			try
			{
				// Drawn at a fixed screen position, between the clipped reel layer and the
				// unclipped symbol pass.
				spriteBatch.Draw(magicLine, new Vector2(120, 243), FadeColor);
			}
			finally
			{
				spriteBatch.End();
			}
			//
			// Drawing the Symbols after the Scatter stuff..
			//
			SpriteBatchExtension.Begin(spriteBatch);
			try
			{
				// Second pass with the flag set, drawn outside the stencil so these symbols are
				// not clipped.
				foreach (SlotLine subslot in slotLines)
				{
					subslot.DrawEx(spriteBatch, true);
				}
			}
			finally
			{
				spriteBatch.End();
			}

			foreach (SlotLine subslot in slotLines)
			{
				subslot.DrawScatterReel(spriteBatch);
			}
			//
			// Draw Light of Winlines (if any Symbols are hit)
			//
			if (winLines.Visible)
			{
				winLines.Draw(spriteBatch);
			}
			//
			// Draw The Animation Objects
			//
			slotAnimations.DrawOverlay(spriteBatch);
		}

		public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
		{
			base.HandleInput(touchState, gestures);
		}

		public override void FadeInTransition(TimeSpan time)
		{
			foreach (SlotLine slot in slotLines)
			{
				slot.FadeInTransition(time);
			}
			header.Visible = true;
			base.FadeInTransition(time);
		}

		public override void FadeOutTransition(TimeSpan time)
		{
			header.Visible = false;
			foreach (SlotLine slot in slotLines)
			{
				slot.FadeOutTransition(time);
			}
			base.FadeOutTransition(time);
		}
		#endregion

		#region protected methods
		protected override void DoInitWidget()
		{

			base.DoInitWidget();
		}

		/// <summary>
		/// Reels are laid left to right from x 132 with a 12 pixel gap, all at y 65 plus
		/// ReelOffset; reel 2, for example, sits at x 132 + 2 × (Width + 12).
		/// </summary>
		protected void InitLines()
		{
			int startx = 132;
			for (int l = 0; l < Reels; l++)
			{
				int starty = 65;
				SlotLine slotLine = new SlotLine(manager, this, l);
				slotLine.Position = new Vector2(startx, starty) + ReelInfo.ReelOffset;
				slotLine.Visible = false;
				slotLine.OnStop += DoOnSlotStop;
				slotLines.Add(slotLine);
				startx += ReelInfo.Width + 12;
			}
		}

		/// <summary>
		/// Does nothing unless loading completed at least once. It then stops playback, unloads the
		/// winanimation content manager and forces a garbage collection.
		/// </summary>
		protected void UnloadWinAnimations()
		{
			if (animationLoaded)
			{
				winLines.StopAnimation();
				this.StopSlotAnimation();
				manager.ContentByName("winanimation").Unload();
				GC.Collect();
			}
		}

		int spins = 0;
		#endregion
		#region public methods
		/// <summary>
		/// Works only from Ready. The outcome, its winnings and the animation map are all settled
		/// here, before StartSlotsSpinning shows it on the reels.
		/// </summary>
		public void Start()
		{
			canstop = false;
			if (slotState == SlotMachineState.Ready)
			{
				payLines.Einsatz = Player.Logic.Einsatz;
				// Counts down in the Spinning state once every reel has stopped.
				waitframes = 3;
				if (!feature)
				{
					stopValues.CopyTo(oldStopValues);
				}
				// The shift map is taken from the previous matrix, before Generate replaces it.
				stopValues.ShiftWildsMap(ref shiftmap);
				//==
				// Calculate a new random slotmap
				//==
				payLines.Einsatz = Player.Logic.Einsatz;
				// In the base game without CheckRTP the draw repeats for as long as CheckWin
				// returns true for it.
				if (!feature && !PlayerAccount.CheckRTP)
				{
					do
					{
						stopValues.Generate(parSheet, feature);
					} while (payLines.CheckWin(stopValues));
				}
				else if (!feature && FeatureNeeded)
				{
					// When the FeatureNeeded countdown hits zero in the base game, draws repeat
					// until at least three scatters land.
					do
					{
						stopValues.Generate(parSheet, feature);
					} while (stopValues.ScatterCount < 3);
				}
				else
				{
					stopValues.Generate(parSheet, feature);
				}
				scatterCount = stopValues.ScatterCount;
				wildcount = stopValues.WildCount;
				// Winnings are priced on a copy, so the wild transform and shift below do not
				// change the matrix that the reels spin to.
				SlotMatrix newStopValues = new SlotMatrix();
				stopValues.CopyTo(newStopValues);

				// The wild transform is applied only with fewer than two scatters, and in the
				// feature only after more than one free game has been played.
				if (newStopValues.ScatterCount < 2)
				{
					if ((Feature && Player.Logic.FreispieleGespielt > 1) || (!Feature))
					{
						newStopValues.WildTransform();
					}
				}

				if (Feature && Player.Logic.FreispieleGespielt > 0)
				{
					// Wilds shift by the map taken before the new draw, and this happens only
					// after the first free game (the count goes up below), so every respin pays
					// the walk that the reels show (StartSlotsSpinning, through shiftmap).
					newStopValues.ShiftWildsByMap(shiftmap);
					payLines.CalculateWinning(newStopValues);
				}
				else
				{
					payLines.CalculateWinning(newStopValues);
				}
				// In the feature each spin adds to the running total; a base game spin replaces
				// it.
				if (feature)
				{
					totalWin += payLines.CalcTotalWin();
				}
				else
				{
					totalWin = payLines.CalcTotalWin();
				}
				payLines.ToSlotMap(ref animationMap, feature);
				slotState = SlotMachineState.Starting;
				animationStarted = false;
				stopped = false;
				reelrunstopped = false;
				// Respin still holds the value from the previous stop; a respin neither uses up a
				// free game nor updates the player's free game count.
				if (feature && !Respin)
				{
					FreeGames--;
				}
				if (!Respin)
				{
					Player.ActionUpdateFreispiele();
				}
				//
				// set the headertype for animation
				//
				if (feature)
				{
					this.header.HeaderType = Respin ? Objects.ReelHeaderType.Respin : Objects.ReelHeaderType.Feature;
				}
				else
				{
					this.header.HeaderType = Objects.ReelHeaderType.Scatter;
				}
			}
		}

		/// <summary>
		/// Works only once per spin while reels run: every reel is told to stop, the reel run music
		/// ends and the stop sound plays.
		/// </summary>
		public void Stop()
		{
			if (slotState == SlotMachineState.Spinning)
			{
				if (!stopped)
				{
					foreach (SlotLine sl in slotLines)
					{
						sl.Stop();
					}
					stopped = true;
					StopReelRunSound();
					manager.SoundManager.PlaySound("reelstop", false);
				}
			}
		}

		/// <summary>
		/// Each reel starts ReelStartOffset frames after the previous one, from a base of 2.
		/// </summary>
		protected void StartSlotsSpinning()
		{
			int starttime = 2; // constant offset
			Objects.WildMoveAnimation.SoundTriggered = false;
			for (int l = 0; l < SlotLines.Count; l++)
			{
				// A reel shifts its wilds only in the feature. It is also told its own index when
				// the next reel shifts, and -1 otherwise.
				slotLines[l].Spin(stopValues, starttime, shiftmap[l] && Feature, ((l + 1) < Reels) && shiftmap[l + 1] ? l : -1);
				if (l < slotLines.Count - 1)
				{
					starttime += ReelInfo.ReelStartOffset; // next slot starts startpoint+2 frames later..
				}
				// In the base game, two or more scatters counted up to the fourth reel delay the
				// last reel by four more offsets: with offset k, the reels start at 2, 2+k, 2+2k,
				// 2+3k and 2+8k instead of 2+4k.
				if ((!feature) && (l == 3) && (stopValues.ScatterCountToLine(l) >= 2))
				{
					starttime += 4 * ReelInfo.ReelStartOffset;
				}
			}
			slotState = SlotMachineState.Spinning;
			// The matrix is transformed only after every reel has received it, so the reels land
			// on the symbols drawn before the transform.
			stopValues.WildTransform();
			PlaySoundReelRun();
		}
		/// <summary>
		///  Starts loading the win animation content in the background, if there is any win
		/// </summary>
		public void LoadSlotAnimations()
		{
			// Marked as started even with no win, so Update goes straight on; only a win queues
			// the worker and raises the in-game loading flag.
			animationLoadingStarted = true;
			if (payLines.WinCount > 0)
			{
				animationLoaded = false;
				animationLoading = true;
				this.manager.InGameLoading = true;
				ThreadPool.QueueUserWorkItem(ThreadLoadContent);
			}
		}

		/// <summary>
		/// Thread to Load the Contents of Animationplayer without blocking the game
		/// </summary>
		/// <param name="stateInfo"></param>
		protected void ThreadLoadContent(object stateInfo)
		{
			// Runs on a thread-pool worker. Particle content is loaded only for a win alert, and
			// animationLoaded and animationLoading are set last so the game loop sees the flags
			// change only after everything is loaded.
			if (payLines.WinAlert)
			{
				coins.ManualLoadContent(manager.ContentByName("winanimation"));
				glows.ManualLoadContent(manager.ContentByName("winanimation"));
				fireworks.ManualLoadContent(manager.ContentByName("winanimation"));
			}
			aniPlayer.AddFromPayLines(this.payLines, this);
			aniPlayer.StartLoading();
			winLines.StartLoading();
			animationLoaded = true;
			animationLoading = false;
			this.manager.InGameLoading = false;
		}

		/// <summary>
		/// The map includes scatters when more than two landed or the feature is active. A cell is
		/// animated only if its symbol has an animation type, there is more than one win, and
		/// either there is no win alert or force is set.
		/// </summary>
		public void StartSlotAnimationByMap(bool force)
		{
			int[,] animationmap = new int[Reels, ReelInfo.MirrorHeight];
			payLines.ToAnimationMap(ref animationmap, (scatterCount > 2) || feature);
			for (int li = animationmap.GetLowerBound(0); li <= animationmap.GetUpperBound(0); li++)
			{
				for (int sl = animationmap.GetLowerBound(1); sl <= animationmap.GetUpperBound(1); sl++)
				{
					if (animationmap[li, sl] != 0)
					{
						Objects.SlotAnimationType animationType = Objects.AnimationHelper.WinPatternToType(stopValues.GetValues(li, sl),false);
						// The first alternative only lets None cells through, and the inner check
						// then drops them, so a cell animates only in the second case.
						if ((animationType == Objects.SlotAnimationType.None) ||
							((payLines.WinCount > 1) && (!payLines.WinAlert || force)))
						{
							if (animationType != Objects.SlotAnimationType.None)
							{
								// Scatter symbols get the scatter flag, and a map value above 1 is
								// passed on as the last argument.
								slotAnimations.Animate(li, sl, animationType, animationType == Objects.SlotAnimationType.Scatter, animationmap[li, sl] > 1);
								slotLines[li].SetAnimation(sl, true);
							}
						}
					}
				}
			}
			// Enabled is set even when no cell was animated, so StopSlotAnimation will still reset
			// everything.
			slotAnimations.Enabled = true;
			animationEnabled = true;
		}

		/// <summary>
		/// switch the winline FX Light on and of
		/// </summary>
		public void SwitchLightByMap()
		{
			// Each cell's light is on when the pay lines mark it in the map and off otherwise,
			// over all reels and mirror rows.
			int[,] animationmap = new int[Reels, ReelInfo.MirrorHeight];
			payLines.ToAnimationMap(ref animationmap, feature);
			for (int li = animationmap.GetLowerBound(0); li <= animationmap.GetUpperBound(0); li++)
			{
				for (int sl = animationmap.GetLowerBound(1); sl <= animationmap.GetUpperBound(1); sl++)
				{
					slotLines[li].SwitchLight(sl, animationmap[li, sl] != 0);
				}
			}
		}

		public void SwitchLightByLine(PayLine line, bool feature)
		{
			int[,] animationmap = new int[Reels, ReelInfo.MirrorHeight];
			// Same as SwitchLightByMap, but for the cells of one pay line only.
			line.ToAnimationMap(ref animationmap, true, feature);
			for (int li = animationmap.GetLowerBound(0); li <= animationmap.GetUpperBound(0); li++)
			{
				for (int sl = animationmap.GetLowerBound(1); sl <= animationmap.GetUpperBound(1); sl++)
				{
					slotLines[li].SwitchLight(sl, animationmap[li, sl] != 0);
				}
			}
		}

		public void StopWinLineAnimation()
		{
			winLines.StopAnimation();
		}


		/// <summary>
		/// The same win start as the Finished state, without the timer, win alert or OnAnimation
		/// event.
		/// </summary>
		public void StartWinning()
		{
			if (payLines.WinCount != 0)
			{
				DoWin();
				StartSlotAnimationByMap(false);
				slotState = SlotMachineState.Animation;		   
			}
			else
			{
				this.DoOnWinLinesAnimationFinished(this, EventArgs.Empty);
			}

		}

		/// <summary>
		/// Clean-up runs only after StartSlotAnimationByMap enabled animations: every row goes back
		/// to lit and not animated, and the animation and particle content is released.
		/// OnStopWinAnimation is raised either way.
		/// </summary>
		public void StopSlotAnimation()
		{
			if (animationEnabled)
			{
				foreach (SlotLine sl in slotLines)
				{
					for (int i = 0; i < ReelInfo.RowCount; i++)
					{
						sl.SetAnimation(i, false);
						sl.SwitchLight(i, true);
					}
				}
				slotAnimations.Enabled = false;
				slotAnimations.Reset();
				aniPlayer.UnloadAnimations();
				winLines.UnLoadContent();
				coins.Stop();
				glows.Stop();
				fireworks.Stop();
				coins.UnLoadContent();
				glows.UnLoadContent();
				fireworks.UnLoadContent();
				if (OnStopAnimation != null)
				{
					OnStopAnimation(this, EventArgs.Empty);
				}
				animationEnabled = false;
			}
			if (OnStopWinAnimation != null)
			{
				OnStopWinAnimation(this, EventArgs.Empty);
			}
		}

		public void SwitchLight(bool value)
		{
			foreach (SlotLine sl in slotLines)
			{
				for (int i = 0; i < ReelInfo.RowCount; i++)
				{
					sl.SwitchLight(i, value);
				}
			}
		}
		#endregion

		#region public methods Feature
		public void StopWinAnimation()
		{
			UnloadWinAnimations();
		}
		/// <summary>
		/// Ignored in the Finished state, before the win playback has begun.
		/// </summary>
		public void AbortWinAnimation( bool autostart)
		{
			if (slotState != SlotMachineState.Finished)
			{
				winLines.AbortAnimation(autostart);
			}
		}

		/// <summary>
		/// Adds the current pay line total again and puts the machine back to Spinning. Since the
		/// reels are already stopped, the next Update reloads animations and goes on to Finished.
		/// </summary>
		public void Rewin()
		{
			canstop = false;
			totalWin += payLines.CalcTotalWin();
			animationStarted = false;			
			slotState = SlotMachineState.Spinning;
		}
		#endregion

		public void LoadFeatureContent(ContentManager content)
		{
			foreach (SlotLine subslot in slotLines)
			{
				subslot.LoadFeatureContent(content);
			}
		}

		public void UnloadFeatureContent()
		{
			foreach (SlotLine subslot in slotLines)
			{
				subslot.UnloadFeatureContent();
			}
		}


		#region private methods
		/// <summary>
		/// Tests a 4 by 4 pixel box whose top-left corner sits one pixel up and left of the point.
		/// </summary>
		protected bool IntersectWith(Vector2 position, Rectangle bounds)
		{
			Rectangle tmprect = new Rectangle((int)position.X - 1, (int)position.Y - 1, 4, 4);
			return bounds.Intersects(tmprect);
		}

		/// <summary>
		/// The reel run music plays only in the base game; StopReelRunSound stops it in either
		/// case.
		/// </summary>
		protected void PlaySoundReelRun()
		{
			manager.SoundManager.PlaySound("reelstart", false);
			if (!feature)
			{
				manager.SoundManager.PlayMusic(reelrunAsset,false);
			}
		}

		internal void StopReelRunSound()
		{
			manager.SoundManager.StopMusic(reelrunAsset);
		}

		// Events

		protected void DoOnWinLineAnimation(object sender, WinLineEventArgs args)
		{
			DoLineWin(args);
		}
		/// <summary>
		/// The state is set to Ready only after the OnFinished handlers have run.
		/// </summary>
		protected void DoOnWinLinesAnimationFinished(object sender, EventArgs args)
		{
			if (OnFinished != null)
			{
				OnFinished(this, EventArgs.Empty);
			}
			this.slotState = SlotMachineState.Ready;
		}

		protected void DoOnWinLinesAnimationLoopStart(object sender, EventArgs args)
		{
			if (AfterWin != null)
			{
				AfterWin(this, EventArgs.Empty);
			}
		}

		protected void DoWin()
		{
			if (OnWin != null)
			{
				OnWin(this, EventArgs.Empty);
			}
		}

		protected void DoOnStartWinning()
		{
			if (OnStartWinning != null)
			{
				OnStartWinning(this, EventArgs.Empty);
			}
		}

		protected void DoOnSlotStop(object sender, EventArgs args)
		{
		}

		protected void DoLineWin(WinLineEventArgs args)
		{
			if (OnLineWin != null)
			{
				OnLineWin(this, args);
			}
		}

		protected void DoWinAlert()
		{
			if (OnWinAlert != null)
			{
				OnWinAlert(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// stencilMask writes 1 wherever something is drawn; stencilTexture keeps the buffer and
		/// passes where 1 is less than or equal to the stored value.
		/// </summary>
		protected void InitRenderStateObjects()
		{
			stencilMask = new DepthStencilState();
			stencilMask.StencilEnable = true;
			stencilMask.StencilFunction = CompareFunction.Always;
			stencilMask.StencilPass = StencilOperation.Replace;
			stencilMask.ReferenceStencil = 1;

			stencilTexture = new DepthStencilState();
			stencilTexture.StencilEnable = true;
			stencilTexture.StencilPass = StencilOperation.Keep;
			stencilTexture.StencilFunction = CompareFunction.LessEqual;
			stencilTexture.ReferenceStencil = 1;
		}

		/// <summary>
		/// Each state is disposed only if it exists and is still live, then the reference is
		/// cleared so Draw cannot use a disposed state.
		/// </summary>
		protected void ReleaseRenderStateObjects()
		{
			if (stencilMask != null)
				if (!stencilMask.IsDisposed)
					stencilMask.Dispose();
			stencilMask = null;
			if (stencilTexture != null)
				if (!stencilTexture.IsDisposed)
					stencilTexture.Dispose();
			stencilTexture = null;
		}
		#endregion
	}

	/// <summary>
	/// One connector sprite of a win line: which piece to draw, where to draw it and the pay line
	/// it belongs to.
	/// </summary>
	struct WinLineElementInfo
	{
		public WinLineElement Element;
		public Vector2 DrawPosition;
		public int Line;

		public WinLineElementInfo(WinLineElement element, Vector2 drawPosition, int line)
		{
			Element = element;
			DrawPosition = drawPosition;
			Line = line;
		}
	}

	class WinLinesHelper
	{
		/// <summary>
		/// The enum value is used directly as the sprite index in the sheet.
		/// </summary>
		public static Rectangle WinLineElementRect(SpriteSheetRuntime.SpriteSheet sheet, WinLineElement element)
		{
			return sheet.SourceRectangle((int)element);
		}

		/// <summary>
		/// Fills one connector for each reel except the last, joining a line symbol to the one on
		/// the next reel, so infos needs room up to index Reels - 2. The last entry is left
		/// untouched.
		/// </summary>
		public static void CalcDrawPositions(Slotmachine slotmachine, PayLine payline, ref WinLineElementInfo[] infos)
		{
			// Scatter lines have no path across the reels, so nothing is filled.
			if (payline.Scatter)
			{
				return;
			}
			Vector2[] line = new Vector2[Slotmachine.Reels];
			payline.ToIndexMap(ref line);
			for (int l = line.GetLowerBound(0); l <= line.GetUpperBound(0); l++)
			{
				Vector2 element = line[l];
				// X of each index is the reel and Y the row; the connector sits 6 pixels right of
				// the reel's scaled right edge, level with the symbol's top.
				Vector2 elementPos = new Vector2(slotmachine.SlotLines[(int)element.X].SlotX + ReelInfo.ScaledWidth + 6,
					slotmachine.SlotLines[(int)element.X].SlotY((int)element.Y));

				if (l + 1 < Slotmachine.Reels)
				{
					Vector2 nextelement = line[l + 1];
					if (nextelement.Y != element.Y)
					{
						if (nextelement.Y > element.Y)
						{
							// A drop of more than one row uses the long piece, placed one and a
							// half scaled heights lower; rows 0 then 2 give wleLeftLong at y + 1.5
							// × ScaledHeight.
							if (((int)(nextelement.Y - element.Y) > 1))
							{
								Vector2 drawpos = new Vector2(elementPos.X, elementPos.Y + ReelInfo.ScaledHeight + ReelInfo.ScaledHeight / 2);
								infos[l] = new WinLineElementInfo(WinLineElement.wleLeftLong, drawpos, payline.Line);
							}
							else
							{
								// A one-row drop places the short piece one unscaled symbol height
								// below the symbol.
								Vector2 drawpos = new Vector2(elementPos.X, elementPos.Y + ReelInfo.Height);
								infos[l] = new WinLineElementInfo(WinLineElement.wleLeftShort, drawpos, payline.Line);
							}
						}
						else
						{ // next <      
							// Rising more than one row uses the long piece placed half a scaled
							// height above the symbol; a rise of one row draws the short piece at
							// the symbol's own top.
							if (((int)(element.Y - nextelement.Y) > 1))
							{
								Vector2 drawpos = new Vector2(elementPos.X, elementPos.Y - ReelInfo.ScaledHeight / 2);
								infos[l] = new WinLineElementInfo(WinLineElement.wleRightLong, drawpos, payline.Line);
							}
							else
							{
								Vector2 drawpos = new Vector2(elementPos.X, elementPos.Y);
								infos[l] = new WinLineElementInfo(WinLineElement.wleRightShort, drawpos, payline.Line);
							}
						}
					}
					else
					{ // no height difference
						// Same row uses the straight piece at the symbol's vertical middle.
						infos[l] = new WinLineElementInfo(WinLineElement.wleNormal, new Vector2(elementPos.X, elementPos.Y + ReelInfo.ScaledHeight / 2), payline.Line);
					}
				}
			}
		}
	}
}
