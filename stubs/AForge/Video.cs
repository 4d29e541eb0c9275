// Stand-in for AForge.NET's video source contract (AForge.Video): the frame event a capture device
// raises and the error event it raises when it cannot deliver frames.
using System;
using System.Drawing;

namespace AForge.Video
{
    /// <summary>Arguments of a new video frame; the bitmap belongs to the source and is valid only during the call.</summary>
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    /// <summary>Arguments of a video source error.</summary>
    public class VideoSourceErrorEventArgs : EventArgs
    {
        public VideoSourceErrorEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);
}
