// Stand-in for XNA Framework 1.0's content pipeline: there are no asset files, so Load hands back a
// blank placeholder of the asked type that keeps the asset's name, the same one for the same name.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        /// <summary>Width and height of every placeholder texture.</summary>
        public const int PlaceholderTextureSize = 64;

        private readonly Dictionary<string, object> m_loaded = new Dictionary<string, object>();
        private readonly Func<GraphicsDevice> m_device;

        public string RootDirectory { get; set; }

        public ContentManager(IServiceProvider services) : this(() => null) { }
        internal ContentManager(Func<GraphicsDevice> device) { m_device = device; RootDirectory = ""; }

        public T Load<T>(string assetName)
        {
            object asset;
            string key = typeof(T).FullName + ":" + assetName;
            if (!m_loaded.TryGetValue(key, out asset))
            {
                asset = Create(typeof(T), assetName);
                m_loaded[key] = asset;
            }
            return (T)asset;
        }

        private object Create(Type type, string name)
        {
            GraphicsDevice device = m_device();
            if (type == typeof(Texture2D) || type == typeof(Texture))
                return new Texture2D(device, PlaceholderTextureSize, PlaceholderTextureSize) { Name = name };
            if (type == typeof(Effect))
                return new Effect(device) { Name = name };
            if (type == typeof(Model))
                return new Model { Name = name };
            if (type == typeof(SpriteFont))
                return new SpriteFont { Name = name };
            throw new ContentLoadException("No placeholder for " + type.Name + " \"" + name + "\"");
        }

        public void Unload() { m_loaded.Clear(); }
        public void Dispose() { Unload(); }
    }

    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }
}
