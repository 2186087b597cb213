using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests that need a MonoGame Game share this collection: only one Game may exist at a time.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }

    /// <summary>A Game with its graphics device, not run.</summary>
    public class TestGame : Game
    {
        public TestGame()
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            ((IGraphicsDeviceManager)graphics).CreateDevice();
        }
    }
}
