/*
 * An Image that shows the frames of a GIF in turn once StartAnimate is called.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace KNXnetIPLittleHelper
{
    public class GifImage : Image
    {
        private readonly GifBitmapDecoder decoder;
        private int frameIndex;

        public GifImage(string path)
        {
            // BitmapCacheOption.OnLoad decodes every frame here, and GetFullPath resolves a
            // relative path against the current directory.
            decoder = new GifBitmapDecoder(new Uri(Path.GetFullPath(path)), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            Source = decoder.Frames[0];
        }

        public void StartAnimate()
        {
            // Frames advance at a fixed 100 ms each.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += (s, e) =>
            {
                // Wraps around: with 4 frames, index 3 becomes (3+1)%4 = 0.
                frameIndex = (frameIndex + 1) % decoder.Frames.Count;
                Source = decoder.Frames[frameIndex];
            };
            timer.Start();
        }
    }
}
