namespace Wizard.Reels
{
    /// <summary>
    /// The pieces of a drawn win line, valued as their frames of the win lines sheet: straight on,
    /// or down (left) or up (right) one row (short) or two rows (long).
    /// </summary>
    enum WinLineElement
    {
        wleNormal,
        wleLeftShort,
        wleLeftLong,
        wleRightShort,
        wleRightLong
    }
}
