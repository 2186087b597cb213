/*
 * Maps a SlotAnimationType to the SlotAnimation subclass to build. Scatter, wizard and win-alert
 * border get dedicated animations, and every other value is cast to a SlotSymbol for a generic
 * symbol win animation.
 */
using RENNONEX.Core.Interfaces;
using Wizard.Logic;

namespace Wizard.Objects
{
    public class AnimationFactory
    {
        public static SlotAnimation CreateAnimation(SlotAnimationType type, IWidgetManager manager)
        {
            switch (type)
            {
                case SlotAnimationType.Scatter:
                    return new ScatterWinAnimation();
                case SlotAnimationType.Wizard:
                    return new SymbolMovieAnimation("Games/Wizard/Symbols/animation_wizard", 30, 15, type) { LoopAt = 16 };
                // Spezielle Animationen //

                case SlotAnimationType.WinalertBorder:
                    return new WinAlertGlowAnimation();
                default:
                    return new SymbolWinAnimation((SlotSymbol)type, type);
            }
        }
    }
}
