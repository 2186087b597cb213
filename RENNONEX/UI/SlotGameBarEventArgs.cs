using System;

namespace RENNONEX.UI
{
    /// <summary>
    /// The bar button that was tapped.
    /// </summary>
    public class SlotGameBarEventArgs : EventArgs
    {
        public SlotGameBarEventArgs(SlotGameBarButton button)
        {
            Button = button;
        }

        public SlotGameBarButton Button { get; private set; }
    }
}
