using System;
using Microsoft.Xna.Framework;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.Logic;
using RENNONEX.Core.UI;
using RENNONEX.Core.Widgets;
using RENNONEX.Logic;
using RENNONEX.UI;

namespace RENNONEX.Objects
{
    /// <summary>
    /// The player: does the game's actions on its logic and shows balance, bet and win on the bar.
    /// Credits are booked into the balance counting up (a win moves from the pending win); the
    /// booking is done when the count ends, or at once when it is aborted.
    /// </summary>
    public class Player : Widget
    {
        private readonly Counter count = new Counter();
        /// <summary>A booking is under way (until its last step has moved the rest).</summary>
        private bool booking;
        private bool bookingWin;
        private bool freeGame;
        /// <summary>The pending win the running game adds to: the wins of the free games before it.</summary>
        private int gameBase;

        public Player(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            Logic = new PlayerLogic();
        }

        public PlayerLogic Logic { get; private set; }
        public SlotGameBar3 PlayerUI { get; set; }

        public bool CanPlay
        {
            get { return Logic.PunkteKonto >= Logic.Einsatz || freeGame || Logic.FreispieleGespielt < Logic.FreispieleTotal; }
        }

        public bool CollectingDone
        {
            get { return !count.Running; }
        }

        /// <summary>Starts a game: a paid game takes the bet, a free game costs nothing.</summary>
        public void ActionStartGame(bool feature)
        {
            freeGame = feature;
            gameBase = feature ? Logic.PunkteGewinn : 0;
            Logic.TakeBet(feature);
            Show();
        }

        public void ActionBetUpdate(bool increase)
        {
            Logic.ChangeBet(increase);
            Show();
        }

        public void ActionUpdateEinsatz()
        {
            Logic.FitBet();
            Show();
        }

        public void ActionPunkteGewinn(int value)
        {
            ActionPunkteGewinn(value, 0);
        }

        /// <summary>
        /// Sets the pending win (in free games: on top of the wins before); the bar counts it up
        /// over the milliseconds.
        /// </summary>
        public void ActionPunkteGewinn(int value, double duration)
        {
            Logic.PunkteGewinn = gameBase + value;
            if (PlayerUI != null)
                PlayerUI.ShowWin(Logic.PunkteGewinn, duration);
        }

        /// <summary>Books the pending win into the balance; <paramref name="direct"/> skips the count.</summary>
        public void ActionUpdatePunkteKonto(bool direct)
        {
            ActionAbortUpdatePunkteKonto();
            freeGame = false;
            gameBase = 0;
            PlayerAccount.Instance.TotalWin += Logic.PunkteGewinn;
            StartBooking(Logic.PunkteGewinn, true, direct);
        }

        public void ActionAbortUpdatePunkteKonto()
        {
            count.Stop();
            Step();
        }

        public void ActionRefill(int value)
        {
            ActionAbortUpdatePunkteKonto();
            StartBooking(value, false, false);
        }

        public void ActionUpdateFreispiele()
        {
            Logic.PlayFreispiel();
        }

        public void UpdatePunkteKonto(int value)
        {
            count.Stop();
            booking = false;
            Logic.PunkteKonto = value;
            Show();
        }

        public override void Update(GameTime gameTime)
        {
            if (count.Running)
            {
                count.Update(gameTime);
                Step();
            }
        }

        private void StartBooking(int amount, bool win, bool direct)
        {
            booking = true;
            bookingWin = win;
            count.Start(Logic.PunkteKonto, Logic.PunkteKonto + amount, direct || amount <= 0 ? 0 : Math.Min(2000, 400 + amount));
            Step();
        }

        /// <summary>Moves the credits counted so far into the balance.</summary>
        private void Step()
        {
            if (!booking)
                return;
            int added = count.Value - Logic.PunkteKonto;
            Logic.PunkteKonto += added;
            if (bookingWin)
            {
                Logic.PunkteGewinn -= added;
                if (PlayerUI != null)
                    PlayerUI.ShowWin(Logic.PunkteGewinn, 0);
            }
            if (!count.Running)
            {
                booking = false;
                Logic.FitBet();
                // The account holds the booked balance, which the game then sends to the server.
                Logic.SyncToAccount();
            }
            Show();
        }

        private void Show()
        {
            if (PlayerUI != null)
                PlayerUI.ShowPlayer(Logic.PunkteKonto, Logic.Einsatz);
        }
    }
}
