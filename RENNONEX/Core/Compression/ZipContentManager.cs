using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace RENNONEX.Core.Compression
{
    /// <summary>
    /// Loads the game's content from the content folder: built .xnb assets through the base
    /// class, PNG textures, sprite sheets (a PNG and a .txt of frames, "x y width height" a line),
    /// WAV sounds, and raw files. Unload frees everything it loaded.
    /// </summary>
    public class ZipContentManager : ContentManager
    {
        private readonly Dictionary<string, object> assets = new Dictionary<string, object>();
        private readonly object sync = new object();

        public ZipContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        public override T Load<T>(string assetName)
        {
            object asset;
            lock (sync)
                if (assets.TryGetValue(assetName, out asset))
                    return (T)asset;
            // Read outside the lock: a texture made on a loading thread waits for the game thread.
            asset = Read(typeof(T), assetName);
            lock (sync)
            {
                object loaded;
                if (assets.TryGetValue(assetName, out loaded))
                    return (T)loaded;
                assets[assetName] = asset;
                return (T)asset;
            }
        }

        private object Read(Type type, string assetName)
        {
            if (type == typeof(Texture2D))
                return ReadTexture(assetName);
            if (type == typeof(SpriteSheet))
                return new SpriteSheet(ReadTexture(assetName), ReadFrames(assetName));
            if (type == typeof(SoundEffect))
                using (Stream stream = OpenAsset(assetName, ".wav"))
                    return SoundEffect.FromStream(stream);
            return base.Load<object>(assetName);
        }

        private Texture2D ReadTexture(string assetName)
        {
            GraphicsDevice device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            using (Stream stream = OpenAsset(assetName, ".png"))
                return Texture2D.FromStream(device, stream, DefaultColorProcessors.PremultiplyAlpha);
        }

        private List<Rectangle> ReadFrames(string assetName)
        {
            List<Rectangle> frames = new List<Rectangle>();
            using (StreamReader reader = new StreamReader(OpenAsset(assetName, ".txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 4)
                        frames.Add(new Rectangle(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]), int.Parse(fields[3])));
                }
            }
            return frames;
        }

        private Stream OpenAsset(string assetName, string extension)
        {
            return OpenStreamRaw(Path.Combine(RootDirectory, assetName + extension));
        }

        /// <summary>
        /// Opens a file of the content folder; the path includes the root directory. As on the
        /// system the content was made on, a name may differ from the file's in case only.
        /// </summary>
        public Stream OpenStreamRaw(string fileName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, fileName);
            if (!File.Exists(path) && Directory.Exists(Path.GetDirectoryName(path)))
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path)))
                    if (string.Equals(file, path, StringComparison.OrdinalIgnoreCase))
                        path = file;
            return File.OpenRead(path);
        }

        public override void Unload()
        {
            lock (sync)
            {
                foreach (object asset in assets.Values)
                {
                    IDisposable disposable = asset is SpriteSheet sheet ? sheet.Texture : asset as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                assets.Clear();
                base.Unload();
            }
        }
    }
}
