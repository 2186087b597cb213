/*
 * Runs the slot game. The constructor wires the widget manager's loading events, and Initialize
 * registers content groups and creates a hidden game screen under a fading loading screen. The
 * loading callbacks log the player in and fade the game screen in, and Update then closes the
 * loading screen once it can close, unloads its content and focuses the game screen. When the
 * loading screen finishes leaving, a trial player sees an interstitial at once if the store is
 * ready; otherwise _showAd defers the ad to StoreManager_OnInitialized. Draw renders either
 * straight to the back buffer or through an offscreen render target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Store;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Widgets;
using RENNONEX.Menu;
using Wizard.GameScreens;
using RENNONEX.Core.Localization;

namespace Egypt
{
    public class SlotmachineGame : Game
    {
        //Graphics

        private GraphicsDeviceManager graphics;
        /// <summary>
        /// Shared by every screen and by sound loading. It is created in the constructor and added
        /// as a game component in Initialize, so base.Initialize sets it up as well.
        /// </summary>
        private IWidgetManager widgetManager;

        /// <summary>
        /// Only created in LoadContent when _useRenderTarget is set; Draw renders the scene into it
        /// and then draws it to the screen.
        /// </summary>
        internal RenderTarget2D _renderTarget;

        //Toggle between rendering to the screen, or rendering to a render target.
        //If rendering to the final screen, we will need to clear the whole
        //screen each frame, regardless of scene size.
        private bool _useRenderTarget;

        SpriteBatch spriteBatch;

        /// <summary>
        /// Set to null once Update has closed it, which keeps the close step from running again.
        /// </summary>
        private LoadingScreen loadingScreen;

        GameScreen gamescreen;

        /// <summary>
        /// Set when the loading screen leaves before the store is ready, so
        /// StoreManager_OnInitialized knows a trial player is still owed an ad.
        /// </summary>
        bool _showAd = false;
        public SlotmachineGame()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            // Matches the depth format of the render target built in LoadContent.
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            graphics.IsFullScreen = true;

            Content.RootDirectory = "Content";

            // While the app is inactive, the game loop sleeps one second between frames instead of
            // running at full rate.
            InactiveSleepTime = TimeSpan.FromSeconds(1.0f);

            widgetManager = WidgetManager.CreateInstance(this, @"Content");
            widgetManager.OnLoadingComplete += new EventHandler(OnLoadingComplete);
            widgetManager.OnLoadingThread += new EventHandler(OnLoadingThread);
            // All three handlers are attached here in the constructor, before Initialize registers
            // any content.
            widgetManager.SoundManager.OnLoading += new EventHandler<SoundManagerLoadingArgs>(SoundManager_OnLoading);
        }
        void SoundManager_OnLoading(object sender, SoundManagerLoadingArgs e)
        {
            // Nothing is loaded here when LoadDirect is set. Otherwise every clip comes from the
            // "default" content group, music tracks first and then the effects.
            if (!e.LoadDirect)
            {
                // load music
                e.SoundManager.LoadMusic(widgetManager.ContentByName("default"), "Core/Sounds/stop");
                e.SoundManager.LoadMusic(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelrun");
                e.SoundManager.LoadMusic(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/scatterreelrun");
                e.SoundManager.LoadMusic(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/teaser1");
                e.SoundManager.LoadMusic(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/teaser2");
                e.SoundManager.LoadMusic(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/teaser3");

                // load Sounds
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelstop");
                // The same reelstop asset is registered again under four extra names, so reelstop1
                // to reelstop4 can be played by name alongside reelstop.
                e.SoundManager.LoadSoundAs(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelstop", "reelstop1");
                e.SoundManager.LoadSoundAs(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelstop", "reelstop2");
                e.SoundManager.LoadSoundAs(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelstop", "reelstop3");
                e.SoundManager.LoadSoundAs(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelstop", "reelstop4");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/reelstart");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Games/Wizard/Sounds/expand");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/changebet");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/collect2");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/cash");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/click");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/buttonAutoPlayOn");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/buttonAutoPlayOff");
                e.SoundManager.LoadSound(widgetManager.ContentByName("default"), "Core/Sounds/Click");
            }
        }
        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
            // gamescreen is null until Initialize creates it, so the call is skipped before then.
            if (gamescreen!=null)
            {
                gamescreen.DoActivated();
            }
        }
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
            if (gamescreen != null)
            {
                gamescreen.DoDeactivated();
            }
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Runs before the widgets are created and before LoadContent, which sizes the render
            // target from the extension's VirtualWidth and VirtualHeight.
            RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.Init(GraphicsDevice, 1422, 800);

            // Activate Gestures
            TouchPanel.EnabledGestures =
                GestureType.Tap | GestureType.Hold | GestureType.PinchComplete;
            // Mouse input is mapped to touch gestures and touch points too, with the cursor shown.
            TouchPanel.EnableMouseGestures = true;
            TouchPanel.EnableMouseTouchPoint = true;
            IsMouseVisible = true;

            // Localized strings are registered before any widget is created, so they exist when
            // the screens are built.
            InitMultiLanguageSupport();

            this.Components.Add(widgetManager);
            // Registers named content groups. "startscreen" belongs to the loading screen and is
            // unloaded by Update once that screen closes.
            widgetManager.CreateContent("startscreen", "Content");
            widgetManager.CreateContent("menu", "Content");
            widgetManager.CreateContent("winanimation", "Content");
            widgetManager.CreateContent("feature", "Content");
            widgetManager.CreateContent("ladder", "Content");
            widgetManager.CreateContent("paytable", "Content");
            widgetManager.CreateContent("dialog", "Content");
            // The player account is loaded from storage before the game screen is constructed.
            PlayerAccount.Instance.LoadFromIsolatedStorage();
            gamescreen = new GameScreen(widgetManager, null);
            gamescreen.AfterInTransition += new EventHandler(gamescreen_AfterInTransition);
            // Stays hidden until OnLoadingComplete fades it in.
            this.gamescreen.Visible = false;

            this.loadingScreen = new LoadingScreen(widgetManager, null);
            this.loadingScreen.ContentName = "startscreen";
            this.loadingScreen.FadeInTransition(TimeSpan.FromSeconds(1));
            // When the loading screen has finished leaving, the ad logic in
            // loadingScreen_AfterOutTransition runs.
            this.loadingScreen.AfterOutTransition += new EventHandler(loadingScreen_AfterOutTransition);
            
            widgetManager.AddWidget(gamescreen);
            widgetManager.AddWidget(loadingScreen);
            // Lets a deferred ad be shown once the store finishes initializing.
            StoreManager.OnInitialized += new EventHandler(StoreManager_OnInitialized);

            // base.Initialize initializes the components added above, including the widget
            // manager, and then calls LoadContent.
            base.Initialize();
        }

        void StoreManager_OnInitialized(object sender, EventArgs e)
        {
            // Only fires the deferred ad, because _showAd is set only when the loading screen left
            // before the store was ready.
            if (PlayerAccount.Instance.Trial && _showAd)
            {
                RENNONEX.Core.AdNetworks.AdMob.AdMobInterstitial.ShowAd();
            }
        }

        void loadingScreen_AfterOutTransition(object sender, EventArgs e)
        {
            // For example, a trial player whose store is already initialized sees the ad
            // immediately; if the store is still starting, the ad waits for
            // StoreManager_OnInitialized.
            if (StoreManager.Initialized && PlayerAccount.Instance.Trial)
            {
                RENNONEX.Core.AdNetworks.AdMob.AdMobInterstitial.ShowAd();
            }
            else
            {
                _showAd = true;
            }
        }

        void gamescreen_AfterInTransition(object sender, EventArgs e)
        {
        }
        protected void DoMenu()
        {
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // With _useRenderTarget off, no target is created, and Draw clears and draws straight
            // to the back buffer.
            if (_useRenderTarget)
            {
                _renderTarget = new RenderTarget2D(
                    GraphicsDevice,
                    RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.VirtualWidth,
                    RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.VirtualHeight,
                    false,
                    GraphicsDevice.PresentationParameters.BackBufferFormat,
                    DepthFormat.Depth24Stencil8);
            }
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Mirrors LoadContent: the render target exists only in render-target mode, and both
            // objects are set to null after disposal.
            if (_useRenderTarget)
            {
                // Dispose of the RenderTarget2D
                _renderTarget.Dispose();
                _renderTarget = null;
            }

            spriteBatch.Dispose();
            spriteBatch = null;
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        bool loadingComplete = false;
        
        protected override void Update(GameTime gameTime)
        {
            // Update Ingame time
            PlayerAccount.Instance.Update(gameTime);
                
            // loadingComplete comes from OnLoadingComplete, but the loading screen is only torn
            // down once it also reports CanClose.
            if (loadingComplete && loadingScreen != null && this.loadingScreen.CanClose)
            {
                this.loadingScreen.ExitWidget(false, true, TimeSpan.Zero);
                // Frees the start screen content once its screen has exited, then hands focus to
                // the game screen.
                widgetManager.ContentByName("startscreen").Unload();
                this.loadingScreen = null;
                widgetManager.FocusWidget(gamescreen);
            }
            base.Update(gameTime);
        }
        protected void OnLoadingComplete(object src, EventArgs e)
        {
            loadingComplete = true;
            // The game screen, hidden since Initialize, starts its 200 ms fade-in now, while
            // Update waits for the loading screen to allow closing.
            gamescreen.FadeInTransition(TimeSpan.FromMilliseconds(200));

        }
        protected void OnLoadingThread(object sender, EventArgs e)
        {
            // The player is logged in from the widget manager's OnLoadingThread event rather than
            // from Update.
            PlayerAccount.Instance.Net_Login();
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // In render-target mode, the extension is switched off while the scene draws into the
            // target, and the target is cleared to transparent; without a target, the screen is
            // cleared black instead.
            if (_useRenderTarget)
            {
                RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.Enabled = false;

                // render the game to a texture (RenderTarget2D)

                if (_renderTarget != null)
                {
                    GraphicsDevice.SetRenderTarget(_renderTarget);
                    // Because this is render the game to a RenderTarget, we can clear the entire screen.
                    GraphicsDevice.Clear(Color.Transparent);

                }
                else
                {
                    GraphicsDevice.Clear(Color.Black);
                }
            }
            else
            {
                // In direct mode, the extension stays on and its viewport is reset before the
                // whole screen is cleared each frame.
                RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.Enabled = true;
                RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.ResetViewPort();
                GraphicsDevice.Clear(Color.Black);
            }

            // Draws all components, including the widget manager, into whichever surface was
            // selected above.
            base.Draw(gameTime);

            if (_useRenderTarget)
            {
                // switch back to the screen's backbuffer
                if (_renderTarget != null)
                {
                    // Restores the back buffer before the captured frame is drawn onto it.
                    GraphicsDevice.SetRenderTarget(null);
                }

                // render the texture on the screen
                RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.ResetViewPort();
                GraphicsDevice.Clear(Color.Black);
                RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.Enabled = true;
                // Begin goes through the extension with it enabled, and the finally block ends the
                // batch and disables the extension even if drawing throws.
                RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.Begin(spriteBatch);

                try
                {
                    spriteBatch.Draw(_renderTarget, Vector2.Zero, Color.White);
                }
                finally
                {
                    spriteBatch.End();
                    RENNONEX.Core.SpriteBatchExt.SpriteBatchExtension.Enabled = false;
                }
            }
        }
        protected void InitMultiLanguageSupport()
        {

            // Initialize runs before the strings are added. Each entry is a language code, a key
            // and a text whose {0} and {1} are format slots filled by the caller.
            MultiLanguageSupport.Initialize();

            MultiLanguageSupport.AddLocalizedString("en", "autostart_on", "AUTOSPIN ACTIVATED");
            MultiLanguageSupport.AddLocalizedString("en", "autostart_off", "AUTOSPIN DEACTIVATED");

            MultiLanguageSupport.AddLocalizedString("en", "linepays", "Line {0} pays = {1}");
            MultiLanguageSupport.AddLocalizedString("en", "scatterpays", "Scatter pays = {0}");
            MultiLanguageSupport.AddLocalizedString("en", "gamepays", "Game pays = {0} Credits");
            MultiLanguageSupport.AddLocalizedString("en", "status_gameover", "Game Over - Start new game");
            MultiLanguageSupport.AddLocalizedString("en", "status_gamble", "Game Over - Gamble or take win");

            MultiLanguageSupport.AddLocalizedString("en", "status_win", "WINNER!");
            MultiLanguageSupport.AddLocalizedString("en", "status_luck", "GOOD LUCK!");
            MultiLanguageSupport.AddLocalizedString("en", "status_respin", "WALKING WILDS RESPIN!");
            MultiLanguageSupport.AddLocalizedString("en", "status_feature", "YOU HAVE WON THE FEATURE!");
            MultiLanguageSupport.AddLocalizedString("en", "status_feature_retrigger", "5 ADDITIONAL FREE GAMES AWARDED!");
            MultiLanguageSupport.AddLocalizedString("en", "status_feature_end", "Feature completed!");

            MultiLanguageSupport.AddLocalizedString("en", "gamepays_feature", "Bonus Game pays = {0} Credits");

            MultiLanguageSupport.AddLocalizedString("en", "menu_sound_on", "SOUND ON");
            MultiLanguageSupport.AddLocalizedString("en", "menu_sound_off", "SOUND OFF");
            MultiLanguageSupport.AddLocalizedString("en", "menu_music_on", "MUSIC ON");
            MultiLanguageSupport.AddLocalizedString("en", "menu_music_off", "MUSIC OFF");

            MultiLanguageSupport.AddLocalizedString("en", "menu_back", "EXIT GAME");
            MultiLanguageSupport.AddLocalizedString("en", "menu_fullversion", "REMOVE ADS");
            MultiLanguageSupport.AddLocalizedString("en", "menu_purchase", "PURCHASE");
            MultiLanguageSupport.AddLocalizedString("en", "menu_newgame", "NEW GAME");
            MultiLanguageSupport.AddLocalizedString("en", "menu_purchase_complete", "THANK YOU!\nPurchase completed!");
            MultiLanguageSupport.AddLocalizedString("en", "menu_offline", "FREE VERSION\nAn Internet connection\nis required!");

        }
    }
}
