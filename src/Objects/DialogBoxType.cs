namespace Wizard.Objects
{
    /// <summary>
    /// The messages of the dialog box: the feature's start (with the free-games choice), a
    /// retrigger, and the feature's end.
    /// </summary>
    public enum DialogBoxType
    {
        FeatureStart,
        FeatureRetrigger,
        FeatureEnd
    }
}
