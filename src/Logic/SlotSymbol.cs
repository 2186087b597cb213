namespace Wizard.Logic
{
    /// <summary>
    /// The reel symbols, valued as the PAR sheet's numbers and the symbol sheet's frames. Wizard is
    /// the wild; ScatterBlur and Blank are sheet frames only (the scatter teaser and the cell
    /// background).
    /// </summary>
    public enum SlotSymbol
    {
        Scatter = 0,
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
        ScatterBlur,
        Blank
    }
}
