/*
 * Tests the IxdaVio converter from the parsed XHTML down to the written DAISY files, partly
 * in-process and partly by running IxdaVio.exe under mono. The extern alias names the converter's
 * assembly, and its DaisyGenerator class is written fully qualified beside the DaisyGenerator
 * namespace. Speech comes from espeak-ng, so lengths are checked against WAV sizes and clip chains
 * rather than fixed numbers. The separate process reads its registry settings from a folder set up
 * for each test through MONO_REGISTRY_PATH.
 */
extern alias ixdavio;
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ixdavio::IxdaVio;
using WaveStream;
using Xunit;

// Konvert changes the current folder of the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class IxdaVioTests
{
    /// <summary>
    /// Vorwort comes before any heading and gets no phrase, the empty h2 gives a heading that
    /// speaks nothing, and the source's tocItems of 9 must not survive. The three smil files come
    /// out with 3 phrases (the heading and two paragraphs), 0 and 2.
    /// </summary>
    internal const string book = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
        + "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1 plus MathML 2.0//EN\" \"mathml2.dtd\">\n"
        + "<html><head><meta name=\"dc:Title\" content=\"Mein Buch\"/><meta name=\"dc:creator\" content=\"Erika\"/><meta name=\"ncc:tocItems\" content=\"9\"/></head>"
        + "<body><p>Vorwort.</p><h1>Erstes Kapitel</h1><p>Der <em>erste</em> Absatz.</p><p>Ein zweiter.</p>"
        + "<h2></h2><h2>Ein Abschnitt</h2><p>Ein letzter Satz.</p></body></html>";

    internal static string temp_dir()
    {
        // A Guid-named folder keeps test runs from sharing files.
        string dir = Path.Combine(Path.GetTempPath(), "ix_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    internal static double number(string text)
    {
        // The invariant culture makes 1.500 parse as 1.5 under any locale.
        return double.Parse(text, CultureInfo.InvariantCulture);
    }

    private static string[] file_names(string dir)
    {
        // Ordinal order keeps the expected name arrays independent of culture sorting rules.
        return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void start_Konvert_writes_a_spoken_book_beside_the_input()
    {
        string dir = temp_dir();
        File.WriteAllText(dir + "/buch.xml", book);
        string cwd = Directory.GetCurrentDirectory();
        // The input is given as the relative name buch.xml, so the current folder is set to dir
        // first and restored afterwards, since Konvert also changes it.
        Directory.SetCurrentDirectory(dir);
        new Konvert(new[] { "a,b,buch.xml" }).start_Konvert();
        Directory.SetCurrentDirectory(cwd);

        string output = dir + "/buch/";
        // Output goes to a folder named after the input without its extension. The smil files
        // count from 1, one per heading including the empty one, and the DTD named in the DOCTYPE
        // sits beside them.
        Assert.Equal(new[] { "master.smil", "mathml2.dtd", "ncc.html", "smil_1.smil", "smil_1.wav", "smil_2.smil", "smil_2.wav", "smil_3.smil", "smil_3.wav" }, file_names(output));
        string ncc = File.ReadAllText(output + "ncc.html");
        string master = File.ReadAllText(output + "master.smil");
        string[] headings = { "<h1 class=\"title\" id=\"ncc_id_1\">", "<h2 id=\"ncc_id_2\">", "<h2 id=\"ncc_id_3\">" };
        string[] titles = { "Erstes Kapitel", " . ", "Ein Abschnitt" };
        int[] phrases = { 3, 0, 2 };
        double total = 0;
        for (int n = 1; n <= 3; n++)
        {
            string smil = File.ReadAllText(output + "smil_" + n + ".smil");
            double dur = number(Regex.Match(smil, "dur=\"([0-9.]+)s\"").Groups[1].Value);
            // The WAV's length, from its 44-byte header at 44100 bytes per second, may exceed dur
            // by at most 1 ms and never fall short of it.
            Assert.InRange((new FileInfo(output + "smil_" + n + ".wav").Length - 44) / 44100.0 - dur, 0, 0.001);
            MatchCollection clips = Regex.Matches(smil, "clip-begin=\"npt=([0-9.]+)s\" clip-end=\"npt=([0-9.]+)s\"");
            Assert.Equal(phrases[n - 1], clips.Count);
            // Clips must follow one another without gaps: the first begins at 0 and each one
            // begins where the one before it ended.
            double end = 0;
            foreach (Match clip in clips)
            {
                Assert.Equal(end, number(clip.Groups[1].Value));
                end = number(clip.Groups[2].Value);
            }
            // The last clip must end within 1.5 ms of the smil's duration.
            Assert.InRange(end - dur, -0.0015, 0.0015);
            // The ncc heading's link gives the phrase id, and that same id must be a par in the
            // smil and the target of the master.smil ref.
            string phrase = Regex.Match(ncc, Regex.Escape(headings[n - 1]) + "<a href=\"smil_" + n + ".smil#(phrase_[0-9]+)\">" + titles[n - 1] + "</a>").Groups[1].Value;
            Assert.Contains("<par endsync=\"last\" id=\"" + phrase + "\">", smil);
            Assert.Contains("<ref title=\"" + titles[n - 1] + "\" src=\"smil_" + n + ".smil#" + phrase + "\" id=\"smil_" + n + "\"/>", master);
            total += dur;
        }
        Assert.Contains("<meta name=\"dc:creator\" content=\"Erika\"/>", ncc);
        // The match is case-insensitive so that the source's own tocItems would also be counted;
        // only one entry may remain, and it holds the 3 headings.
        Assert.Single(Regex.Matches(ncc, "ncc:tocItems", RegexOptions.IgnoreCase));
        Assert.Contains("<meta name=\"ncc:tocItems\" content=\"3\"/>", ncc);
        // totalTime is truncated to whole seconds in TimeSpan's hh:mm:ss form.
        Assert.Contains("<meta name=\"ncc:totalTime\" content=\"" + TimeSpan.FromSeconds((int)total) + "\"", ncc);
        // The source's dc:Title reaches master.smil under the lower-case name.
        Assert.Contains("<meta name=\"dc:title\" content=\"Mein Buch\"/>", master);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DaisyGenerator_links_each_heading_to_the_phrase_that_speaks_it()
    {
        string dir = temp_dir() + "/";
        ArrayList events = new ArrayList();
        // "#" makes an n_h1 event, an empty string a phrase marker, and anything else its text.
        // This gives two headings, and the first is followed by one paragraph.
        foreach (string text in new[] { "#", "", "Eins", "", "Ein Absatz.", "#", "", "Zwei" })
        {
            events.Add(new DaisyEvent { type = text == "#" ? DaisyEvent.Event_Types.n_h1 : text == "" ? DaisyEvent.Event_Types.n_smil_phrase : DaisyEvent.Event_Types.n_text, h_num = 1, text = text });
        }
        // Init sets the voice before any speech is made.
        SpeakVoice.Init();
        ixdavio::IxdaVio.DaisyGenerator generator = new ixdavio::IxdaVio.DaisyGenerator();
        generator.create_smils(events, dir);
        Assert.True(generator.create_ncc(events, dir + "ncc.html"));
        Assert.True(generator.create_mastersmil(events, dir + "master.smil"));

        // A heading's phrase is the first of its smil.
        MatchCollection links = Regex.Matches(File.ReadAllText(dir + "ncc.html") + File.ReadAllText(dir + "master.smil"), "(smil_[12]).smil#(phrase_[0-9]+)");
        // Two headings are each linked once from ncc.html and once from master.smil.
        Assert.Equal(4, links.Count);
        foreach (Match link in links)
        {
            // Each linked phrase must be the first par of the smil it names.
            Assert.Equal(link.Groups[2].Value, Regex.Match(File.ReadAllText(dir + link.Groups[1].Value + ".smil"), "<par endsync=\"last\" id=\"(phrase_[0-9]+)\">").Groups[1].Value);
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DaisyAutomat_gives_meta_pairs_and_a_phrase_with_its_text_per_heading_and_paragraph()
    {
        string dir = temp_dir();
        // The meta attributes still pair up when content comes before name, and the meta without a
        // name gives nothing. Vorher before the first heading and the li holding only a space give
        // nothing either.
        File.WriteAllText(dir + "/b.xml", "<html><head><meta content=\"T\" name=\"dc:Title\"/><meta http-equiv=\"x\" content=\"y\"/></head><body>"
            + "<p>Vorher</p><h3>Kopf <b>fett</b></h3><p>Eins <em>zwei</em>\n   drei</p><ul><li> </li><li>Punkt</li></ul></body></html>");
        ArrayList events = new DaisyAutomat(null).startAutomat(new SaxParser(new FileStream(dir + "/b.xml", FileMode.Open)).startParse());
        // Each event is shown as type, level, text and name=value. Inline b and em are joined into
        // the text, and the newline with its spaces collapses to one space.
        Assert.Equal(new[] {
            "meta_attr 0  name=dc:Title", "meta_attr 0  content=T",
            "tags 3  =", "n_smil_phrase 0  =", "n_text 0 Kopf fett =",
            "n_smil_phrase 0  =", "n_text 0 Eins zwei drei =",
            "n_smil_phrase 0  =", "n_text 0 Punkt =" },
            events.Cast<DaisyEvent>().Select(e => e.type + " " + e.h_num + " " + e.text + " " + e.attr_name + "=" + e.attr_value));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void WaveStreamReader_length_is_data_size_by_byte_rate_past_other_chunks()
    {
        string path = temp_dir() + "/a.wav";
        BinaryWriter w = new BinaryWriter(File.Create(path));
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size counts WAVE (4), the fmt chunk (8 + 16), the LIST chunk padded to 12, and
        // the data chunk's header (8) plus its 12000 bytes.
        w.Write(4 + 24 + 12 + 8 + 12000);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        // The fmt body is PCM, 1 channel, 8000 samples per second, byte rate 8000, block align 1
        // and 8 bits.
        w.Write(new short[] { 1, 1 }.SelectMany(BitConverter.GetBytes).ToArray());
        w.Write(8000);
        w.Write(8000);
        w.Write(new short[] { 1, 8 }.SelectMany(BitConverter.GetBytes).ToArray());
        // A chunk of odd size is padded to an even one.
        w.Write(Encoding.ASCII.GetBytes("LIST"));
        // The LIST chunk declares size 3 but 4 bytes are written, so the reader must skip size +
        // size % 2 = 4.
        w.Write(3);
        w.Write(new byte[4]);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(12000);
        w.Write(new byte[12000]);
        w.Close();

        WaveStreamReader wsr = new WaveStreamReader(path);
        // 12000 bytes at 8000 bytes per second give 1.5 s; the byte rate is read at offset 8 of
        // the fmt body.
        Assert.Equal(1.5, wsr.getLength());
        wsr.CloseWaveFile();
    }

    [Fact]
    public void WaveStreamReader_refuses_a_file_that_is_not_RIFF_WAVE()
    {
        string path = temp_dir() + "/a.wav";
        // The file starts with ID3 rather than RIFF, so the constructor closes it and throws.
        File.WriteAllText(path, "ID3 no wave");
        Assert.Throws<WaveStreamException>(() => new WaveStreamReader(path));
    }

    [Fact]
    public void concat_wav_files_joins_the_numbered_wavs_in_order_and_removes_them()
    {
        string dir = temp_dir() + "/";
        SpeakVoice.Init();
        // Speaking into named WAV files produces the parts to join.
        SpeakVoice.ReadFromBuffer("Eins.", dir + "1.wav");
        SpeakVoice.ReadFromBuffer("Zwei und drei.", dir + "2.wav");
        byte[] one = File.ReadAllBytes(dir + "1.wav");
        byte[] two = File.ReadAllBytes(dir + "2.wav");

        // From 0 as for a smil's first phrase: there is no 0.wav.
        new SmilGenerator().concat_wav_files(0, 2, dir, "smil_1.wav");

        // Only the joined file may remain in the folder.
        Assert.Equal(new[] { "smil_1.wav" }, file_names(dir));
        // Past the 44-byte headers, the joined samples must be those of 1.wav followed by those of
        // 2.wav.
        Assert.Equal(one.Skip(44).Concat(two.Skip(44)), File.ReadAllBytes(dir + "smil_1.wav").Skip(44));
    }

    // Runs IxdaVio.exe on the test book with settings of its own; returns its standard error.
    private static string run_IxdaVio(string dir, int val_options, int end_message, string argument)
    {
        // The settings key is laid out as a folder under this test's own registry root, with its
        // values in values.xml.
        string key = dir + "/registry/LocalMachine/software/mibebex-gmbh/ixmenia32";
        Directory.CreateDirectory(key);
        File.WriteAllText(key + "/values.xml", "<values><value name=\"ValOptions\" type=\"int\">" + val_options
            + "</value><value name=\"EndMessage\" type=\"int\">" + end_message + "</value></values>");
        File.WriteAllText(dir + "/buch.xml", book);
        // The argument is the given prefix joined to the full path of buch.xml and quoted as one
        // word.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxdaVio.exe") + "\" \"" + argument + dir + "/buch.xml\"");
        info.UseShellExecute = false;
        info.RedirectStandardError = true;
        // Mono reads the registry from this folder instead of its default store.
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = dir + "/registry";
        Process process = Process.Start(info);
        // The process gets two minutes at most, and a hung process is killed so that the test
        // fails instead of hanging.
        bool ended = process.WaitForExit(120000);
        if (!ended)
        {
            process.Kill();
        }
        // Standard error is read before the asserts so that it can serve as the failure message.
        string error = process.StandardError.ReadToEnd();
        Assert.True(ended);
        Assert.True(process.ExitCode == 0, error);
        return error;
    }

    [Fact]
    public void ValOptions_bit_11_turns_the_smil_audio_into_mp3()
    {
        string dir = temp_dir();
        // 0x800 is 2048, which is bit 11; EndMessage 1 is silent.
        run_IxdaVio(dir, 0x800, 1, "a,b,");
        Assert.Equal(new[] { "master.smil", "mathml2.dtd", "ncc.html", "smil_1.mp3", "smil_1.smil", "smil_2.mp3", "smil_2.smil", "smil_3.mp3", "smil_3.smil" }, file_names(dir + "/buch"));
        string smil = File.ReadAllText(dir + "/buch/smil_3.smil");
        // smil_3 holds 2 phrases, so two audio elements name its MP3.
        Assert.Equal(2, Regex.Matches(smil, "<audio src=\"smil_3.mp3\"").Count);
        Assert.DoesNotContain(".wav", smil);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void EndMessage_2_beeps_after_the_conversion()
    {
        string dir = temp_dir();
        // The beep is expected on standard error, starting with the bell character.
        Assert.Contains("\aBeep 400 Hz, 300 ms", run_IxdaVio(dir, 0, 2, "a,b,"));
        Assert.True(File.Exists(dir + "/buch/master.smil"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Window_mode_ends_by_itself_with_the_book_written()
    {
        string dir = temp_dir();
        // With only "a," the run shows the window; it must still end within the timeout and leave
        // the book written.
        run_IxdaVio(dir, 0, 1, "a,");
        Assert.True(File.Exists(dir + "/buch/master.smil"));
        Directory.Delete(dir, true);
    }
}
