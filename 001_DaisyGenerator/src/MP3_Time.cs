/*
 * Measures an audio file's playback length in seconds through a Windows Media Player object, for
 * the SMIL writer in Program. The form only hosts a small designer-built player control.
 */
using System;
using WMPLib;

namespace DaisyGenerator
{
    public class MP3_Time : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;

        public MP3_Time()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Needs no form instance: it opens the path as media on a new player and returns its
        /// duration as is.
        /// </summary>
        public static double getMP3Length(String mp3_path)
        {
            WindowsMediaPlayer player = new WindowsMediaPlayer();

            IWMPMedia mediainfo = player.newMedia(mp3_path);

            return mediainfo.duration;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MP3_Time));
            this.axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).BeginInit();
            this.SuspendLayout();
            // 
            // axWindowsMediaPlayer1
            // 
            this.axWindowsMediaPlayer1.Enabled = true;
            this.axWindowsMediaPlayer1.Location = new System.Drawing.Point(183, 160);
            this.axWindowsMediaPlayer1.Name = "axWindowsMediaPlayer1";
            this.axWindowsMediaPlayer1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWindowsMediaPlayer1.OcxState")));
            this.axWindowsMediaPlayer1.Size = new System.Drawing.Size(10, 10);
            this.axWindowsMediaPlayer1.TabIndex = 0;
            // 
            // MP3_Time
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 270);
            this.Controls.Add(this.axWindowsMediaPlayer1);
            this.Name = "MP3_Time";
            this.Text = "MP3_Time";
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
