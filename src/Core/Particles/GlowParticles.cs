using Microsoft.Xna.Framework;
using RENNONEX.Core.Interfaces;

namespace Wizard.Core.Particles
{
    /// <summary>
    /// Glows that flare up over the symbol cells, one after another, on a win alert. Loaded with
    /// the win animations.
    /// </summary>
    public class GlowParticles : ParticleEffects
    {
        public GlowParticles(IWidgetManager manager, IWidget parent)
            : base(manager, parent)
        {
            ManualLoading = true;
        }

        public void Start()
        {
            Visible = true;
            // The 128 pixel glow centred on each 222 x 188 cell of the reels laid out from (132, 65).
            for (int i = 0; i < 15; i++)
                Start(new Vector2(132 + (i % 5) * 234 + 47, 65 + (i / 5) * 188 + 30), 0, i * 4, false, true, 1f);
        }
    }
}
