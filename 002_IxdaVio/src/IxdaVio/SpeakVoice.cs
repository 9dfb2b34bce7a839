using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace IxdaVio
{
    /// <summary>
    /// Speech through the German voice of espeak-ng, joining of WAV files and MP3 encoding
    /// through lame. File names may arrive as ".\1.wav": the native programs get full paths.
    /// </summary>
    static class SpeakVoice
    {
        #region vars
        private const string play_element = "<play file=\"([^\"]*)\"></play>";
        // The format espeak-ng writes (PCM, mono, 22050 Hz, 16 bit), for a join of no files.
        private static readonly byte[] espeak_format = { 1, 0, 1, 0, 0x22, 0x56, 0, 0, 0x44, 0xAC, 0, 0, 2, 0, 16, 0 };
        private static string voice;
        #endregion

        #region Methoden
        /// <summary>
        /// wählt die Stimme
        /// </summary>
        public static void Init()
        {
            voice = "de";
        }

        /// <summary>
        /// Speaks text into the WAV file wav, or aloud when wav is "". A text made only of
        /// play elements (or empty) writes one WAV holding the samples of those files in order.
        /// </summary>
        public static void ReadFromBuffer(string text, string wav)
        {
            if (Regex.Replace(text, play_element, "").Trim() == "")
            {
                concat_wav(Regex.Matches(text, play_element), wav);
            }
            else if (wav == "")
            {
                run("espeak-ng", "-v " + voice + " -b 1 --stdin", text);
            }
            else
            {
                run("espeak-ng", "-v " + voice + " -b 1 --stdin -w \"" + Path.GetFullPath(wav) + "\"", text);
            }
        }

        /// <summary>
        /// kodiert die wav-Datei als mp3-Datei
        /// </summary>
        public static void ConvertWavToMP3(string mp3, string wav)
        {
            run("lame", "--quiet \"" + Path.GetFullPath(wav) + "\" \"" + Path.GetFullPath(mp3) + "\"", "");
        }

        private static void concat_wav(MatchCollection files, string wav)
        {
            byte[] format = null;
            MemoryStream data = new MemoryStream();
            foreach (Match file in files)
            {
                WaveStream.WaveStreamReader wsr = new WaveStream.WaveStreamReader(file.Groups[1].Value);
                format = format ?? wsr.format;
                byte[] samples = wsr.readData();
                data.Write(samples, 0, samples.Length);
                wsr.CloseWaveFile();
            }
            format = format ?? espeak_format;

            BinaryWriter writer = new BinaryWriter(new FileStream(wav, FileMode.Create));
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(4 + 8 + format.Length + 8 + (int)data.Length);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(format.Length);
            writer.Write(format);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write((int)data.Length);
            writer.Write(data.ToArray());
            writer.Close();
        }

        private static void run(string program, string arguments, string input)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            Process process = Process.Start(info);
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
            process.StandardInput.Close();
            process.WaitForExit();
        }
        #endregion
    }
}
