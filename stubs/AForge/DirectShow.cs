// Stand-in for AForge.NET's DirectShow camera access (AForge.Video.DirectShow). DirectShow exists
// only on Windows with a capture driver; this stand-in has no device layer, so the list of video
// input devices is always empty and a capture device opened by moniker reports that it was not
// found instead of delivering frames.
using System;
using System.Collections.Generic;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    /// <summary>Device categories.</summary>
    public static class FilterCategory
    {
        /// <summary>Video input devices (CLSID_VideoInputDeviceCategory).</summary>
        public static readonly Guid VideoInputDevice = new Guid(0x860BB310, 0x5D01, 0x11D0, 0xBD, 0x3B, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);
    }

    /// <summary>One device: its display name and the moniker that opens it.</summary>
    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; private set; }

        public string MonikerString { get; private set; }
    }

    /// <summary>The devices of a category that are present: none here.</summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
        }
    }

    /// <summary>A capture device opened by moniker. No device can be present, so Start reports the device as missing.</summary>
    public class VideoCaptureDevice
    {
        private readonly string source;

        public VideoCaptureDevice(string deviceMoniker)
        {
            source = deviceMoniker;
        }

        public event NewFrameEventHandler NewFrame;

        public event VideoSourceErrorEventHandler VideoSourceError;

        public void Start()
        {
            var handler = VideoSourceError;
            if (handler != null)
            {
                handler(this, new VideoSourceErrorEventArgs("Video capture device not found: " + source));
            }
        }

        public void SignalToStop()
        {
        }

        public void WaitForStop()
        {
        }
    }
}
