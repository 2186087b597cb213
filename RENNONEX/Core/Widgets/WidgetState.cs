/*
 * Fade phases of a widget: hidden, fading in, shown, and fading out.
 */
namespace RENNONEX.Core.Widgets
{
    public enum WidgetState
    {
        Hidden,
        TransitionOn,
        Active,
        TransitionOff
    }
}
