// Stand-in for MonoGame's Android activity (MonoGame.Framework.Android), which DesktopGL does not have.
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The activity a MonoGame game runs in.
    /// </summary>
    public class AndroidGameActivity : Android.App.Activity
    {
    }
}
