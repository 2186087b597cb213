namespace Wizard.Objects
{
    /// <summary>
    /// The glowing border around the symbols of a win alert.
    /// </summary>
    public class WinAlertGlowAnimation : SymbolMovieAnimation
    {
        public WinAlertGlowAnimation()
            : base("Games/Wizard/Animations/winalertglow", 8, 12, SlotAnimationType.WinalertBorder)
        {
        }
    }
}
