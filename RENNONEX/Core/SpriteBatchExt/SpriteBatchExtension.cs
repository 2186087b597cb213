using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RENNONEX.Core.SpriteBatchExt
{
    /// <summary>
    /// Lays the drawing out on a virtual screen and scales it, centred and with its aspect kept,
    /// to the back buffer.
    /// </summary>
    public static class SpriteBatchExtension
    {
        private static GraphicsDevice device;

        public static int VirtualWidth { get; private set; }
        public static int VirtualHeight { get; private set; }
        /// <summary>Scaling is applied only while enabled.</summary>
        public static bool Enabled { get; set; }

        public static void Init(GraphicsDevice graphicsDevice, int width, int height)
        {
            device = graphicsDevice;
            VirtualWidth = width;
            VirtualHeight = height;
            Enabled = true;
        }

        private static float Scale
        {
            get
            {
                PresentationParameters pp = device.PresentationParameters;
                return MathHelper.Min(pp.BackBufferWidth / (float)VirtualWidth, pp.BackBufferHeight / (float)VirtualHeight);
            }
        }

        private static Vector2 Offset
        {
            get
            {
                PresentationParameters pp = device.PresentationParameters;
                return new Vector2(pp.BackBufferWidth - VirtualWidth * Scale, pp.BackBufferHeight - VirtualHeight * Scale) / 2f;
            }
        }

        public static Matrix ScaleMatrix
        {
            get
            {
                if (!Enabled || device == null)
                    return Matrix.Identity;
                return Matrix.CreateScale(Scale, Scale, 1f) * Matrix.CreateTranslation(Offset.X, Offset.Y, 0f);
            }
        }

        public static void Begin(SpriteBatch batch, SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null,
            SamplerState samplerState = null, DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null)
        {
            batch.Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, ScaleMatrix);
        }

        /// <summary>
        /// Maps a point on the screen (a touch) to the virtual screen.
        /// </summary>
        public static Vector2 Transform(Vector2 position)
        {
            if (device == null)
                return position;
            return (position - Offset) / Scale;
        }

        /// <summary>
        /// Sets the viewport to the whole back buffer.
        /// </summary>
        public static void ResetViewPort()
        {
            PresentationParameters pp = device.PresentationParameters;
            device.Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
        }
    }
}
