// Stand-in for the Windows Media Foundation video recorder: it encodes nothing and writes the raw 32-bit frames it gets to the output file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace MF_VideoRecording
{
    public class VideoGenerator
    {
        public enum image2videoSourceType
        {
            SOURCE_TYPE_FRAME_BUFFER
        }

        public bool isLive;
        public Dictionary<image2videoSourceType, int> recordMsgDictionary;

        private readonly int height;
        private readonly int width;
        private readonly object lockObject = new object();
        private FileStream output;
        private bool isPaused;

        public VideoGenerator(int height, int width, int fps, int bitrate)
        {
            this.height = height;
            this.width = width;
        }

        public void InitializSinkWriter_thread(string path)
        {
            lock (lockObject)
            {
                output = new FileStream(path, FileMode.Create, FileAccess.Write);
            }
        }

        /// <summary>
        /// The stand-in records no sound.
        /// </summary>
        public void setAudioSource(string source)
        {
        }

        public void setPause(bool pause, long totalPausedTicks)
        {
            isPaused = pause;
        }

        /// <summary>
        /// Takes one frame of width x height 32-bit pixels; frames given while paused or after closing are dropped.
        /// </summary>
        public void WriteFrame(IntPtr bgra32Buffer)
        {
            lock (lockObject)
            {
                if (output == null || isPaused)
                {
                    return;
                }
                byte[] frame = new byte[width * height * 4];
                Marshal.Copy(bgra32Buffer, frame, 0, frame.Length);
                output.Write(frame, 0, frame.Length);
            }
        }

        public void close_recording()
        {
            lock (lockObject)
            {
                output?.Dispose();
                output = null;
            }
        }
    }
}
