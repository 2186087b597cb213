namespace Wizard.Objects
{
    /// <summary>
    /// The band of the reel header: its value picks the band of the header strip.
    /// </summary>
    public enum ReelHeaderType
    {
        None,
        Scatter,
        Feature,
        Respin
    }
}
