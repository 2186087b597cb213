/*
 * Runs one slot-machine game screen as a state machine. Update advances the gameState field each
 * frame, and event handlers from the reels, the ladder gamble, the pay table, the dialogs, the
 * feature splash and the menu move it between states. A spin starts in StartButtonClick and ends
 * in DoOnSlotmachineFinished. That handler either collects the win, waits in Choose for the player
 * to collect or gamble, or passes three or more scatters to CheckBonusGame to start the free-game
 * feature. Feature assets load on a thread-pool worker that sets featureLoaded, which Update
 * polls. An empty balance starts a timed refill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using RENNONEX.Core.AdNetworks.AdMob;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Localization;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Store;
using RENNONEX.Core.Timer;
using RENNONEX.Core.Widgets;
using RENNONEX.Menu;
using RENNONEX.Objects;
using RENNONEX.UI;

using Wizard.Logic;
using Wizard.Objects;
using Wizard.Reels;

namespace Wizard.GameScreens
{
    /// <summary>
    /// Screen widget that creates all of its child widgets in the constructor. It hands them to the
    /// manager in AddedToManager and takes them back in RemovedFromManager.
    /// </summary>
    class GameScreen : Widget
    {
        #region Members

        private Slotmachine slotMachine;
        private Player player;
        private Ladder ladder;
        private MenuButton btnSettings;
        /// <summary>
        /// The phase the screen is in. Update switches on it every frame, and most handlers check
        /// it through GameStateIs before they act.
        /// </summary>
        private GameState gameState  = GameState.Normal;
        /// <summary>
        /// The state to return to when the pay table closes. PayTableButtonClick sets it just
        /// before entering PayTableLoading, and ShowPayTable(false) restores it.
        /// </summary>
        private GameState oldGameState = GameState.Normal;
        private PayTableScreen payTableScreen;
        private SlotGameBar3 playerUI;
        private Notifier playerNotifier;
        private BackgroundLight bkLight;
        private BackgroundLight bkLightWheel;
        private DialogBox dialogbox;
        /// <summary>
        /// True from the moment StartButtonClick places a bet until the round is settled. While it
        /// is true, Update skips auto-start, the out-of-credits check and UpdateButtons, and the
        /// settings button cannot be enabled.
        /// </summary>
        private bool gameStarted = false;
        /// <summary>
        /// The auto-play toggle. Only AutoStartButtonClick flips it, and that method also copies it
        /// into slotMachine.AutoStart.
        /// </summary>
        private bool autoStart = false;
        /// <summary>
        /// PerformCollect sets this while the player widget books a win. Update clears it once
        /// player.CollectingDone reports that the booking has finished, and AbortGewinnbuchung
        /// clears it early when a new action cuts the booking short.
        /// </summary>
        private bool collecting = false;
        /// <summary>
        /// True while free games run. Only CheckBonusGame sets and clears it. While it is true, the
        /// bet, pay table and autostart buttons stay locked.
        /// </summary>
        private bool feature = false;
        /// <summary>
        /// Cleared when StartButtonClick begins a round and set at the end of
        /// DoOnSlotmachineFinished. AutoStartButtonClick arms the AutoStart timer only while it is
        /// true.
        /// </summary>
        private bool slotFinished = true;
        /// <summary>
        /// The worker thread in LoadFeatureContent writes this and Update reads it on the game
        /// thread, so it is volatile. Because it is static, every GameScreen instance shares this
        /// one flag.
        /// </summary>
        private static volatile bool featureLoaded = false;
        private MainMenuDialog menuDialog;
        private FeatureSplash splash;
        
        #endregion

        #region Constructor
        /// <summary>
        /// Creates every child hidden, wires its events to this screen's handlers, and registers
        /// the named timers that Update and AutoStartButtonClick later start and check by name.
        /// </summary>
        public GameScreen(IWidgetManager manager, IWidget parent) : base(manager, parent)
        {
            // The player is created first because slotMachine.Player and the pay table's
            // constructor both use it.
            player = new Player(manager, this);

            slotMachine = new Slotmachine(manager, this);
            slotMachine.Visible = false;
            slotMachine.Player = player;
            // Line wins feed the line-pay display. OnFinished and OnStartWinning drive the state
            // machine, and OnWin only sets the status text.
            slotMachine.OnLineWin += DoOnSlotmachineLineWin;
            slotMachine.OnFinished += DoOnSlotmachineFinished;
            slotMachine.OnWin += DoOnSlotMachineWin;
            slotMachine.AfterWin += DoAfterSlotMachineWin;
            slotMachine.OnStartWinning += DoOnSlotMachineStartWinning;
            slotMachine.OnLineWin += slotMachine_OnLineWin;
            slotMachine.OnWinAlert += slotMachine_OnWinAlert;
            slotMachine.OnStopAnimation += slotMachine_OnStopAnimation;
            slotMachine.OnStopWinAnimation += slotMachine_OnStopWinAnimation;
            slotMachine.OnAnimation += SlotMachine_OnAnimation;

            ladder = new Ladder(manager, this, MultiLanguageSupport.FormatLocalizedTexture("Core/Textures/ladder", "ladder"));
            ladder.Visible = false;
            ladder.OnLoose += DoCardGameLoose;
            ladder.AfterLoose += DoCardGameAfterLoose;
            ladder.OnClickCollect += ladder_OnClickCollect;
            ladder.OnClickGamble += ladder_OnClickGamble;
            
            // The pay table receives player.Logic. BetButtonClick calls UpdatePayTable on it when
            // the bet changes while the pay table is open.
            payTableScreen = new PayTableScreen(manager, this, player.Logic);
            payTableScreen.Visible = false;
            // These two transition events keep the Paytable button drawn pressed for as long as
            // the pay table is fully shown.
            payTableScreen.AfterInTransition += payTableScreen_AfterInTransition;
            payTableScreen.AfterOutTransition += payTableScreen_AfterOutTransition;


            playerUI = new SlotGameBar3(manager, this);
            // Start blinks from the outset, and the idle status message is shown before the first
            // spin.
            playerUI.BlinkButton(SlotGameBarButton.Start, true);
            playerUI.OnButtonClick += playerUI_OnButtonClick;
            playerUI.Visible = false;
            playerUI.StatusText = "";
            playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_gameover");

            playerNotifier = new Notifier(manager, this);
            playerNotifier.Visible = false;

            menuDialog = new MainMenuDialog(manager, this);
            menuDialog.Visible = false;
            menuDialog.OnHide += menuDialog_OnHide;
            menuDialog.OnCloseMenu += menuDialog_OnExitGame;
            menuDialog.OnNewGame += menuDialog_OnNewGame;

            // There are two overlay lights. bkLight dims the screen behind the pay table and the
            // feature splashes, and bkLightWheel dims it behind the ladder and the menu. Both
            // start hidden and are faded in when needed.
            bkLight = new BackgroundLight(manager, this);
            bkLight.Opacity = 0.7f;
            bkLight.Visible = false;

            bkLightWheel = new BackgroundLight(manager, this);
            bkLightWheel.Opacity = 0.85f;
            bkLightWheel.Visible = false;

            dialogbox = new DialogBox(manager, this);
            dialogbox.Visible = false;
            dialogbox.OnSelect += Dialogbox_OnSelect;

            btnSettings = new MenuButton(manager, this, "Menu/btnMenuSettings");
            btnSettings.TopLeft = new Vector2(1332, 8);
            btnSettings.Visible = false;
            btnSettings.OnClick += btnSettings_OnClick;

            splash = new FeatureSplash(manager, this);
            splash.OnShow += Splash_OnShow;
            splash.OnFinished += Splash_OnFinished;

            // Timers are used by name later. Update polls AutoStart before each auto-play spin,
            // and the Refill timer delays the refill after the balance runs out.
            manager.Timer.AddTimer("timer_menu", TimeSpan.FromMilliseconds(600f));
            manager.Timer.AddTimer("AutoStart", TimeSpan.FromMilliseconds(500));
            manager.Timer.AddTimer("Refill", TimeSpan.FromSeconds(0.5f));
            manager.Timer.AddTimer("levelup", TimeSpan.FromMilliseconds(600f));

            StoreManager.OnPurchased += StoreManager_OnPurchased;
        }

        /// <summary>
        /// Takes the number of free games chosen in the feature dialog and passes it to the slot
        /// machine, the player logic total and the game bar, where the played count starts at 0.
        /// </summary>
        private void Dialogbox_OnSelect(object sender, EventArgs e)
        {
            slotMachine.FreeGames = dialogbox.FreeGames;
            player.Logic.FreispieleTotal = slotMachine.FreeGames;
            player.Logic.UpdateFreispiele(slotMachine.FreeGames);
            playerUI.UpdateFreeGames(0, slotMachine.FreeGames, 0);
        }

        /// <summary>
        /// Runs when a splash ends, and the next step depends on which splash it was. After the end
        /// splash, the feature assets are released, any feature win is collected and play returns
        /// to Normal. After the dialog splash, the feature music starts and a silent auto-start
        /// toggle spins the free games. CheckBonusGame turned auto-play off when the feature began,
        /// so this toggle turns it on.
        /// </summary>
        private void Splash_OnFinished(object sender, EventArgs e)
        {
            if (GameStateIs(GameState.FeatureEndSplash))
            {
                // Unloading here also resets featureLoaded, so the next feature waits for a fresh
                // load.
                UnloadFeatureContent();
                // collect win and update player
                if (player.Logic.PunkteGewinn > 0) {
                    CollectButtonClick();
                }
                gameState = GameState.Normal;
                playerUI.BlinkButton(SlotGameBarButton.Start, true);
            } 
            else if (GameStateIs(GameState.FeatureDialogSplash))
            {
                manager.SoundManager.PlaySong("feature_loop", true, 0.4f);
                gameState = GameState.Normal;
                // start Feature
                AutoStartButtonClick(false, true);
            }
        }

        /// <summary>
        /// Runs when a splash appears. The start splash moves the state to FeatureStart, so Update
        /// opens the feature dialog next. The end and dialog splashes set the reel header and fade
        /// bkLight out again.
        /// </summary>
        private void Splash_OnShow(object sender, EventArgs e)
        {
            if (GameStateIs(GameState.FeatureStartSplash))
            {
                gameState = GameState.FeatureStart;
            } 
            else if (GameStateIs(GameState.FeatureEndSplash))
            {
                slotMachine.header.HeaderType = ReelHeaderType.Scatter;
                // Pairs with the GenerateReels call that Update makes when the feature dialog
                // opens.
                slotMachine.RestoreReels();
                bkLight.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
            }
            else if (GameStateIs(GameState.FeatureDialogSplash))
            {
                slotMachine.header.HeaderType = ReelHeaderType.Feature;
                // The feature dialog is ended here, while the dialog splash is on screen.
                dialogbox.EndMessageBox(false);
                bkLight.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
            }
        }

        /// <summary>
        /// During a win animation, a scatter win with auto-play on triggers a silent toggle, which
        /// switches auto-play off because autoStart is true. The Autostart button is then disabled
        /// and the bar layout is refreshed for the animation.
        /// </summary>
        private void SlotMachine_OnAnimation(object sender, EventArgs e)
        {
            if (slotMachine.PayLines.ScatterWin && autoStart)
            {
                AutoStartButtonClick(false, true);
            }
            playerUI.EnableButton(SlotGameBarButton.Autostart, false);
            SwitchButtons();
        }

        private void StoreManager_OnPurchased(object sender, PurchasedEventArgs e)
        {
            
        }

        /// <summary>
        /// The settings button opens the menu. UpdateButtons enables this button only in Normal
        /// with no round running.
        /// </summary>
        private void btnSettings_OnClick(object sender, EventArgs e)
        {
            manager.SoundManager.PlaySound("click", false);
            ShowMenu();
        }

        /// <summary>
        /// Starts the intro music once the screen has faded in, then lets the base class finish the
        /// transition.
        /// </summary>
        protected override void DoAfterInTransition()
        {
            manager.SoundManager.PlayMusic("intro", false);
            base.DoAfterInTransition();
        }


        /// <summary>
        /// Only syncs the player logic into PlayerAccount.Instance. Unlike ExitGame and
        /// DoDeactivated, it does not write to isolated storage or update credits over the network.
        /// </summary>
        public void SaveState()
        {
            player.Logic.SyncToAccount();
        }
        #endregion


        #region Event Handling


        /// <summary>
        /// The ladder's own buttons go through the same methods as the bar's Gamble and Collect
        /// buttons, so both paths share the same state checks.
        /// </summary>
        void ladder_OnClickGamble(object sender, EventArgs e)
        {
            GambleCardsButtonClick();
        }

        void ladder_OnClickCollect(object sender, EventArgs e)
        {
            CollectButtonClick();
        }
         
        void ladder_OnGameOver(object sender, EventArgs e)
        {
            bkLightWheel.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
        }

        void slotMachine_OnStopWinAnimation(object sender, EventArgs e)
        {
        }

        void slotMachine_OnLineWin(object sender, WinLineEventArgs e)
        {
        }

        /// <summary>
        /// When the win animation stops, the game and line win displays on the bar go back to zero.
        /// </summary>
        void slotMachine_OnStopAnimation(object sender, EventArgs e)
        {
            playerUI.UpdateGamePays(0);
            playerUI.UpdateLinePays(0, 0);
        }

        /// <summary>
        /// The steps run in this order. Exiting makes Update only disable controls. The account is
        /// synced from the logic before it is saved and sent, and the game exits last.
        /// </summary>
        private void ExitGame()
        {
            this.gameState = GameState.Exiting;
            DisableControlsFull();
            player.Logic.SyncToAccount();
            PlayerAccount.Instance.SaveToIsolatedStorage();
            PlayerAccount.Instance.Net_UpdateCredits();
            slotMachine.StopWinAnimation();
            manager.Game.Exit();
        }

        protected void payTableScreen_AfterOutTransition(object sender, EventArgs e)
        {
            playerUI.DownButton(SlotGameBarButton.Paytable, false);
        }

        protected void payTableScreen_AfterInTransition(object sender, EventArgs e)
        {
            playerUI.DownButton(SlotGameBarButton.Paytable, true);
        }


        /// <summary>
        /// On a win alert, the bar shows the sum of all current pay lines as the game win.
        /// </summary>
        void slotMachine_OnWinAlert(object sender, EventArgs e)
        {
            playerUI.UpdateGamePays(slotMachine.PayLines.CalcTotalWin());
        }

        /// <summary>
        /// Stops the win animation, then fades the screen out over 500 ms.
        /// </summary>
        private void menu_OnExitGame(object sender, EventArgs e)
        {
            slotMachine.StopWinAnimation();
            ExitWidget(false, true, TimeSpan.FromMilliseconds(500f));
        }

        #endregion



        #region IScreen Members
        public override void Initialize()
        {
            base.Initialize();
        }

        protected override void DoSetFocus()
        {
            base.DoSetFocus();
        }

        /// <summary>
        /// Input is ignored while a feature start or end animation runs. Otherwise the hardware
        /// Back button is handled by the checks below, in order, before the touches go to the base
        /// widget.
        /// </summary>
        public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
            switch (this.gameState)
            {
                case GameState.FeatureStartAnimation:
                case GameState.FeatureEndAnimation:
                    return;

                default:
                    if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                    {
                        // An open pay table takes the Back press by itself.
                        if (payTableScreen.Visible) {
                            ShowPayTable(false);
                            return;
                        }
                        // Back stops auto-play, but not during the feature, where the feature flow
                        // toggles auto-play itself.
                        if (this.autoStart && !this.feature)
                        {
                            AutoStartButtonClick(true, false);
                        }
                        // In Choose, Back collects the win. Collect sets the state to Normal, so
                        // this same press then reaches the settings check. Update disabled
                        // btnSettings while in Choose, and nothing has enabled it again yet, so
                        // the menu does not open on this press.
                        if (GameStateIs(GameState.Choose))
                        {
                            CollectButtonClick();
                        }
                        // During the ladder game, Back asks the ladder to collect and ends the
                        // handling of this press.
                        if (GameStateIs(GameState.GambleCards))
                        {
                            ExitLadderGame();
                            return;
                        }
                        else
                        {
                            // In the menu, Back closes it when the dialog allows that, and
                            // otherwise exits the game. Presses made while the menu is animating
                            // are ignored.
                            if ((this.gameState == GameState.Menu) && !menuDialog.InAnimation)
                            {
                                if (menuDialog.CanClose) {
                                    HideMenu();
                                } else {
                                    ExitGame();
                                }
                            }
                            // Only where the settings button may open it: not during a game.
                            else if (btnSettings.Enabled)
                            {
                                ShowMenu();
                            }
                        }
                    }
                    break;
            }

            // Touches reach the base widget on every frame except during feature animations.
            base.HandleInput(touchState, gestures);
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
        }

        public override void UnLoadContent()
        {
            base.UnLoadContent();
        }

        /// <summary>
        /// The per-frame driver. It checks the account, finishes a pending collect, runs the idle
        /// checks (auto-start and out of credits) and then the state switch. Several states return
        /// early, which skips base.Update for that frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A disabled account freezes the screen: every bar button is disabled and nothing else
            // runs, not even base.Update.
            if (!PlayerAccount.Instance.Enabled)
            {
                DisableControlsFull();
                return;
            }

            // The booking of a collected win has finished. The win is cleared, Net_UpdateCredits
            // is called, and a scatter hit may now start the feature.
            if (this.collecting && player.CollectingDone)
            {
                this.collecting = false;
                player.ActionPunkteGewinn(0);
                PlayerAccount.Instance.Net_UpdateCredits(false);

                CheckBonusGame();

                playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_gameover");
            }

            

            // These idle checks run only between rounds and not while a refill is being booked.
            if (!this.gameStarted)
            {
                if (!GameStateIs(GameState.Refilling))
                {
                    // An auto-play spin starts only once the previous win is booked and the
                    // AutoStart timer that AutoStartButtonClick started has elapsed.
                    if (this.autoStart && player.CollectingDone && manager.Timer.CheckTimer("AutoStart"))
                    {
                        StartButtonClick();
                    }
                    // Out of credits means no pending win and a balance of zero or below the
                    // minimum bet, with no game that auto-play has just started on the last
                    // credits. Auto-play is stopped here on every frame this holds, even
                    // outside Normal state.
                    if (!this.gameStarted && !GameStateIs(GameState.RefillStarted) && player.Logic.PunkteGewinn == 0 &&
                        (player.Logic.PunkteKonto == 0 || player.Logic.PunkteKonto < player.Logic.minBet))
                    {
                        // auto stop
                        if (autoStart) {
                                AutoStartButtonClick(false, false);
                        }
                    }
                    // The same out-of-credits condition starts a refill, but only from Normal. For
                    // example, a PunkteKonto of 20 with minBet 40 and a PunkteGewinn of 0
                    // qualifies. The state becomes RefillStarted, which keeps this block from
                    // firing again, and the Refill timer starts.
                    if (!this.gameStarted && !GameStateIs(GameState.RefillStarted) && player.Logic.PunkteGewinn == 0 &&
                        (player.Logic.PunkteKonto == 0 || player.Logic.PunkteKonto < player.Logic.minBet))
                    {
                        if (gameState == GameState.Normal)
                        {
                            gameState = GameState.RefillStarted;
                            if (autoStart) {
                                AutoStartButtonClick(false, false);
                            }
                            manager.Timer.StartTimer("Refill");
                        }
                    }
                }
                // Button states are recomputed here only while no round is running. During a
                // round, the event handlers set them.
                UpdateButtons();
            }


            switch (this.gameState)
            {
                // In Choose, Collect is enabled only when Ladder.IsLoading is false, Gamble is
                // enabled, and the settings button is disabled.
                case GameState.Choose:
                    playerUI.EnableButton(SlotGameBarButton.Collect, !Ladder.IsLoading);
                    playerUI.EnableButton(SlotGameBarButton.Gamble, true);
                    this.btnSettings.Enabled = false;
                    break;
                // While the ladder runs, its current Punkte are copied into the player's win every
                // frame until the ladder reports GameOver.
                case GameState.GambleCards:
                    DisableControlsFull();
                    if (!ladder.GameOver) {
                        player.ActionPunkteGewinn(ladder.Punkte);
                    }
                    break;
                // Waits until the ladder has loaded, then dims the screen with bkLightWheel and
                // starts the ladder with the whole current PunkteGewinn as the stake.
                case GameState.GambleCardsLoading:
                    DisableControls();
                    if (Ladder.IsLoading) {
                        return;
                    }
                    bkLightWheel.FadeInTransition(TimeSpan.FromMilliseconds(200f));
                    ladder.Start(player.Logic.PunkteGewinn);
                    gameState = GameState.GambleCards;
                    SwitchButtons();
                    break;
                // Waits until the pay table has loaded. ShowPayTable then sets the state to
                // PayTable, so this branch shows it only once.
                case GameState.PayTableLoading:
                    DisableControlsFull();
                    if (PayTableScreen.IsLoading) {
                        return;
                    }
                    ShowPayTable(true);
                    break;
                case GameState.Exiting:
                    DisableControls();
                    break;
                // Waits for the worker thread to set featureLoaded. The splash then starts, and
                // Splash_OnShow moves the state on to FeatureStart.
                case GameState.FeatureStartAnimation:
                    DisableControlsFull();
                    if (!featureLoaded)
                    {
                        return;
                    }
                    splash.Start();
                    bkLight.Opacity = 0.8f;
                    bkLight.FadeInTransition(TimeSpan.FromMilliseconds(300f));
                    gameState = GameState.FeatureStartSplash;
                    break;
                case GameState.FeatureStartSplash:
                    DisableControlsFull();
                    break;
                // When ShowMessageBox returns true, the status is cleared, the reel header is
                // dropped and the feature reels are generated. When it returns false and the
                // dialog can close, the dialog splash starts, and Dialogbox_OnSelect supplies the
                // free-game count.
                case GameState.FeatureStart:
                    if (dialogbox.ShowMessageBox(DialogBoxType.FeatureStart)) {
                        playerUI.StatusText = "";
                        slotMachine.header.HeaderType = ReelHeaderType.None;
                        slotMachine.GenerateReels();
                    } else if (dialogbox.CanClose) {
                        gameState = GameState.FeatureDialogSplash;
                        splash.Start();
                    }
                    break;
                case GameState.FeatureDialogSplash:
                    DisableControlsFull();
                    break;
                // The end dialog is requested with a 3400 ms duration. Once EndMessageBox reports
                // true, the end animation follows.
                case GameState.FeatureEnd:
                    DisableControlsFull();
                    if (dialogbox.ShowMessageBox(DialogBoxType.FeatureEnd, TimeSpan.FromMilliseconds(3400f)))
                    {
                        playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_feature_end");
                    } else if (dialogbox.EndMessageBox(false)) {
                        gameState = GameState.FeatureEndAnimation;
                    }
                    break;
                // This state lasts a single frame. It starts the end splash and moves straight to
                // FeatureEndSplash, where the splash events take over.
                case GameState.FeatureEndAnimation:
                    DisableControlsFull();
                    splash.Start();
                    bkLight.Opacity = 0.8f;
                    bkLight.FadeInTransition(TimeSpan.FromMilliseconds(300f));
                    gameState = GameState.FeatureEndSplash;
                    break;
                case GameState.FeatureEndSplash:
                    DisableControlsFull();
                    break;
                // After the retrigger dialog closes, play returns to Normal and
                // AutoStartButtonClick toggles auto-play silently.
                case GameState.FeatureRetrigger:
                    DisableControlsFull();
                    if (dialogbox.ShowMessageBox(DialogBoxType.FeatureRetrigger, TimeSpan.FromMilliseconds(400f))) {
                        UpdateFreeGamesText();
                    } else if (dialogbox.EndMessageBox(false)) {
                        gameState = GameState.Normal;
                        AutoStartButtonClick(false, true);
                    }
                    break;
                case GameState.OutOfCredits:
                    DisableControlsFull();
                    break;
                // When the Refill timer fires, 2500 is passed to player.ActionRefill and the
                // screen waits in Refilling for the booking to finish.
                case GameState.RefillStarted:
                    if (!manager.Timer.CheckTimer("Refill")) {
                        return;
                    }
                    player.ActionRefill(2500);
                    gameState = GameState.Refilling;
                    manager.SoundManager.PlaySound("cash", false);
                    break;
                // Once the refill booking is done, play resumes. Trial accounts are shown an AdMob
                // interstitial at this point.
                case GameState.Refilling:
                    DisableControlsFull();
                    if (player.CollectingDone) {
                        gameState = GameState.Normal;
                        playerUI.BlinkButton(SlotGameBarButton.Start, true);
                        if (PlayerAccount.Instance.Trial)
                        {
                            AdMobInterstitial.ShowAd();
                        }
                    }
                    break;
                // Polls menuDialog.IsLoading and shows the menu once it is false.
                // menuDialog_OnHide later returns the state to Normal.
                case GameState.MenuLoading:
                    DisableControlsFull();
                    if (!menuDialog.IsLoading) {
                        bkLightWheel.FadeInTransition(TimeSpan.FromMilliseconds(200f));
                        menuDialog.Show();
                        gameState = GameState.Menu;
                    }
                    break;
                case GameState.Menu:
                    DisableControlsFull();
                    break;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Recomputes every bar button from the current state. payTableButtonsEnabled is the shared
        /// precondition: no booking is running, the pay table is neither in transition nor loading,
        /// and the player can play. Start also stays enabled during a win animation, where
        /// StartButtonClick aborts that animation.
        /// </summary>
        protected void UpdateButtons()
        {
            var payTableButtonsEnabled = player.CollectingDone && !payTableScreen.InTransition && player.CanPlay && !GameStateIs(GameState.PayTableLoading);
            playerUI.EnableButton(
                SlotGameBarButton.Start, 
                (player.CanPlay && payTableButtonsEnabled && !this.autoStart && !GameStateIs(GameState.FeatureStart)) || 
                    slotMachine.SlotState == SlotMachineState.Animation
            );
            // Skip copies Start. SwitchButtons puts either Skip or Start in the bar's list, never
            // both.
            playerUI.EnableButton(SlotGameBarButton.Skip, playerUI.ButtonIsEnabled(SlotGameBarButton.Start));
            // Betting needs a positive PunkteKonto and room to change the bet, and it is blocked
            // under auto-play, in the feature and in Choose.
            playerUI.EnableButton(SlotGameBarButton.BetInc, payTableButtonsEnabled && (player.Logic.PunkteKonto > 0) && !this.autoStart && player.Logic.CanIncBet() && !feature && !GameStateIs(GameState.Choose));
            playerUI.EnableButton(SlotGameBarButton.BetDec, payTableButtonsEnabled && (player.Logic.PunkteKonto > 0) && !this.autoStart && player.Logic.CanDecBet() && !feature && !GameStateIs(GameState.Choose));
            playerUI.EnableButton(SlotGameBarButton.Paytable, payTableButtonsEnabled && !this.autoStart && !payTableScreen.InTransition && !feature && !GameStateIs(GameState.Choose));
            playerUI.EnableButton(SlotGameBarButton.Autostart, !feature);
            playerUI.EnableButton(SlotGameBarButton.Gamble, GameStateIs(GameState.Choose));
            playerUI.EnableButton(SlotGameBarButton.MoreInfo, GameStateIs(GameState.PayTable));
            this.btnSettings.Enabled = (!gameStarted && payTableButtonsEnabled && !feature && GameStateIs(GameState.Normal));
            // This runs last, so Autostart stays disabled while a booking runs or the feature is
            // active, even though an earlier line enabled it.
            if (!player.CollectingDone || feature) {
                playerUI.EnableButton(SlotGameBarButton.Autostart, false);
            }
        }
        /// <summary>
        /// Leaves Autostart and Skip in whatever state they had. DisableControlsFull also disables
        /// those two.
        /// </summary>
        protected void DisableControls()
        {
            playerUI.EnableButton(SlotGameBarButton.Start, false);
            playerUI.EnableButton(SlotGameBarButton.BetInc, false);
            playerUI.EnableButton(SlotGameBarButton.BetDec, false);
            playerUI.EnableButton(SlotGameBarButton.Gamble, false);
            playerUI.EnableButton(SlotGameBarButton.Paytable, false);
            playerUI.EnableButton(SlotGameBarButton.Collect, false);
        }

        protected void DisableControlsFull()
        {
            playerUI.EnableButton(SlotGameBarButton.Start, false);
            playerUI.EnableButton(SlotGameBarButton.BetInc, false);
            playerUI.EnableButton(SlotGameBarButton.BetDec, false);
            playerUI.EnableButton(SlotGameBarButton.Gamble, false);
            playerUI.EnableButton(SlotGameBarButton.Paytable, false);
            playerUI.EnableButton(SlotGameBarButton.Collect, false);
            playerUI.EnableButton(SlotGameBarButton.Autostart, false);
            playerUI.EnableButton(SlotGameBarButton.Skip, false);
        }

        /// <summary>
        /// Does nothing while the pay table is still in transition. Opening sets the state to
        /// PayTable, and closing restores the oldGameState that PayTableButtonClick saved. The
        /// Paytable button is then drawn pressed or released to match.
        /// </summary>
        protected void ShowPayTable(bool value)
        {
            if (payTableScreen.InTransition) {
                return;
            }
            if (value) {
                playerUI.StatusText = "";
                gameState = GameState.PayTable;
                SwitchButtons();
                payTableScreen.ShowPayTable();
                bkLight.Opacity = 0.7f;
                bkLight.FadeInTransition(TimeSpan.FromMilliseconds(200f));
            } else {
                playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_gameover");
                payTableScreen.HidePaytable();
                gameState = oldGameState;
                SwitchButtons();
                bkLight.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
            }
            playerUI.DownButton(SlotGameBarButton.Paytable, value);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }
        #endregion

        #region IWidget Members
        /// <summary>
        /// Registers every child with the manager before the screen itself. The slot machine's
        /// Glows, Coins and Fireworks are separate widgets and are added here as well.
        /// </summary>
        public override void AddedToManager()
        {
            manager.AddWidget(slotMachine);
            manager.AddWidget(bkLight);
            manager.AddWidget(payTableScreen);
            manager.AddWidget(player);
            manager.AddWidget(dialogbox);
            manager.AddWidget(splash);
            manager.AddWidget(playerUI);
            manager.AddWidget(slotMachine.Glows);
            manager.AddWidget(slotMachine.Coins);
            manager.AddWidget(slotMachine.Fireworks);
            manager.AddWidget(btnSettings);
            manager.AddWidget(bkLightWheel);
            manager.AddWidget(ladder);
            manager.AddWidget(playerNotifier);
            manager.AddWidget(menuDialog);
            base.AddedToManager();
        }

        /// <summary>
        /// Removes the same fifteen widgets that AddedToManager added, in a different order.
        /// </summary>
        public override void RemovedFromManager()
        {
            manager.RemoveWidget(this.btnSettings);
            manager.RemoveWidget(this.ladder);
            manager.RemoveWidget(this.slotMachine.Glows);
            manager.RemoveWidget(this.slotMachine.Coins);
            manager.RemoveWidget(this.slotMachine.Fireworks);
            manager.RemoveWidget(this.bkLightWheel);
            manager.RemoveWidget(this.bkLight);
            manager.RemoveWidget(this.slotMachine);
            manager.RemoveWidget(this.player);
            manager.RemoveWidget(this.payTableScreen);
            manager.RemoveWidget(this.dialogbox);
            manager.RemoveWidget(this.playerUI);
            manager.RemoveWidget(this.playerNotifier);
            manager.RemoveWidget(this.menuDialog);
            manager.RemoveWidget(this.splash);
            base.RemovedFromManager();
        }

        /// <summary>
        /// Loads the account into the player logic. player.PlayerUI is assigned before
        /// ActionUpdateEinsatz runs.
        /// </summary>
        protected override void DoInitWidget()
        {
            base.DoInitWidget();
            player.Logic.SyncWithAccount();
            player.PlayerUI = playerUI;
            player.ActionUpdateEinsatz();
        }

        /// <summary>
        /// Only the slot machine, player, bar and settings button fade with the screen. The
        /// overlays are not faded here.
        /// </summary>
        public override void FadeInTransition(TimeSpan time)
        {
            slotMachine.FadeInTransition(time);
            player.FadeInTransition(time);
            playerUI.FadeInTransition(time);
            btnSettings.FadeInTransition(time);
            base.FadeInTransition(time);
        }

        public override void FadeOutTransition(TimeSpan time)
        {
            slotMachine.FadeOutTransition(time);
            player.FadeOutTransition(time);
            playerUI.FadeOutTransition(time);
            btnSettings.FadeOutTransition(time);
            base.FadeOutTransition(time);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Chooses which buttons the bar shows for the current state and sets their blinking. In
        /// Normal, GambleCards and FeatureStartAnimation, the first button is Skip while reels
        /// start, spin or animate (or in the feature), once booking is done. Under auto-play it
        /// reverts to Start unless a win animation plays, and in FeatureStartAnimation it is always
        /// Start. Example: auto-play on with the reels Spinning shows Start.
        /// </summary>
        protected void SwitchButtons()
        {
            switch (this.gameState)
            {
                case GameState.Normal:
                case GameState.GambleCards:
                case GameState.FeatureStartAnimation:
                    bool startButtonDown = (player.CollectingDone && ((this.slotMachine.SlotState == SlotMachineState.Spinning) || (slotMachine.SlotState == SlotMachineState.Starting) || (slotMachine.SlotState == SlotMachineState.Animation) || feature));
                    if (startButtonDown)
                    {
                        startButtonDown = (!this.autoStart || (this.slotMachine.SlotState == SlotMachineState.Animation)) && !GameStateIs(GameState.FeatureStartAnimation);
                    }
                    playerUI.SwitchButton(new SlotGameBarButton[] 
                        { 
                            startButtonDown ? SlotGameBarButton.Skip : SlotGameBarButton.Start, 
                            SlotGameBarButton.BetInc, 
                            SlotGameBarButton.BetDec, 
                            SlotGameBarButton.Paytable, 
                            this.autoStart && !feature? SlotGameBarButton.Stop : SlotGameBarButton.Autostart
                        });
                    break;
                case GameState.Choose:
                    playerUI.SwitchButton(new SlotGameBarButton[] {
                        SlotGameBarButton.Collect,
                        SlotGameBarButton.Gamble,
                        SlotGameBarButton.BetInc, 
                        SlotGameBarButton.BetDec, 
                        SlotGameBarButton.Paytable });
                    break;
                case GameState.PayTable:
                    playerUI.SwitchButton(new SlotGameBarButton[] { SlotGameBarButton.BetInc, SlotGameBarButton.BetDec, SlotGameBarButton.Paytable, SlotGameBarButton.MoreInfo, this.autoStart ? SlotGameBarButton.Stop : SlotGameBarButton.Autostart });
                    break;
            }
            // Blinking is only switched on here. Nothing here switches it off for other states.
            switch (this.gameState)
            {
                case GameState.Choose:
                    playerUI.BlinkButton(SlotGameBarButton.Collect, true);
                    playerUI.BlinkButton(SlotGameBarButton.Gamble, true);
                    break;
                case GameState.GambleCards:
                    playerUI.BlinkButton(SlotGameBarButton.Collect, true);
                    playerUI.BlinkButton(SlotGameBarButton.Gamble, true);
                    break;
            }
        }

        protected bool GameStateIs(GameState state)
        {
            return (this.gameState == state);
        }

        protected void AbortWinAnimation()
        {
            playerUI.AbortAnimation();
            slotMachine.AbortWinAnimation(this.autoStart);
        }

        protected void AbortGewinnbuchung()
        {
            if (this.collecting)
            {
                this.collecting = false;
                player.ActionAbortUpdatePunkteKonto();
            }
        }

        /// <summary>
        /// Start and Skip share this handler, and the slot state decides what it does. In Animation
        /// it aborts the win animation when CanStop allows, in Spinning it stops the reels, and in
        /// Ready it may begin a round. Other slot states do nothing.
        /// </summary>
        protected void StartButtonClick()
        {
            switch (slotMachine.SlotState)
            {
                case SlotMachineState.Animation:
                    if (this.slotMachine.CanStop) {
                        AbortWinAnimation();
                        playerUI.EnableButton(SlotGameBarButton.Start, false);
                    }
                    break;
                case SlotMachineState.Spinning:
                        slotMachine.Stop();
                    break;
                case SlotMachineState.Ready:
                    if (GameStateIs(GameState.PayTable)) {
                        ShowPayTable(false);
                    }

                    // A win booking that is still running is cut short before a new bet is placed.
                    AbortGewinnbuchung();

                    // A new round starts only from Normal with no round running. In any other
                    // case, for example in Choose, only the status text below changes.
                    if (!gameStarted && player.CanPlay && GameStateIs(GameState.Normal))
                    {
                        this.btnSettings.Enabled = false;
                        slotMachine.StopWinAnimation();
                        player.ActionStartGame(feature); // spiel wird gestartet (spieleinsatz wird abgebucht)
                        slotMachine.Start();
                        SwitchButtons();
                        playerUI.EnableButton(SlotGameBarButton.BetInc, false);
                        playerUI.EnableButton(SlotGameBarButton.BetDec, false);
                        playerUI.EnableButton(SlotGameBarButton.Paytable, false);
                        playerUI.EnableButton(SlotGameBarButton.Gamble, false);

                        // From here on, Update stops recomputing buttons and auto-starting until
                        // the round is settled.
                        gameStarted = true;
                        slotFinished = false;
                    }
                    if (slotMachine.Respin) {
                        playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_respin");
                    } else {
                        playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_luck");
                    }
                    UpdateFreeGamesText();
                    break;
            }
        }

        /// <summary>
        /// An unfinished booking is aborted in any state. The bet itself changes only in Normal or
        /// with the pay table open, and an open pay table is refreshed for the new bet.
        /// </summary>
        protected void BetButtonClick(bool increase)
        {
            AbortGewinnbuchung();

            if (GameStateIs(GameState.Normal) || GameStateIs(GameState.PayTable)) {
                player.ActionBetUpdate(increase);
                slotMachine.StopWinAnimation();
                manager.SoundManager.PlaySoundNew("changebet");
                slotMachine.PayLines.Reset();
            }

            if (GameStateIs(GameState.PayTable))
            {
                payTableScreen.UpdatePayTable();
            }
        }

        /// <summary>
        /// Closes an open pay table first, then settles the win immediately.
        /// </summary>
        protected void CollectButtonClick()
        {
            if (GameStateIs(GameState.PayTable)) {
                ShowPayTable(false);
            }
            Collect(false);
        }


        /// <summary>
        /// Settles the current win in any state. It stops the Choose waiting music, or takes the
        /// ladder's final Punkte as the win. It then starts the booking and returns to Normal with
        /// no round running. Update finishes the booking later.
        /// </summary>
        protected void Collect(bool delayed)
        {
            switch (this.gameState)
            {
                case GameState.Choose:
                    manager.SoundManager.StopMusic("musicloopwait");
                    break;
                case GameState.GambleCards:
                    player.ActionPunkteGewinn(ladder.Punkte);
                    bkLightWheel.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
                    break;
            }
            PerformCollect();
            gameState = GameState.Normal;
            this.gameStarted = false;
            SwitchButtons();
            playerUI.BlinkButton(SlotGameBarButton.Start, true);
        }

        /// <summary>
        /// Inside the ladder, Gamble pushes the ladder one step. Otherwise it closes the pay table,
        /// stops the win animation and the waiting music, and begins loading the ladder. Update's
        /// GambleCardsLoading case starts the ladder once it has loaded.
        /// </summary>
        protected void GambleCardsButtonClick()
        {
            if (GameStateIs(GameState.GambleCards)) {
                ladder.Push();
                return;
            }
            if (GameStateIs(GameState.PayTable)) {
                ShowPayTable(false);
            }
            slotMachine.StopWinAnimation();
            manager.SoundManager.StopMusic("musicloopwait");
            DisableControls();
            gameState = GameState.GambleCardsLoading;
            ladder.BeginLoading();
        }


        /// <summary>
        /// Toggles auto-play. showmessage shows a notifier and silent suppresses the sounds.
        /// Turning it on between spins arms the AutoStart timer, and outside the feature it
        /// collects any pending win first. Callers from the state machine pass silent = true and
        /// rely on the toggle's direction: CheckBonusGame turns it off as the feature starts and
        /// Splash_OnFinished turns it on again.
        /// </summary>
        protected void AutoStartButtonClick(bool showmessage, bool silent)
        {
            this.autoStart = !this.autoStart;

            playerUI.DownButton(SlotGameBarButton.Autostart, this.autoStart);
            if (autoStart) {
                if (GameStateIs(GameState.PayTable)) {
                    ShowPayTable(false);
                }
                if (!silent) {
                    manager.SoundManager.PlaySound("buttonAutoPlayOn", false);
                }
                if (slotFinished) {
                    manager.Timer.StartTimer("AutoStart");
                    if (player.Logic.PunkteGewinn > 0 && !feature) {
                        CollectButtonClick();
                    }
                }
            } else {
                if (!silent) {
                    manager.SoundManager.PlaySound("buttonAutoPlayOff", false);
                }
                // If a round is still running, the bar is switched back to Autostart in
                // DoOnSlotmachineFinished when the round ends.
                if (!gameStarted) {
                    playerUI.SwitchButton(SlotGameBarButton.Stop, false);
                    playerUI.SwitchButton(SlotGameBarButton.Autostart, true);
                }
            }
            this.slotMachine.AutoStart = this.autoStart;
            // In the feature, the Stop and Autostart bar buttons and the notifier are left as they
            // are.
            if (feature) {
                return;
            }
            if (autoStart) {
                playerUI.SwitchButton(SlotGameBarButton.Autostart, false);
                playerUI.SwitchButton(SlotGameBarButton.Stop, true);
                playerUI.DownButton(SlotGameBarButton.Stop, true);
                playerUI.EnableButton(SlotGameBarButton.Stop, true);
            } else {
                if (gameStarted) {
                    playerUI.EnableButton(SlotGameBarButton.Stop, false);
                }
            }
            if (showmessage) {
                playerNotifier.Show(MultiLanguageSupport.GetLocalizedString(autoStart ? "autostart_on" : "autostart_off"), TimeSpan.FromMilliseconds(1000f));
            }
        }

        /// <summary>
        /// Opening goes through PayTableLoading and saves the current state to restore on close. In
        /// the else branch the state is PayTable, so ShowPayTable receives false and closes it.
        /// </summary>
        protected void PayTableButtonClick(object sender, EventArgs e)
        {
            manager.SoundManager.PlaySoundNew("click");
            if (!GameStateIs(GameState.PayTable)) {
                slotMachine.StopWinAnimation();
                oldGameState = gameState;
                gameState = GameState.PayTableLoading;
                payTableScreen.StartLoading();
            } else {
                ShowPayTable(!GameStateIs(GameState.PayTable));
            }
        }

        /// <summary>
        /// The single entry point for bar buttons. Paired buttons (Start and Skip, Autostart and
        /// Stop) share a handler that decides by state.
        /// </summary>
        void playerUI_OnButtonClick(object sender, SlotGameBarEventArgs e)
        {
            switch (e.Button)
            {
                case SlotGameBarButton.Start:
                case SlotGameBarButton.Skip:
                    StartButtonClick();
                    break;
                case SlotGameBarButton.BetInc:
                    BetButtonClick(true);
                    break;
                case SlotGameBarButton.BetDec:
                    BetButtonClick(false);
                    break;
                case SlotGameBarButton.Collect:
                    CollectButtonClick();
                    break;
                case SlotGameBarButton.Gamble:
                    GambleCardsButtonClick();
                    break;
                case SlotGameBarButton.Paytable:
                    PayTableButtonClick(this, EventArgs.Empty);
                    break;
                case SlotGameBarButton.Autostart:
                case SlotGameBarButton.Stop:
                    AutoStartButtonClick(true, false);
                    break;
                case SlotGameBarButton.MoreInfo:
                    payTableScreen.MoveToNextPage();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Shows the number and payout of the line that just won.
        /// </summary>
        protected void DoOnSlotmachineLineWin(object sender, WinLineEventArgs args)
        {
            playerUI.UpdateLinePays(args.Line.Line, args.Line.LinePayout);
        }

        /// <summary>
        /// When a win starts animating, the total of all lines goes to the player together with a
        /// duration from WinLineHelper.WinAnimationDuration. In Normal, Start and Skip are enabled
        /// so the animation can be skipped.
        /// </summary>
        protected void DoOnSlotMachineStartWinning(object sender, EventArgs args)
        {
            int totalWin = slotMachine.PayLines.CalcTotalWin();
            player.ActionPunkteGewinn(totalWin, WinLineHelper.WinAnimationDuration(slotMachine.PayLines));
            playerUI.UpdateGamePays(totalWin);

            if (GameStateIs(GameState.Normal)) {
                playerUI.EnableButton(SlotGameBarButton.Start, true);
                playerUI.EnableButton(SlotGameBarButton.Skip, true);
            }
        }


        /// <summary>
        /// Settles a finished spin. Three or more scatters outside the feature go to
        /// CheckBonusGame. In the feature, each free game ends its round and CheckBonusGame ends
        /// the feature once none remain. Otherwise, a win is collected at once under auto-play or
        /// above 12000, and anything else enters Choose. For example, 15000 without auto-play is
        /// collected, while 8000 waits in Choose.
        /// </summary>
        protected void DoOnSlotmachineFinished(object sender, EventArgs args)
        {
            if (!autoStart && !feature && GameStateIs(GameState.Normal) && slotMachine.ScatterCount < 1) {
                playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_gameover");
            }
            // ScatterCount > 2 here is the same test as ScatterCount >= 3 in CheckBonusGame, which
            // then sets feature and ends this handler.
            if (!feature && slotMachine.ScatterCount > 2) {
                gameStarted = false;
                CheckBonusGame();
                if (feature) {
                    return;
                }
            } else {
                SwitchButtons();
            }

            switch (gameState)
            {
                case GameState.Normal:
                    if (feature) // only freispiele
                    {
                        gameStarted = false;
                        UpdateButtons();
                        if (!autoStart) {
                            playerUI.BlinkButton(SlotGameBarButton.Start, true);
                        }
                        
                        CheckBonusGame();
                        return;
                    }
                    if (player.Logic.PunkteGewinn > 0)
                    {
                        // Collect resets the state to Normal and clears gameStarted.
                        if (this.autoStart || (player.Logic.PunkteGewinn > 12000)) {
                            gameState = GameState.Normal;
                            Collect(autoStart);
                        } else {
                            manager.SoundManager.PlayMusic("musicloopwait", true);
                            gameState = GameState.Choose;
                            playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_gamble");
                        }
                        SwitchButtons();
                    }
                    else
                    {
                        // With no win, ActionUpdatePunkteKonto is still called before the round is
                        // marked as over.
                        player.ActionUpdatePunkteKonto(false);
                        gameStarted = false;
                        if (!autoStart) {
                            playerUI.BlinkButton(SlotGameBarButton.Start, true);
                        }
                        CheckBonusGame();
                    }
                    // Outside Choose and the feature, the bar's last slot is matched to the
                    // auto-play flag.
                    if (gameState != GameState.Choose && !feature) {
                        playerUI.SwitchButton(SlotGameBarButton.Stop, this.autoStart);
                        playerUI.SwitchButton(SlotGameBarButton.Autostart, !this.autoStart);
                    }
                    break;
                case GameState.Choose:
                case GameState.PayTable:
                    // continue playing buzzer sound
                   manager.SoundManager.PlayMusic("musicloopwait", true);
                    break;
            }
            // Set here so a later AutoStartButtonClick can arm the AutoStart timer.
            slotFinished = true;
        }

        /// <summary>
        /// Three or more scatters show the feature status, and any other win shows the normal win
        /// status.
        /// </summary>
        protected void DoOnSlotMachineWin(object sender, EventArgs args)
        {
            if (slotMachine.PayLines.ScatterCount > 2) {
                playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_feature");
            } else {
                playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_win");
            }
        }

        protected void DoAfterSlotMachineWin(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// On a ladder loss, the win is zeroed and the stake display is refreshed. The state change
        /// waits for AfterLoose.
        /// </summary>
        protected void DoCardGameLoose(object sender, EventArgs args)
        {
            player.ActionPunkteGewinn(0);
            player.ActionUpdateEinsatz();
            playerUI.StatusText = MultiLanguageSupport.GetLocalizedString("status_gameover");
        }

        /// <summary>
        /// After the loss, the ladder is stopped and play returns to Normal with no round running
        /// and Start blinking.
        /// </summary>
        protected void DoCardGameAfterLoose(object sender, EventArgs args)
        {
            ladder.Stop();
            this.gameStarted = false;
            this.gameState = GameState.Normal;
            SwitchButtons();
            playerUI.BlinkButton(SlotGameBarButton.Start, true);
            bkLightWheel.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
        }

        /// <summary>
        /// The ladder handles its own collect from here.
        /// </summary>
        protected void ExitLadderGame()
        {
            ladder.Collect();
        }


        

        /// <summary>
        /// Starts the win booking. Update finishes it when player.CollectingDone turns true, and
        /// AbortGewinnbuchung can cut it short.
        /// </summary>
        protected void PerformCollect()
        {
            manager.SoundManager.PlaySound("collect2", false);
            player.ActionUpdatePunkteKonto(false);
            this.collecting = true;
        }

        protected bool CheckMenu()
        {
            return false;
        }

        /// <summary>
        /// Reloads the balance from the account, and Start blinks in Normal when the balance is
        /// positive.
        /// </summary>
        protected void menu_OnClose(object sender, EventArgs e)
        {
            player.UpdatePunkteKonto(PlayerAccount.Instance.Punktekonto);
            if (GameStateIs(GameState.Normal) && (PlayerAccount.Instance.Punktekonto > 0)) {
                playerUI.BlinkButton(SlotGameBarButton.Start, true);
            }
        }

        /// <summary>
        /// Start-, Endanimation
        /// </summary>
        protected void CheckBonusGame()
        {
            // At feature start, auto-play is switched off silently, the win displays are cleared
            // and the feature content is queued on the thread pool. featureLoaded is reset before
            // the work is queued, so Update's FeatureStartAnimation case waits for this load.
            if (!this.feature && (slotMachine.ScatterCount >= 3))
            {
                if (this.autoStart) {
                    AutoStartButtonClick(false, true);
                }
                this.feature = true;
                featureLoaded = false;
                playerUI.UpdateLinePays(0, 0);
                playerUI.UpdateGamePays(0);
                slotMachine.StopWinAnimation();
                slotMachine.Feature = true;
                AsyncLoadFeatureContent();
                this.gameState = GameState.FeatureStartAnimation;
                SwitchButtons();
                return;
            }
            // The feature ends once no free games remain and no respin is pending. The win goes to
            // the end dialog and the feature song fades out. feature is already false when
            // AutoStartButtonClick runs, so that call also updates the bar's Stop and Autostart
            // buttons.
            if (this.feature && ((slotMachine.FreeGames <= 0) && !slotMachine.Respin))
            {
                slotMachine.StopWinAnimation();
                dialogbox.FeatureGewinn = player.Logic.PunkteGewinn;
                this.gameState = GameState.FeatureEnd;
                this.feature = false;
                playerUI.FreeGames = false;
                slotMachine.Feature = false;
                manager.SoundManager.FadeOutSong(true, false, 0f, TimeSpan.FromMilliseconds(400f));
                manager.SoundManager.PlayMusic("feature_end", false);
                slotMachine.header.HeaderType = ReelHeaderType.Feature;
                AutoStartButtonClick(false, true);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by AsyncLoadFeatureContent. featureLoaded is set
        /// only after every load call has returned, so Update starts the splash only after that.
        /// </summary>
        protected void LoadFeatureContent(object stateInfo)
        {
            ContentManager content = this.manager.ContentByName("feature");
            slotMachine.LoadFeatureContent(content);     
            manager.SoundManager.LoadSong(content, "Games/Wizard/Sounds/Feature/feature_loop");
            manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/Feature/feature_end");
            manager.SoundManager.LoadMusic(content, "Games/Wizard/Sounds/teaser");
            manager.SoundManager.LoadSound(content, "Games/Wizard/Sounds/Feature/nudge");
            splash.ManualLoadContent(content);
            dialogbox.LoadContent(manager.ContentByName("dialog"));

            featureLoaded = true;
        }

        /// <summary>
        /// Releases the feature assets and sounds, unloads the shared feature content manager,
        /// resets featureLoaded and forces a garbage collection.
        /// </summary>
        protected void UnloadFeatureContent()
        {
            splash.UnLoadContent();
            slotMachine.UnloadFeatureContent();
            manager.SoundManager.RemoveSong("feature_loop");
            manager.SoundManager.RemoveMusic("feature_end");
            manager.SoundManager.RemoveMusic("teaser");
            manager.SoundManager.RemoveSound("nudge");
            manager.ContentByName("feature").Unload();
            featureLoaded = false;
            GC.Collect();
        }


        /// <summary>
        /// Returns at once. The game thread learns that loading has finished only through
        /// featureLoaded.
        /// </summary>
        protected void AsyncLoadFeatureContent()
        {
            ThreadPool.QueueUserWorkItem(LoadFeatureContent);
        }
        
        /// <summary>
        /// Shows the played and total free games, and only during the feature.
        /// </summary>
        protected void UpdateFreeGamesText()
        {
            if (feature)
            {
                playerUI.UpdateFreeGames(player.Logic.FreispieleGespielt, player.Logic.FreispieleTotal, 0);
            }
        }

        /// <summary>
        /// Update's MenuLoading case shows the menu once menuDialog.IsLoading is false.
        /// </summary>
        protected void ShowMenu()
        {
            menuDialog.BeginLoading();
            gameState = GameState.MenuLoading;
        }

        /// <summary>
        /// Does nothing if the menu is not visible. The return to Normal happens in
        /// menuDialog_OnHide.
        /// </summary>
        protected void HideMenu()
        {
            if (menuDialog.Visible) {
                bkLightWheel.FadeOutTransition(TimeSpan.FromMilliseconds(200f));
                menuDialog.Hide();
            }
        }

        /// <summary>
        /// Any hide of the menu returns play to Normal and recomputes the buttons.
        /// </summary>
        void menuDialog_OnHide(object sender, EventArgs e)
        {
            gameState = GameState.Normal;
            UpdateButtons();
        }

        void menuDialog_OnExitGame(object sender, EventArgs e)
        {
            HideMenu();
            ExitGame();
        }

        /// <summary>
        /// A new game sets the balance to 0. With no pending win, Update's out-of-credits check
        /// then begins a refill.
        /// </summary>
        void menuDialog_OnNewGame(object sender, EventArgs e)
        {
            player.UpdatePunkteKonto(0);
            HideMenu();
        }

        /// <summary>
        /// Opens the menu when the account reports that an internet connection is needed.
        /// </summary>
        protected void CheckTrialExpired()
        {
            if (PlayerAccount.Instance.InternetIsNeeded)
            {
                ShowMenu();
            }
        }

        public void DoActivated()
        {
            CheckTrialExpired();
        }

        /// <summary>
        /// Saves the same way ExitGame does, then forces a full garbage collection and waits for
        /// pending finalizers.
        /// </summary>
        public void DoDeactivated()
        {
            player.Logic.SyncToAccount();
            PlayerAccount.Instance.SaveToIsolatedStorage();
            PlayerAccount.Instance.Net_UpdateCredits();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion
    }
}
