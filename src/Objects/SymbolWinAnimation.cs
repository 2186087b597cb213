using Wizard.Logic;

namespace Wizard.Objects
{
    /// <summary>
    /// The win animation of a symbol: its row of frames in the symbol win sheet.
    /// </summary>
    public class SymbolWinAnimation : SymbolMovieAnimation
    {
        private const int Frames = 8;

        public SymbolWinAnimation(SlotSymbol symbol, SlotAnimationType type)
            : base("Games/Wizard/Animations/symbolwin", Frames, 12, type)
        {
            firstFrame = (int)symbol * Frames;
        }
    }
}
