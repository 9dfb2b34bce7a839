// Stand-in for Windows Media Player's COM interop (WMPLib and AxWMPLib), which this machine
// cannot have: only the members that the programs call. Lengths are measured by TagLibSharp.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WMPLib
{
    /// <summary>
    /// The player object: newMedia describes an audio file.
    /// </summary>
    public class WindowsMediaPlayer
    {
        public IWMPMedia newMedia(string url)
        {
            return new Media(url);
        }

        private class Media : IWMPMedia
        {
            public double duration { get; private set; }

            public Media(string url)
            {
                using (TagLib.File file = TagLib.File.Create(url))
                {
                    duration = file.Properties.Duration.TotalSeconds;
                }
            }
        }
    }

    /// <summary>
    /// A media item: its length in seconds.
    /// </summary>
    public interface IWMPMedia
    {
        double duration { get; }
    }
}

namespace AxWMPLib
{
    /// <summary>
    /// The player control, with what a form's InitializeComponent sets on it.
    /// </summary>
    public class AxWindowsMediaPlayer : Control, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
