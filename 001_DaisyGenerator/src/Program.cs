/*
 * Builds a DAISY 2.02 talking book in a new folder from a list file named by the first
 * command-line argument. The list holds the source folder, the output folder name and the book
 * title on its first three lines. After that comes one three-line block per audio file: heading
 * level, title and file path. Main copies each listed file into the output folder, then writes one
 * SMIL file per block while summing the measured durations. Only then does it write ncc.html and
 * master.smil, which both need the total length. The files link to each other by index: heading
 * ncc_id_i, file smil_i.smil and its text element smil_id_i.
 */
using System;
using System.IO;
using System.Security;
using System.Text;

namespace DaisyGenerator
{
    class Program
    {
        // #################### Hauptprogramm ####################
        static void Main(string[] args)
        {
            // Variablen für Verzeichnispfad
            String dir_name = "";
            // path is the source folder from list entry 0 and new_path the output folder built
            // from it; get_file_paths fills both.
            String path = "";
            String new_path = "";


            // Variablen für Parameterliste + Daten
            String[] lines;
            // Running total in seconds: each create_smil_file call receives the sum of the earlier
            // files and returns it with its own length added.
            double daisy_length = 0;
            String daisy_title = "";
            String mp3_list;

            // ########## Parameter - Prüfung ##########
            // Parameter - Prüfung ob Parameter übergeben worden sind


            if (args.GetLength(0) < 1)
            {
                System.Console.WriteLine("Sie haben keinen Parameter übergeben");
                // With no list file there is nothing to do; ReadLine keeps the console open until
                // Enter is pressed.
                System.Console.ReadLine();
                return;
            }
            // Only the first argument is used; any further ones are just echoed below.
            mp3_list = args[0];

            // Ausgabe der Parameter
            System.Console.WriteLine("Übergebene Parameter:");
            foreach (String s in args)
            {
                System.Console.WriteLine(s);
            }
            System.Console.WriteLine("Ende der Parameterliste:");


            // ##### Einlesen der Parameterliste #####
            lines = System.IO.File.ReadAllLines(mp3_list, System.Text.Encoding.Default);


            // ############### Deklaration von Variablen ###############
            int mp3_num = (lines.GetLength(0) - 3) / 3;

            // Must run before the copy loop, because it creates new_path, the folder the audio
            // files are copied into. It throws when the list has fewer than two lines.
            get_file_paths(ref dir_name, ref path, ref new_path, ref lines);

            // ############### Globale Metainformationen auslesen ###############
            // Titles are escaped where they are read, so & < > and quotes stay text in the XML files.
            daisy_title = SecurityElement.Escape(lines[2]);

            int x = -3;

            // ############### Kopieren aller MP3-Dateien ###############
            foreach (String s in lines)
            {
                x++;

                if (x % 3 == 0 && x > 0)
                {
                    String source = s;
                    System.Console.WriteLine(get_path(s));

                    // A folder part of .\, with up to three leading spaces, is resolved against
                    // the source folder. Any other path is copied as written, including a bare
                    // file name, whose folder part is empty; File.Copy resolves such a relative
                    // path against the working directory.
                    if (get_path(s).Equals(@".") || get_path(s).Equals(@".\") || get_path(s).Equals(@" .\") || get_path(s).Equals(@"  .\") || get_path(s).Equals(@"   .\"))
                    {
                        source = path + get_file_name(s);
                        // The copy keeps only the file name and overwrites a same-named file
                        // already in the output folder, so two blocks with the same file name end
                        // up as one file.
                        System.IO.File.Copy(source, new_path + get_file_name(s), true);
                    }
                    else
                    {
                        System.IO.File.Copy(s, new_path + get_file_name(s), true);
                    }

                    // Unless the block's title line is the marker "$MP3 - File$", the listed
                    // source file is deleted after copying, a relative one in the source folder.
                    if (!lines[x + 1].Equals("$MP3 - File$"))
                    {
                        // source holds the path actually copied from, so the delete removes that
                        // same file.
                        System.IO.File.Delete(source);
                    }
                }
            }

            // ############### SMIL-Dateien erstellen ###############
            for (int i = 0; i < mp3_num; i++)
            {
                // Runs after all copies because the duration is measured on the copy in new_path.
                // Each call gets the file name from entry i*3+5, the escaped title from i*3+4 and
                // the running total so far.
                daisy_length = create_smil_file(new_path, i, get_file_name(lines[i * 3 + 5]), daisy_length, daisy_title, SecurityElement.Escape(lines[i * 3 + 4]));
            }

            // ############### ncc.html-Datei erstellen ###############
            create_ncc_file(new_path, mp3_num, lines, daisy_title, daisy_length);


            // ############### master.smil erstellen ###############
            create_master_smil_file(new_path, mp3_num, lines, daisy_title, daisy_length);
        }

        // ##################### Erstellung der ncc.html-Datei #####################
        private static void create_ncc_file(String path, int mp3_num, String[] mp3_paths, String daisy_title, double daisy_length)
        {
            // The book length from the SMIL pass, split into hours, minutes and seconds for
            // ncc:totalTime.
            Time total_time = new Time(daisy_length);
            // A StreamWriter built from a path alone creates or overwrites the file and writes
            // UTF-8, which matches the declared encoding.
            TextWriter tw = new StreamWriter(path + "ncc.html");
            DateTime date = System.DateTime.Now;

            // ##### Erstellung des Kopfes #####
            tw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            tw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            tw.WriteLine("<html xml:lang=\"de\" lang=\"de\" xmlns=\"http://www.w3.org/1999/xhtml\">");
            tw.WriteLine("\t<head>");
            tw.WriteLine("\t<title>" + daisy_title + "</title>");
            tw.WriteLine("\t\t<meta http-equiv=\"Content-type\" content=\"text/html; charset=utf-8\"/>");
            tw.WriteLine("\t\t<meta name=\"content-type\" content=\"text/html; charset=utf-8\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:creator\" content=\"TMspeakdocu PC-MP3\"/>");
            // Today's local date, zero-padded to the yyyy-mm-dd form the scheme names.
            tw.WriteLine("\t\t<meta name=\"dc:date\" content=\"" + string.Format("{0:D4}", date.Year) + "-" + string.Format("{0:D2}", date.Month) + "-" + string.Format("{0:D2}", date.Day) + "\" scheme=\"yyyy-mm-dd\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:identifier\" content=\"Unknown\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:language\" content=\"de\" scheme=\"ISO 639\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:publisher\" content=\"Unknown\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:source\" content=\"ISBN\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:title\" content=\"" + daisy_title + "\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:charset\" content=\"utf-8\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:generator\" content=\"TMspeakDocuPC_MP3, Beispielfirma AG.\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:narrator\" content=\"Beispielstudio\"/>");
            // One table-of-contents item per block, since each block gets exactly one heading
            // below.
            tw.WriteLine("\t\t<meta name=\"ncc:tocItems\" content=\"" + mp3_num + "\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:pageFront\" content=\"0\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:pageNormal\" content=\"0\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:pageSpecial\" content=\"0\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:maxPageNormal\" content=\"0\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:multimediaType\" content=\"audioNCC\"/>");
            // Hours are padded to two digits but not capped, so 100 hours prints three digits.
            tw.WriteLine("\t\t<meta name=\"ncc:totalTime\" content=\"" + string.Format("{0:D2}", total_time.hours) + ":" + string.Format("{0:D2}", total_time.minutes) + ":" + string.Format("{0:D2}", total_time.seconds) + "\" scheme=\"hh:mm:ss\"/>");
            tw.WriteLine("\t</head>");


            // ##### Erstellung des Bodys #####
            tw.WriteLine("\t<body>");

            // Block i is read from entries i*3+3 (heading level, put into the tag name as given),
            // i*3+4 (title) and i*3+5 (file path).
            for (int i = 0; i < mp3_num; i++)
            {
                String current_title;
                String current_path;
                String current_h_num;

                // Both marker strings contain none of the characters Escape replaces, so the
                // comparisons below still match after escaping.
                current_title = SecurityElement.Escape(mp3_paths[i * 3 + 4]);
                current_path = mp3_paths[i * 3 + 5];
                current_h_num = mp3_paths[i * 3 + 3];

                // Only the first heading gets class="title".
                if (i == 0)
                {
                    // Either marker makes the heading show the file name instead, e.g.
                    // C:\audio\kap1.mp3 shows kap1.mp3.
                    if (current_title == "$not title$" || current_title == "$MP3 - File$")
                    {
                        // smil_id_i is the id of the text element in smil_i.smil, which points
                        // back to ncc_id_i.
                        tw.WriteLine("\t\t<h" + current_h_num + " class=\"title\" id=\"ncc_id_" + i + "\"><a href=\"smil_" + i + ".smil#smil_id_" + i + "\">" + get_file_name(current_path) + "</a></h" + current_h_num + ">");
                    }
                    else
                    {
                        tw.WriteLine("\t\t<h" + current_h_num + " class=\"title\" id=\"ncc_id_" + i + "\"><a href=\"smil_" + i + ".smil#smil_id_" + i + "\">" + current_title + "</a></h" + current_h_num + ">");
                    }
                }
                else
                {
                    if (current_title == "$not title$" || current_title == "$MP3 - File$")
                    {
                        tw.WriteLine("\t\t<h" + current_h_num + " id=\"ncc_id_" + i + "\"><a href=\"smil_" + i + ".smil#smil_id_" + i + "\">" + get_file_name(current_path) + "</a></h" + current_h_num + ">");
                    }
                    else
                    {
                        tw.WriteLine("\t\t<h" + current_h_num + " id=\"ncc_id_" + i + "\"><a href=\"smil_" + i + ".smil#smil_id_" + i + "\">" + current_title + "</a></h" + current_h_num + ">");
                    }

                }

            }

            tw.WriteLine("\t</body>");
            tw.WriteLine("</html>");

            tw.Close();
        }

        // ########## Erstellung der smil-Datei ##########
        private static double create_smil_file(String path, int smil_num, String mp3_path, double daisy_length, String daisy_title, String smil_title)
        {
            // path is the output folder and mp3_path the bare file name, so this measures the copy
            // made in Main.
            double mp3_length = MP3_Time.getMP3Length(path + mp3_path);

            Time real_time = new Time(mp3_length);

            // The length of all earlier files, written as ncc:totalElapsedTime, so the first SMIL
            // file shows 00:00:00.000.
            Time total_time = new Time(daisy_length);

            // Erstellen und Öffnen einer smil-Datei
            TextWriter tw = new StreamWriter(path + @"smil_" + smil_num + ".smil");

            // ##### Kopf #####
            tw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            tw.WriteLine("<!DOCTYPE smil PUBLIC \"-//W3C//DTD SMIL 1.0//EN\" \"http://www.w3.org/TR/REC-SMIL/SMIL10.dtd\">");
            tw.WriteLine("<smil>");
            tw.WriteLine("\t<head>");
            tw.WriteLine("\t\t<meta name=\"dc:title\" content=\"" + daisy_title + "\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:identifier\" content=\"Unknown\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:generator\" content=\"TMspeakDocuPC_MP3, Beispielfirma AG.\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:totalElapsedTime\" content=\"" + string.Format("{0:D2}", total_time.hours) + ":" + string.Format("{0:D2}", total_time.minutes) + ":" + string.Format("{0:D2}", total_time.seconds) + "." + string.Format("{0:D3}", total_time.milli_seconds) + "\"/>");
            // Head times use hh:mm:ss.mmm, e.g. 3725.5 s as 01:02:05.500. The body writes the same
            // length as seconds2.milli_seconds2, i.e. 3725.500s, for seq dur and the audio
            // clip-end.
            tw.WriteLine("\t\t<meta name=\"ncc:timeInThisSmil\" content=\"" + string.Format("{0:D2}", real_time.hours) + ":" + string.Format("{0:D2}", real_time.minutes) + ":" + string.Format("{0:D2}", real_time.seconds) + "." + string.Format("{0:D3}", real_time.milli_seconds) + "\"/>");
            // Here only "$not title$" falls back to the file name; "$MP3 - File$" is written as
            // the title text itself.
            if (smil_title != "$not title$")
            {
                tw.WriteLine("\t\t<meta name=\"title\" content=\"" + smil_title + "\"/>");
            }
            else
            {
                tw.WriteLine("\t\t<meta name=\"title\" content=\"" + mp3_path + "\"/>");
            }
            
            tw.WriteLine("\t\t<layout>");
            tw.WriteLine("\t\t\t<region id=\"txtView\"/>");
            tw.WriteLine("\t\t</layout>");
            tw.WriteLine("\t</head>");


            // ##### Body #####
            tw.WriteLine("\t<body>");
            // seq - Anfang
            tw.WriteLine("\t\t<seq dur=\"" + string.Format("{0:D1}", real_time.seconds2) + "." + string.Format("{0:D3}", real_time.milli_seconds2) + "s\">");
            // par - Anfang
            tw.WriteLine("\t\t\t<par endsync=\"last\">");
            // Text 
            tw.WriteLine("\t\t\t\t<text src=\"ncc.html#ncc_id_" + smil_num + "\" id=\"smil_id_" + smil_num + "\" />");
            // innere seq
            tw.WriteLine("\t\t\t\t<seq>");
            // Audio
            tw.WriteLine("\t\t\t\t\t<audio src=\"" + mp3_path + "\" clip-begin=\"npt=0.000s\" clip-end=\"npt=" + string.Format("{0:D1}", real_time.seconds2) + "." + string.Format("{0:D3}", real_time.milli_seconds2) + "s\" id=\"kphrase" + smil_num + "\"/>");
            // innere seq - Ende
            tw.WriteLine("\t\t\t\t</seq>");
            // par - Ende
            tw.WriteLine("\t\t\t</par>");
            // seq - Ende
            tw.WriteLine("\t\t</seq>");
            tw.WriteLine("\t</body>");
            tw.WriteLine("</smil>");

            // Speichern und schließen
            tw.Close();

            // Gesamtlänge wird um MP3 - Länge erweitert
            daisy_length += mp3_length;


            // The returned total becomes daisy_length for the next block. After the last block it
            // is the book length for ncc.html and master.smil.
            return daisy_length;
        }

        // ########## Erstellung der master.smil-Datei ##########
        private static void create_master_smil_file(String path, int mp3_num, String[] mp3_paths, String daisy_title, double daisy_length)
        {
            // timeInThisSmil here is the whole book's length, because master.smil references every
            // SMIL file.
            Time total_time = new Time(daisy_length);
            TextWriter tw = new StreamWriter(path + "master.smil");
            DateTime date = System.DateTime.Now;

            // ##### Erstellung des Kopfes #####
            tw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            tw.WriteLine("<!DOCTYPE smil PUBLIC \"-//W3C//DTD SMIL 1.0//EN\" \"http://www.w3.org/TR/REC-SMIL/SMIL10.dtd\">");
            tw.WriteLine("<smil>");
            tw.WriteLine("\t<head>");
            tw.WriteLine("\t\t<meta name=\"dc:title\" content=\"" + daisy_title + "\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>");
            tw.WriteLine("\t\t<meta name=\"dc:identifier\" content=\"Unknown\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:generator\" content=\"TMspeakDocuPC_MP3, Beispielfirma AG.\"/>");
            tw.WriteLine("\t\t<meta name=\"ncc:timeInThisSmil\" content=\"" + string.Format("{0:D2}", total_time.hours) + ":" + string.Format("{0:D2}", total_time.minutes) + ":" + string.Format("{0:D2}", total_time.seconds) + "." + string.Format("{0:D3}", total_time.milli_seconds) + "\"/>");
            tw.WriteLine("\t\t<layout>");
            tw.WriteLine("\t\t\t<region id=\"txtView\"/>");
            tw.WriteLine("\t\t</layout>");
            tw.WriteLine("\t</head>");


            // ##### Erstellung des Bodys #####
            tw.WriteLine("\t<body>");

            // One ref per block in list order, pointing at smil_i.smil; the title falls back to
            // the file name only for "$not title$".
            for (int i = 0; i < mp3_num; i++)
            {
                String current_title;
                String current_path;
                String current_h_num;

                current_title = SecurityElement.Escape(mp3_paths[i * 3 + 4]);
                current_path = mp3_paths[i * 3 + 5];
                current_h_num = mp3_paths[i * 3 + 3];

                if (current_title == "$not title$")
                {
                    tw.WriteLine("\t\t<ref title=\"" + get_file_name(current_path) + "\" src=\"smil_" + i + ".smil\" id=\"master_" + i + "\"/>");
                }
                else
                {
                    tw.WriteLine("\t\t<ref title=\"" + current_title + "\" src=\"smil_" + i + ".smil\" id=\"master_" + i + "\"/>");
                }
            }

            tw.WriteLine("\t</body>");
            tw.WriteLine("</smil>");

            tw.Close();
        }


        // ##### Erstellt aus einem Pfad (Verzeichnispfad und genutzte Datei) einen Verzeichnisnamen
        private static String get_dir_name(string first_file)
        {
            string[] wordArray = first_file.Split(new Char[1] { '\\' });
            int words = wordArray.GetLength(0);
            string dir_name = wordArray[words - 1];
            return dir_name.Substring(0, dir_name.Length - 8);
        }

        // ##### Gibt den Pfad einer Datei zurück
        private static String get_path(String first_file)
        {
            // Keeps everything up to and including the last backslash, e.g. C:\audio\kap1.mp3
            // gives C:\audio\. It returns an empty string when there is no backslash.
            return first_file.Substring(0, first_file.LastIndexOf(@"\") + 1);
        }

        // ##### Gibt den Dateinamen mit Extension zurück
        private static String get_file_name(String path)
        {
            // Takes what follows the last backslash, e.g. kap1.mp3, or the whole string when there
            // is none.
            return path.Substring(path.LastIndexOf(@"\") + 1);
        }

        // ##### Variablen für die Pfade setzen
        private static void get_file_paths(ref String dir_name, ref String path, ref String new_path, ref String[] lines)
        {
            foreach (String s in lines)
            {
                System.Console.WriteLine(s);
            }
            // Entry 1 names the output folder and entry 0 is the source folder. new_path is plain
            // concatenation, so entry 0 should end with a backslash: C:\in\ plus Buch gives
            // C:\in\Buch\.
            dir_name = lines[1];
            path = lines[0];
            new_path = path + dir_name + "\\";
            // CreateDirectory does nothing if the folder already exists, so a rerun writes into
            // the same folder and overwrites its files.
            System.IO.Directory.CreateDirectory(new_path);
        }

    }
}
