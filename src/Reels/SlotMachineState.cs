namespace Wizard.Reels
{
    /// <summary>
    /// The steps of a spin; a machine starts Ready, the only state in which it can be started.
    /// </summary>
    public enum SlotMachineState
    {
        Ready = 0,
        Starting,
        Spinning,
        Finished,
        Animation
    }
}
