// Plain stand-in for XNA's VideoPlayer, which MonoGame cannot run on DesktopGL: it plays nothing and its texture
// is the video's blank frame.
namespace Microsoft.Xna.Framework.Media
{
    public class VideoPlayer : System.IDisposable
    {
        private Video mVideo;

        public bool IsLooped { get; set; }

        public bool IsMuted { get; set; }

        public void Play(Video _video)
        {
            mVideo = _video;
        }

        public Microsoft.Xna.Framework.Graphics.Texture2D GetTexture()
        {
            return mVideo.BlankFrame;
        }

        // Stops playing: the player lets go of its video
        public void Dispose()
        {
            mVideo = null;
        }
    }
}
