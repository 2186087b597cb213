namespace Wizard.Objects
{
    /// <summary>
    /// The win animations: one per symbol, valued as SlotSymbol, and the win alert's border.
    /// </summary>
    public enum SlotAnimationType
    {
        None = -1,
        Scatter,
        Wizard,
        Owl,
        Crow,
        Ring,
        Scroll,
        Key,
        Ace,
        King,
        Queen,
        Jack,
        Ten,
        Nine,
        WinalertBorder
    }
}
