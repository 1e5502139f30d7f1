/*
 * Plays a GIF from the application's resources as a looping animation. The constructor decodes the
 * frames once and starts an Int32Animation on FrameIndex, and each change of FrameIndex swaps
 * Source to the decoded frame at that index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IXVEVO.BRCU
{
    /// <summary>
    /// The loading indicator: an Image that plays the frames of Resources/Loading.gif, repeating
    /// forever.
    /// </summary>
    public class GifImage : Image
    {
        /// <summary>
        /// The change callback is what turns each animated index into a picture; the default of 0
        /// matches the frame shown at construction.
        /// </summary>
        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register("FrameIndex", typeof(int), typeof(GifImage),
                                        new UIPropertyMetadata(0, OnFrameIndexChanged));

        private readonly GifBitmapDecoder _decoder;

        public GifImage()
        {
            _decoder = new GifBitmapDecoder(new Uri("pack://application:,,,/Resources/Loading.gif", UriKind.Absolute),
                                            BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            Source = _decoder.Frames[0];

            // A tenth of a second a frame.
            Int32Animation animation = new Int32Animation(0, _decoder.Frames.Count - 1,
                                                          new Duration(TimeSpan.FromMilliseconds(100 * _decoder.Frames.Count)));
            // For 10 frames the index runs from 0 to 9 over 1000 ms, then starts again at 0.
            animation.RepeatBehavior = RepeatBehavior.Forever;
            BeginAnimation(FrameIndexProperty, animation);
        }

        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        private static void OnFrameIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GifImage gif = (GifImage)d;
            // A value set through FrameIndex outside 0 to Frames.Count - 1 makes this indexer
            // throw.
            gif.Source = gif._decoder.Frames[(int)e.NewValue];
        }
    }
}
