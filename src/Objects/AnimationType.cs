namespace Wizard.Objects
{
    /// <summary>
    /// How an animation plays: Loop repeats it, the others end after one run.
    /// </summary>
    public enum AnimationType
    {
        Loop,
        SingleRun,
        RunOnce
    }
}
