namespace RENNONEX.Core.Interfaces
{
    /// <summary>
    /// Anything the widget manager can own: the parent of a widget and the argument of AddWidget.
    /// </summary>
    public interface IWidget
    {
    }
}
