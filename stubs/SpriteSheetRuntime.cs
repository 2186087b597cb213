// Stand-in for the SpriteSheetRuntime library: a texture cut into frame rectangles.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    /// <summary>
    /// A texture and the rectangles of its frames, by index.
    /// </summary>
    public class SpriteSheet
    {
        private readonly List<Rectangle> frames;

        public SpriteSheet(Texture2D texture, IList<Rectangle> frames)
        {
            Texture = texture;
            this.frames = new List<Rectangle>(frames);
        }

        public Texture2D Texture { get; private set; }

        public Rectangle SourceRectangle(int index)
        {
            return frames[index];
        }
    }

    public class Resource
    {
        public class String
        {
            public static int library_name;
        }
    }
}
