namespace Wizard.Logic
{
    /// <summary>
    /// What the reels need to know about a symbol to draw it.
    /// </summary>
    public static class SlotInfo
    {
        public static bool IsScatter(SlotSymbol symbol)
        {
            return symbol == SlotSymbol.Scatter;
        }

        /// <summary>
        /// The scatter's art is larger than a cell; it is drawn shifted up and left.
        /// </summary>
        public static bool IsOversizeSymbol(SlotSymbol symbol)
        {
            return IsScatter(symbol);
        }
    }
}
