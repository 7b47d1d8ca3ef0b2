// Stand-in for Plugin.SimpleAudioPlayer, not the real package: playing hands the sound's name to
// DeviceBridge.PlaySound.
using QuaviVik.Stubs;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(string fileName);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return new SimpleAudioPlayerImplementation();
        }

        private class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
        {
            private string _fileName;

            public bool Load(string fileName)
            {
                _fileName = fileName;
                // True for any non-empty name, no file opened; the real player reports whether
                // loading worked.
                return !string.IsNullOrEmpty(fileName);
            }

            public void Play()
            {
                if (_fileName != null)
                {
                    DeviceBridge.PlaySound?.Invoke(_fileName);
                }
            }
        }
    }
}
