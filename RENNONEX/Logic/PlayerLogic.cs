using System;
using RENNONEX.Core.Logic;

namespace RENNONEX.Logic
{
    /// <summary>
    /// The player's balance, bet, pending win and free games. The bet goes in steps of the minimum
    /// bet up to ten steps, and no higher than the balance.
    /// </summary>
    public class PlayerLogic
    {
        private const int MaxBetSteps = 10;

        public PlayerLogic()
        {
            Einsatz = minBet;
        }

        public int minBet { get { return 10; } }
        public int PunkteKonto { get; internal set; }
        public int Einsatz { get; private set; }
        public int PunkteGewinn { get; internal set; }
        public int FreispieleTotal { get; set; }
        public int FreispieleGespielt { get; private set; }

        public bool CanIncBet()
        {
            return Einsatz + minBet <= Math.Min(MaxBetSteps * minBet, PunkteKonto);
        }

        public bool CanDecBet()
        {
            return Einsatz > minBet;
        }

        /// <summary>Starts a run of free games: none of them played yet.</summary>
        public void UpdateFreispiele(int freeGames)
        {
            FreispieleTotal = freeGames;
            FreispieleGespielt = 0;
        }

        public void SyncWithAccount()
        {
            PunkteKonto = PlayerAccount.Instance.Punktekonto;
            FitBet();
        }

        public void SyncToAccount()
        {
            PlayerAccount.Instance.Punktekonto = PunkteKonto;
        }

        internal void ChangeBet(bool increase)
        {
            if (increase ? CanIncBet() : CanDecBet())
                Einsatz += increase ? minBet : -minBet;
        }

        /// <summary>Lowers the bet to the highest step the balance covers, not below the minimum.</summary>
        internal void FitBet()
        {
            Einsatz = Math.Max(minBet, Math.Min(Einsatz, PunkteKonto / minBet * minBet));
        }

        /// <summary>A paid game takes the bet from the balance and records it on the account.</summary>
        internal void TakeBet(bool free)
        {
            if (free || PunkteKonto < Einsatz)
                return;
            PunkteKonto -= Einsatz;
            PlayerAccount.Instance.TotalBet += Einsatz;
        }

        internal void PlayFreispiel()
        {
            if (FreispieleGespielt < FreispieleTotal)
                FreispieleGespielt++;
        }
    }
}
