namespace Wizard.Objects
{
    /// <summary>
    /// The scatter's win animation; its frames are oversize like the scatter, drawn shifted up
    /// and left.
    /// </summary>
    public class ScatterWinAnimation : SymbolMovieAnimation
    {
        public ScatterWinAnimation()
            : base("Games/Wizard/Animations/scatterwin", 8, 12, SlotAnimationType.Scatter)
        {
            DrawOffsetX = -14;
            DrawOffsetY = -60;
        }
    }
}
