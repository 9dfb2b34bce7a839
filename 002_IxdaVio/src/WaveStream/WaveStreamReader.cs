#region using
using System;
using System.IO;
using System.Text;
#endregion
namespace WaveStream
{
    /// <summary>
    /// Reads a RIFF/WAVE file: its format, its samples and its length.
    /// </summary>
    public class WaveStreamReader
    {
        #region Fields
        /// <summary>
        /// The body of the fmt chunk.
        /// </summary>
        public byte[] format;
        private BinaryReader reader;
        private long data_position;
        private int data_size;
        #endregion

        #region Constructors
        public WaveStreamReader(string path)
        {
            reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read));
            byte[] header = reader.ReadBytes(12);
            // Chunks follow the header until the data chunk; any other chunk is skipped.
            while (header.Length == 12 && Encoding.ASCII.GetString(header, 0, 4) == "RIFF" && Encoding.ASCII.GetString(header, 8, 4) == "WAVE"
                && reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                if (id == "fmt ")
                {
                    format = reader.ReadBytes(size);
                }
                else if (id == "data" && format != null)
                {
                    data_position = reader.BaseStream.Position;
                    data_size = size;
                    return;
                }
                else
                {
                    reader.BaseStream.Seek(size + size % 2, SeekOrigin.Current);
                }
            }
            reader.Close();
            throw new WaveStreamException("not a RIFF/WAVE file: " + path);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Seconds of sound: data size divided by byte rate.
        /// </summary>
        public double getLength()
        {
            return (double)data_size / BitConverter.ToInt32(format, 8);
        }

        /// <summary>
        /// The samples of the data chunk.
        /// </summary>
        public byte[] readData()
        {
            reader.BaseStream.Position = data_position;
            return reader.ReadBytes(data_size);
        }

        public void CloseWaveFile()
        {
            reader.Close();
        }
        #endregion
    }
}
