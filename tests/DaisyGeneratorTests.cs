/*
 * Runs the DaisyGenerator program end to end on real audio and checks its clock arithmetic.
 * make_mp3 speaks each sentence with espeak-ng and encodes it with lame, so the expected lengths
 * come from the WAV files. The list file names a source folder, a book folder and a title, then
 * gives a heading level, a heading and an MP3 path for each track. The test invokes the program's
 * entry point in-process and reads back the smil files, ncc.html and master.smil that it wrote.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using DaisyGenerator;
using Xunit;

public class DaisyGeneratorTests
{
    // Speaks a sentence into a WAV and encodes it as MP3; returns the WAV's length in seconds.
    private static double make_mp3(string mp3, string sentence)
    {
        Process.Start("espeak-ng", "-v de -w " + mp3 + ".wav \"" + sentence + "\"").WaitForExit();
        Process.Start("lame", "--quiet " + mp3 + ".wav " + mp3).WaitForExit();
        // The length assumes a 44-byte header and 44100 bytes per second, which is espeak-ng's
        // 22050 Hz 16-bit mono output; a file of 88244 bytes gives 2.0 seconds.
        return (new FileInfo(mp3 + ".wav").Length - 44) / 44100.0;
    }

    private static double seconds(string text, string pattern)
    {
        string value = Regex.Match(text, pattern).Groups[1].Value;
        // Clock values such as 00:00:02.125 go through TimeSpan and plain ones such as 2.125
        // through double; the invariant culture keeps the dot as the decimal separator.
        return value.Contains(":") ? TimeSpan.Parse(value, CultureInfo.InvariantCulture).TotalSeconds : double.Parse(value, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void Main_builds_the_book_from_the_list_file()
    {
        string dir = Path.Combine(Path.GetTempPath(), "dg_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir + "/src");
        Directory.CreateDirectory(dir + "/other");
        double[] wav = { make_mp3(dir + "/src/a.mp3", "Das erste Kapitel."), make_mp3(dir + "/other/b.mp3", "Zwei."), make_mp3(dir + "/other/c.mp3", "Der dritte Teil ist länger als die anderen.") };
        // The other folder is written with backslashes, while a.mp3 is listed relative to the
        // source folder as .\a.mp3.
        string other = dir.Replace('/', '\\') + "\\other\\";
        // The triples check three cases: an escaped first heading, the $not title$ heading that is
        // expected to come out as the file name b.mp3, and the $MP3 - File$ heading that is
        // expected to be kept as written.
        File.WriteAllLines(dir + "/list.txt", new[] { dir + "/src/", "Buch", "Mein & Buch", "1", "Kapitel <eins> & \"zwei\"", ".\\a.mp3", "2", "$not title$", other + "b.mp3", "3", "$MP3 - File$", other + "c.mp3" });

        // Run from another folder: a ".\\" entry is still read and deleted in the source folder.
        typeof(Time).Assembly.EntryPoint.Invoke(null, new object[] { new[] { dir + "/list.txt" } });

        string book = dir + "/src/Buch/";
        string[] copies = Array.ConvertAll(Directory.GetFiles(book, "*.mp3"), Path.GetFileName);
        Array.Sort(copies);
        Assert.Equal(new[] { "a.mp3", "b.mp3", "c.mp3" }, copies);
        // a.mp3 and b.mp3 are expected to be gone from where they were listed, while c.mp3 is
        // expected to stay.
        Assert.False(File.Exists(dir + "/src/a.mp3"));
        Assert.False(File.Exists(dir + "/other/b.mp3"));
        Assert.True(File.Exists(dir + "/other/c.mp3"));
        double elapsed = 0;
        string[] titles = { "Kapitel &lt;eins&gt; &amp; &quot;zwei&quot;", "b.mp3", "$MP3 - File$" };
        for (int i = 0; i < 3; i++)
        {
            // Here smil files are numbered from 0, one per track.
            string smil = File.ReadAllText(book + "smil_" + i + ".smil");
            double dur = seconds(smil, "dur=\"([0-9.]+)s\"");
            // lame's padding makes an MP3 a little longer than its WAV.
            Assert.InRange(dur - wav[i], 0, 0.2);
            // timeInThisSmil is in clock form and must match dur to three decimals.
            Assert.Equal(dur, seconds(smil, "timeInThisSmil\" content=\"([0-9:.]+)"), 3);
            Assert.Contains("clip-end=\"npt=" + dur.ToString("0.000", CultureInfo.InvariantCulture) + "s\"", smil);
            // totalElapsedTime must equal the summed lengths of the earlier tracks within 2 ms, so
            // the first track has 0.
            Assert.InRange(seconds(smil, "totalElapsedTime\" content=\"([0-9:.]+)") - elapsed, -0.002, 0.002);
            Assert.Contains("<meta name=\"title\" content=\"" + titles[i] + "\"/>", smil);
            elapsed += dur;
        }
        string ncc = File.ReadAllText(book + "ncc.html");
        // Only the first heading carries class="title", and each heading links to the smil_id of
        // its own smil.
        Assert.Contains("<h1 class=\"title\" id=\"ncc_id_0\"><a href=\"smil_0.smil#smil_id_0\">" + titles[0] + "</a></h1>", ncc);
        Assert.Contains("<meta name=\"dc:title\" content=\"Mein &amp; Buch\"/>", ncc);
        Assert.Contains("<h2 id=\"ncc_id_1\"><a href=\"smil_1.smil#smil_id_1\">b.mp3</a></h2>", ncc);
        Assert.Contains("<h3 id=\"ncc_id_2\"><a href=\"smil_2.smil#smil_id_2\">c.mp3</a></h3>", ncc);
        // totalTime counts whole seconds, so the sum is truncated: 7.9 s gives 00:00:07.
        Assert.Contains("ncc:totalTime\" content=\"" + TimeSpan.FromSeconds((int)elapsed).ToString() + "\"", ncc);
        string master = File.ReadAllText(book + "master.smil");
        // master.smil refers to whole smil files with no fragment and gives one master_n id per
        // track.
        Assert.Contains("<ref title=\"" + titles[0] + "\" src=\"smil_0.smil\" id=\"master_0\"/>", master);
        Assert.Contains("<ref title=\"b.mp3\" src=\"smil_1.smil\" id=\"master_1\"/>", master);
        Assert.Contains("<ref title=\"$MP3 - File$\" src=\"smil_2.smil\" id=\"master_2\"/>", master);

        // A book of one track has that track's heading alone, as the title.
        File.WriteAllLines(dir + "/one.txt", new[] { dir + "/other/", "Eins", "Ein Buch", "1", "Nur eins", other + "c.mp3" });
        typeof(Time).Assembly.EntryPoint.Invoke(null, new object[] { new[] { dir + "/one.txt" } });
        string one = File.ReadAllText(dir + "/other/Eins/ncc.html");
        // Exactly one h1-h6 element is expected, and it carries the track's heading rather than
        // the book title.
        Assert.Single(Regex.Matches(one, "<h[1-6] "));
        Assert.Contains("<h1 class=\"title\" id=\"ncc_id_0\"><a href=\"smil_0.smil#smil_id_0\">Nur eins</a></h1>", one);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Time_gives_clock_parts_and_whole_seconds_with_milliseconds()
    {
        // 3725.5 s splits into 1 h (3600), 2 min (120), 5 s and 500 ms, while seconds2 keeps all
        // 3725 whole seconds.
        Time t = new Time(3725.5);
        Assert.Equal(new[] { 1, 2, 5, 500 }, new[] { t.hours, t.minutes, t.seconds, t.milli_seconds });
        Assert.Equal(new[] { 3725, 500 }, new[] { t.seconds2, t.milli_seconds2 });
    }
}
