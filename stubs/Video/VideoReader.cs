// Plain stand-in for XNA's video content reader: reads the placeholder's JSON payload (no frames in it) and makes a blank Video.
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader _input, Video _existingInstance)
        {
            _input.ReadString();

            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)_input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video(graphicsDeviceService.GraphicsDevice);
        }
    }
}
