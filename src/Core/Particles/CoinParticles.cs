using Microsoft.Xna.Framework;
using RENNONEX.Core.Interfaces;
using RENNONEX.Core.RNG;

namespace Wizard.Core.Particles
{
    /// <summary>
    /// The coins that rain down over the screen on a win alert. Loaded with the win animations.
    /// </summary>
    public class CoinParticles : ConfettiEffects
    {
        public CoinParticles(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            ManualLoading = true;
            TextureParticleName = "Games/Wizard/Animations/coin";
        }

        /// <summary>
        /// Drops 90 coins from 30 to 400 pixels above the screen, across its width.
        /// </summary>
        public void Start()
        {
            Visible = true;
            for (int i = 0; i < 90; i++)
                Start(new Vector2(CasinoRNG.GetNumber(0, manager.ScreenRect.Width), -CasinoRNG.GetNumber(30, 400)), 0, 1f, Color.White);
        }
    }
}
