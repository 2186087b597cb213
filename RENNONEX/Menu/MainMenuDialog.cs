/*
 * Keeps a settings menu whose rows are rebuilt from the current account, sound and store state on
 * Show, after each handled tap and after a purchase. BeginLoading loads its textures and font on a
 * pool thread from the content named menu, which must already exist; until that load finishes,
 * Draw shows nothing. HandleInput maps taps to row rectangles and runs the row's action. The rows
 * raise OnNewGame and OnCloseMenu, while OnHide follows a finished fade-out.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Localization;
using RENNONEX.Core.Logic;
using RENNONEX.Core.Sound;
using RENNONEX.Core.SpriteBatchExt;
using RENNONEX.Core.Store;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;

namespace RENNONEX.Menu
{
    /// <summary>
    /// The settings menu, loaded on demand: sound and music switches, new game, removing the ads
    /// through the store, and exit. A trial account that needs the internet sees the offline text
    /// instead of the switches and new game, and the menu cannot close.
    /// </summary>
    public class MainMenuDialog : Widget
    {
        /// <summary>A line of the menu: a text, and the action of a tap on it (none for a text only).</summary>
        internal class Item
        {
            public string Key;
            public Action Action;
            public Rectangle Rect;
        }

        private const int ItemWidth = 480, RowHeight = 90;
        /// <summary>
        /// Volatile because the pool thread sets isLoading and loaded while the game thread reads
        /// them.
        /// </summary>
        private volatile bool isLoading, loaded, purchased;
        private Texture2D background, itemTexture;
        private SpriteFont font;

        public event EventHandler OnCloseMenu;
        public event EventHandler OnHide;
        public event EventHandler OnNewGame;

        public MainMenuDialog(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            // The manager never loads this widget but still counts it as active, so Update,
            // HandleInput and Draw run before its content exists and Draw has to check loaded.
            ManualLoading = true;
            Items = new List<Item>();
            StoreManager.OnPurchased += StoreManager_OnPurchased;
        }

        internal List<Item> Items { get; private set; }

        public bool IsLoading
        {
            get { return isLoading; }
        }

        public bool CanClose
        {
            get { return !PlayerAccount.Instance.InternetIsNeeded; }
        }

        public bool InAnimation
        {
            get { return State == WidgetState.TransitionOn || State == WidgetState.TransitionOff; }
        }

        /// <summary>Loads the content from the "menu" content on a worker thread, once.</summary>
        public void BeginLoading()
        {
            if (loaded || isLoading)
                return;
            isLoading = true;
            ThreadPool.QueueUserWorkItem(state =>
            {
                ManualLoadContent(manager.ContentByName("menu"));
                // By now LoadContent has set loaded, so a later BeginLoading returns early.
                isLoading = false;
            });
        }

        public void Show()
        {
            Build();
            FadeInTransition(TimeSpan.FromMilliseconds(200));
        }

        public void Hide()
        {
            if (CanClose)
                FadeOutTransition(TimeSpan.FromMilliseconds(200));
        }

        public override void LoadContent(ContentManager content)
        {
            background = content.Load<Texture2D>("Menu/menuBackground");
            itemTexture = content.Load<Texture2D>("Menu/menuItem");
            font = content.Load<SpriteFont>("Core/Fonts/font");
            // Set only after all three assets have loaded, so Draw never meets a missing texture
            // or font.
            loaded = true;
        }

        public override void HandleInput(TouchCollection touchState, List<GestureSample> gestures)
        {
            if (InAnimation)
                return;
            foreach (Point tap in UIHelper.Taps(gestures))
            {
                foreach (Item item in Items)
                {
                    if (item.Action != null && item.Rect.Contains(tap))
                    {
                        manager.SoundManager.PlaySound("click", false);
                        // The action runs before Build, so a toggled switch shows its new caption.
                        // The break ends the search, so one tap runs one action.
                        item.Action();
                        Build();
                        break;
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!loaded)
                return;
            // The local copy keeps drawing the same list even if Build swaps Items in meanwhile.
            List<Item> items = Items;
            SpriteBatchExtension.Begin(spriteBatch);
            try
            {
                Rectangle first = items[0].Rect;
                // The background frames all rows: it reaches 40 past each side, 20 above the first
                // row's slot and 30 below the last row. With five rows it is 560 by 490.
                spriteBatch.Draw(background, new Rectangle(first.X - 40, first.Y - 30, ItemWidth + 80, items.Count * RowHeight + 40), FadeColor);
                foreach (Item item in items)
                {
                    if (item.Action != null)
                        spriteBatch.Draw(itemTexture, item.Rect, FadeColor);
                    // Rows with an action get the button texture and white text; text-only rows
                    // are yellow with no button. Both fade with transitionPosition.
                    TextHelper.DrawTextEx(spriteBatch, font, MultiLanguageSupport.GetLocalizedString(item.Key), item.Rect.Center.ToVector2(), TextAlignment.taCenter,
                        0.9f, (item.Action != null ? Color.White : Color.Yellow) * transitionPosition);
                }
            }
            finally
            {
                spriteBatch.End();
            }
        }

        protected override void DoAfterOutTransition()
        {
            if (OnHide != null)
                OnHide(this, EventArgs.Empty);
        }

        private void StoreManager_OnPurchased(object sender, PurchasedEventArgs e)
        {
            purchased = true;
            Build();
        }

        private void Build()
        {
            SoundManager sound = manager.SoundManager;
            List<Item> items = new List<Item>();
            if (CanClose)
            {
                Add(items, sound.SoundEnabled ? "menu_sound_on" : "menu_sound_off", () => sound.SoundEnabled = !sound.SoundEnabled);
                Add(items, sound.MusicEnabled ? "menu_music_on" : "menu_music_off", () => sound.MusicEnabled = !sound.MusicEnabled);
                // Raise reads the event when the row is tapped, so handlers added after Build are
                // still called.
                Add(items, "menu_newgame", () => Raise(OnNewGame));
            }
            else
            {
                Add(items, "menu_offline", null);
            }
            if (purchased)
                Add(items, "menu_purchase_complete", null);
            else if (PlayerAccount.Instance.Trial)
                Add(items, CanClose ? "menu_fullversion" : "menu_purchase", StoreManager.PurchaseFullVersion);
            Add(items, "menu_back", () => Raise(OnCloseMenu));
            // Rows are centred on the screen: with five rows, top is 225 above the centre, and
            // each row is a 480 by 70 rectangle placed 10 into its 90-high slot.
            int top = manager.ScreenRect.Center.Y - items.Count * RowHeight / 2;
            for (int i = 0; i < items.Count; i++)
                items[i].Rect = new Rectangle(manager.ScreenRect.Center.X - ItemWidth / 2, top + i * RowHeight + 10, ItemWidth, RowHeight - 20);
            // Items is swapped in one assignment, so HandleInput and Draw see either the old list
            // or the new one.
            Items = items;
        }

        private static void Add(List<Item> items, string key, Action action)
        {
            items.Add(new Item { Key = key, Action = action });
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
