namespace RENNONEX.UI
{
    /// <summary>
    /// The buttons of the bar.
    /// </summary>
    public enum SlotGameBarButton
    {
        Start,
        Skip,
        BetInc,
        BetDec,
        Collect,
        Gamble,
        Paytable,
        Autostart,
        Stop,
        MoreInfo
    }
}
