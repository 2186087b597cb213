using Microsoft.Xna.Framework;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.RNG;

namespace Wizard.Core.Particles
{
    /// <summary>
    /// Star bursts over the reels on a win alert. Loaded with the win animations.
    /// </summary>
    public class ParticleFireWorks : ParticleEffects
    {
        private static readonly Color[] colors = { Color.Gold, Color.Orange, Color.White, Color.Violet };

        public ParticleFireWorks(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            ManualLoading = true;
        }

        /// <summary>
        /// Twelve bursts at random places, ten frames apart.
        /// </summary>
        public void StartWin()
        {
            Visible = true;
            for (int i = 0; i < 12; i++)
                Start(new Vector2(CasinoRNG.GetNumber(200, 1222), CasinoRNG.GetNumber(100, 600)), 24, i * 10, 1f, colors[i % colors.Length]);
        }
    }
}
