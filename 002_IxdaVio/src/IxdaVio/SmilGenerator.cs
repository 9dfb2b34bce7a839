/*
 * Turns the event list into one smil file and one audio file per heading. Text events are gathered
 * into a buffer that is spoken as one phrase when a phrase marker, the next heading or the end of
 * the list arrives. Each phrase is synthesized to its own numbered wav and gets an audio clip
 * entry in the current smil. Closing a smil joins its phrase wavs into smil_N.wav, optionally
 * converts that to MP3, fills the timing placeholders and adds its length to daisy_time.
 * Init_create_MP3 must run before create_smils, and the NCC and master smil builders read smil_num
 * and daisy_time afterwards.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Security;
using AxWMPLib;
using Microsoft.Win32;
using DaisyGenerator;


namespace IxdaVio
{
    class SmilGenerator
    {
        #region vars
        private string smil_id = "";
        private string smil_file = "";
        private string audio_id = "";
        private string audio_file = "";
        private string h_num = "";
        private string phraseID = "";
        private string headline = "";
        /// <summary>
        /// Phrase buffer; both "" and " . " count as empty, so neither is spoken.
        /// </summary>
        private string text = "Titel";
        private string titel = "Titel";
        /// <summary>
        /// Holds the open smil's markup, placeholders included, until its audio length is known.
        /// </summary>
        private string output = "";
        private string ncc_id = "";
        /// <summary>
        /// Set by Init_create_MP3. It decides the audio src names written and whether the joined
        /// wav is converted and deleted.
        /// </summary>
        private bool createMP3;

        /// <summary>
        /// Number of smil files opened so far, one per heading, and the N in smil_N.
        /// </summary>
        public int smil_num;
        /// <summary>
        /// Sum of the lengths, as returned by getLength, of all smil audio files closed so far.
        /// </summary>
        public double daisy_time;
        private DaisyEvent d_event;
        private int phrase_num;
        /// <summary>
        /// Offset of the next clip within the current smil's joined audio; it is reset for each new
        /// smil and advanced by create_phrase_audio.
        /// </summary>
        private double smil_time;
        /// <summary>
        /// wav_num_start and wav_num_end bound the phrase numbers whose wavs concat_wav_files joins
        /// into the current smil's audio.
        /// </summary>
        private int wav_num_start;
        private int wav_num_end;
        #endregion

        #region methods
        /// <summary>
        /// alle verwendeten Daten auf null setzen
        /// </summary>
        /// <returns>immer true</returns>
        public bool var_to_null()
        {
            // Resets numbering, timing and buffers so each create_smils run starts from smil 1 and
            // phrase 0; titel and createMP3 keep their values.
            smil_id = "";
            smil_file = "";
            audio_id = "";
            audio_file = "";
            text = "";
            h_num = "";
            phraseID = "";
            headline = "";
            d_event = null;
            smil_num = 0;
            phrase_num = 0;
            smil_time = 0;
            wav_num_start = 0;
            wav_num_end = 0;
            output = "";
            daisy_time = 0;
            ncc_id = "";
            return true;
        }
        /// <summary>
        /// erstelle aus den übergebenen Ereignissen die smil-Dateien
        /// </summary>
        /// <param name="daisyEvents">Ereignisse</param>
        /// <param name="dir">Ausgabeverzeichniss der smil-Dateien</param>
        /// <returns>ok oder nicht ok</returns>
        public bool create_smils(ArrayList daisyEvents, string dir)
        {
            var_to_null();

            TextWriter smil_writer = null;
            for (int count = 0; count < daisyEvents.Count; count++)
            {
                d_event = (DaisyEvent)daisyEvents[count];

                //save head informations
                if (d_event.type == DaisyEvent.Event_Types.meta_attr)
                {
                    // Only the exact spellings dc:Title and dc:title are matched here, and the
                    // content is read from the very next event. The title found applies to smil
                    // headers opened after this point.
                    if (d_event.attr_name == "name" && (d_event.attr_value == "dc:Title" || d_event.attr_value == "dc:title"))
                    {
                        d_event = (DaisyEvent)daisyEvents[count + 1];
                        if (d_event.attr_name == "content")
                        {
                            titel = d_event.attr_value;
                        }
                    }
                }
                else if (d_event.type == DaisyEvent.Event_Types.tags)
                {
                    //letzte SMIL-Seite beenden, wenn vorhanden
                    if (text != " . " && text != "")
                    {
                        wav_num_end = phrase_num;
                        phraseID = "phrase_" + phrase_num;
                        create_phrase_audio(text, smil_writer, phraseID, audio_file, audio_id, dir, phrase_num, ref smil_time);
                        phrase_num++;
                        text = " . ";
                    }
                    // smil_writer is null before the first heading, so the first heading only
                    // opens a smil.
                    if (smil_writer != null)
                    {

                        this.output += "\t\t\t</seq>\r\n";
                        this.output += "\t\t</par>\r\n";
                        this.output += "\t</seq>\r\n</body>\r\n</smil>\r\n";
                        

                        // Audio is joined from this smil's phrases; a smil without one gets an empty
                        // recording.
                        if (wav_num_start <= wav_num_end)
                        {
                            concat_wav_files(wav_num_start, wav_num_end, dir, audio_file);
                        }
                      
                        // The length is taken from the joined wav before any MP3 conversion
                        // deletes it.
                        WaveStream.WaveStreamReader wsr = new WaveStream.WaveStreamReader(dir + audio_file);

                        double smil_audio_time = wsr.getLength();

                        wsr.CloseWaveFile();

                        if (create_MP3())
                        {
                            // Remove strips the four characters of .wav, so smil_3.wav becomes
                            // smil_3.mp3.
                            SpeakVoice.ConvertWavToMP3(dir + audio_file.Remove(audio_file.Length - 4) + ".mp3", dir + audio_file);
                            File.Delete(dir + audio_file);
                        }
                        

                        Time timesmil = new Time(smil_audio_time);
                        Time time = new Time(daisy_time);
                        // D2 and D3 zero-pad each Time field, so 5 seconds and 7 milliseconds
                        // print as 05 and 007.
                        string total_smil_time = string.Format("{0:D2}", timesmil.hours) + ":" + string.Format("{0:D2}", timesmil.minutes) + ":" + string.Format("{0:D2}", timesmil.seconds) + "." + string.Format("{0:D3}", timesmil.milli_seconds);
                        string total_smil_time_seconds = string.Format("{0:D1}", timesmil.seconds2) + "." + string.Format("{0:D3}", timesmil.milli_seconds2) + "s";
                        string total_daisy_time = string.Format("{0:D2}", time.hours) + ":" + string.Format("{0:D2}", time.minutes) + ":" + string.Format("{0:D2}", time.seconds) + "." + string.Format("{0:D3}", time.milli_seconds);

                        // The header placeholders can only be filled once the joined audio's
                        // length is known, which is why the markup waits in output until now.
                        output = output.Replace("%total_smil_time%", total_smil_time);
                        output = output.Replace("%total_smil_time_seconds%", total_smil_time_seconds);
                        // daisy_time still holds the total before this smil, so totalElapsedTime
                        // marks where the smil starts; the smil's length is added only afterwards.
                        output = output.Replace("%total_start_time%", total_daisy_time);

                        daisy_time += smil_audio_time;

                        //smil-Beende
                        smil_writer.Write(output);
                        smil_writer.Close();
                        output = "";
                    }

                    // Clip offsets restart at zero because the new smil gets its own audio file.
                    smil_time = 0;
                    smil_num++;
                    // Both bounds start at the current phrase number; only flushed phrases move
                    // wav_num_end up.
                    wav_num_start = phrase_num;
                    wav_num_end = phrase_num;
                    ncc_id = "ncc_id_" + smil_num;
                    smil_id = "smil_" + smil_num;
                    smil_file = smil_id + ".smil";
                    audio_file = smil_id + ".wav";
                    audio_id = "audio_" + count;

                    // The writer is opened now but receives the whole file only at close, after
                    // the placeholders are filled.
                    smil_writer = new StreamWriter(dir + smil_file);
                    //#anfang der aktuellen smil-Datei ( phrase_1 )
                    phraseID = "phrase_" + (phrase_num + 1); //+1 weil erste Headline
                    // create_smil_header reads the ncc_id and smil_id fields, so they must be set
                    // above first.
                    create_smil_header(phraseID, titel);
                    // The heading uses up one phrase number. From a fresh run, phrase_num 0 gives
                    // this smil the par id phrase_1 and leaves phrase_num at 1, so its first
                    // spoken phrase is numbered 1 as well.
                    phrase_num++;
                }
                else if (d_event.type == DaisyEvent.Event_Types.n_smil_phrase)
                {
                    // A marker speaks the buffer as one phrase; an empty buffer uses no number and
                    // writes no clip.
                    if (text != " . " && text != "")
                    {
                        wav_num_end = phrase_num;

                        audio_id = "audio_" + phrase_num;
                        phraseID = "phrase_" + phrase_num;
                        create_phrase_audio(text, smil_writer, phraseID, audio_file, audio_id, dir, phrase_num, ref smil_time);

                        phrase_num++;
                        text = " . ";
                    }

                }
                else if (d_event.type == DaisyEvent.Event_Types.n_text)
                {
                    // Texts are joined with " . " separators: from an empty buffer, A and then B
                    // give " . A . B".
                    text = text + " . " + d_event.text;
                }



            }

            // Text after the last marker is spoken into the last open smil.
            if (text != " . " && text != "")
            {
                audio_id = "audio_" + (daisyEvents.Count-1);
                wav_num_end = phrase_num;
                phraseID = "phrase_" + phrase_num;
                create_phrase_audio(text, smil_writer, phraseID, audio_file, audio_id, dir, phrase_num, ref smil_time);
                phrase_num++;
                text = " . ";
            }

            // The last smil is closed the same way as in the loop, because no later heading closes
            // it.
            if (smil_writer != null)
            {
                //smil-Datei schließen
                this.output += "\t\t\t</seq>\r\n";
                this.output += "\t\t</par>\r\n";
                this.output += "\t</seq>\r\n</body>\r\n</smil>\r\n";

                
                

                if (wav_num_start <= wav_num_end)
                {
                    concat_wav_files(wav_num_start, wav_num_end, dir, audio_file);
                }

                WaveStream.WaveStreamReader wsr = new WaveStream.WaveStreamReader(dir + audio_file);
                double smil_audio_time = wsr.getLength();

                wsr.CloseWaveFile();


                if (create_MP3())
                {
                    SpeakVoice.ConvertWavToMP3(dir + audio_file.Remove(audio_file.Length - 4) + ".mp3", dir + audio_file);
                    File.Delete(dir + audio_file);
                }

                Time timesmil = new Time(smil_audio_time);
                Time time = new Time(daisy_time);
                string total_smil_time = string.Format("{0:D2}", timesmil.hours) + ":" + string.Format("{0:D2}", timesmil.minutes) + ":" + string.Format("{0:D2}", timesmil.seconds)+ "." + string.Format("{0:D3}", timesmil.milli_seconds);
                string total_smil_time_seconds = string.Format("{0:D1}", timesmil.seconds2) + "." + string.Format("{0:D3}", timesmil.milli_seconds2) + "s";
                string total_daisy_time = string.Format("{0:D2}", time.hours) + ":" + string.Format("{0:D2}", time.minutes) + ":" + string.Format("{0:D2}", time.seconds) + "." + string.Format("{0:D3}", time.milli_seconds);

                output = output.Replace("%total_smil_time%", total_smil_time);
                output = output.Replace("%total_smil_time_seconds%", total_smil_time_seconds);
                output = output.Replace("%total_start_time%", total_daisy_time);
             

                daisy_time += smil_audio_time;


                smil_writer.Write(output);
                smil_writer.Close();
                output = "";

            }


            return true;
        }
        /// <summary>
        /// erstellt den kompletten Header der smil-Datei.
        /// </summary>
        /// <param name="phraseID">phraseID in der ncc.html</param>
        /// <param name="titel">Buchtitel</param>
        public void create_smil_header(string phraseID, string titel)
        {

            // Appends to output, so it must run while output is empty for the new smil. The three
            // %...% names are the placeholders that create_smils replaces at close.
            this.output += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";
            this.output += "<!DOCTYPE smil PUBLIC \"-//W3C//DTD SMIL 1.0//EN\" ";
            this.output += "\"http://www.w3.org/TR/REC-smil/SMIL10.dtd\">\r\n";
            this.output += "<smil>\r\n";
            this.output += "\t<head>\r\n";
            this.output += "\t\t<meta name=\"dc:title\" content=\"" + SecurityElement.Escape(titel) + "\"/>\r\n";
            this.output += "\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>\r\n";
            this.output += "\t\t<meta name=\"dc:identifier\" content=\"Unknown\"/>\r\n";
            this.output += "\t\t<meta name=\"ncc:generator\" content=\"SolroTixPC_MP3, MIBEBEX GmbH.\"/>\r\n";
            this.output += "\t\t<meta name=\"ncc:totalElapsedTime\" content=\"%total_start_time%\"/>\r\n";
            this.output += "\t\t<meta name=\"ncc:timeInThisSmil\" content=\"%total_smil_time%\"/>\r\n";
            this.output += "\t\t<layout>\r\n";
            this.output += "\t\t\t<region id=\"txtView\"/>\r\n";
            this.output += "\t\t</layout>\r\n";
            this.output += "\t</head>\r\n";
            this.output += "\t<body>\r\n";
            this.output += "\t<seq dur=\"%total_smil_time_seconds%\">\r\n";
            // The par id is the phraseID that ncc.html links to, and the text src points back to
            // ncc.html#ncc_id_N.
            this.output += "\t\t<par endsync=\"last\" id=\"" + phraseID + "\">\r\n";
            this.output += "\t\t<text src=\"ncc.html#" + ncc_id + "\" id=\"" + smil_id + "\"/>\r\n";
            this.output += "\t\t\t<seq>\r\n";

        }



        /// <summary>
        /// Synthetisiert den text und speichert ihn als wav-Datei unter dem namen phrase_num.wav ab, 
        /// anschließend wird die smil-Datei mit den Informationen ausgestattet
        /// </summary>
        /// <param name="text">vorgelesener Text</param>
        /// <param name="tw">TextWriter</param>
        /// <param name="phraseID">phrase_*</param>
        /// <param name="audio_file">name der audio-Datei</param>
        /// <param name="audio_id">audio_id</param>
        /// <param name="dir_path">output_dir</param>
        /// <param name="phrase_num">Anzahl der phrasen pro start bis ende</param>
        /// <param name="smil_time">Die Zeit der GesamtSmil bis zur aktuellen phrase</param>
        public void create_phrase_audio(string text, TextWriter tw, string phraseID, string audio_file, string audio_id, string dir_path, int phrase_num, ref double smil_time)
        {

            // Each phrase is synthesized to its own file named by its number, e.g. 7.wav, which
            // concat_wav_files later joins and deletes.
            string wav_path = dir_path + phrase_num + ".wav";
            SpeakVoice.ReadFromBuffer(text, wav_path);

            WaveStream.WaveStreamReader wsr = new WaveStream.WaveStreamReader(wav_path);

            double time = wsr.getLength();
            wsr.CloseWaveFile();

            // The clip spans the phrase's place in the joined audio. With smil_time 2.5 and a
            // phrase 1.2 long it runs from 2.5 to 3.7, and smil_time, passed by ref, becomes 3.7.
            double phrase_start = smil_time;
            double phrase_end = smil_time + time;
            smil_time = smil_time + time;


            Time ct_start = new Time(phrase_start);
            Time ct_end = new Time(phrase_end);

            //smil_phrase_audio
            if (create_MP3())
            {

                this.output += "\t\t\t\t<audio src=\"" + audio_file.Remove(audio_file.Length - 4) + ".mp3\" clip-begin=\"npt="
                     + string.Format("{0:D1}", ct_start.seconds2) + "." + string.Format("{0:D3}", ct_start.milli_seconds2) + "s\" clip-end=\"npt="
                    + string.Format("{0:D1}", ct_end.seconds2) + "." + string.Format("{0:D3}", ct_end.milli_seconds2) + "s\" id=\"kphrase_"
                     + (phrase_num + 1) + "\"/>\r\n";
            }
            else
            {
                this.output += "\t\t\t\t<audio src=\"" + audio_file + "\" clip-begin=\"npt="
                     + string.Format("{0:D1}", ct_start.seconds2) + "." + string.Format("{0:D3}", ct_start.milli_seconds2) + "s\" clip-end=\"npt="
                    + string.Format("{0:D1}", ct_end.seconds2) + "." + string.Format("{0:D3}", ct_end.milli_seconds2) + "s\" id=\"kphrase_"
                     + (phrase_num + 1) + "\"/>\r\n";
            }
        }


        /// <summary>
        /// fügt die wav-Dateien wav_num_start bis wav_num_end zu einer audio-Datei zusammen
        /// </summary>
        /// <param name="wav_num_start">erste Nummer</param>
        /// <param name="wav_num_end">letzte Nummer</param>
        /// <param name="dir_path">output_dir</param>
        /// <param name="audio_file">name der audio-Datei</param>
        public void concat_wav_files(int wav_num_start, int wav_num_end, string dir_path, string audio_file)
        {

            int i = 0;

            string wav_out_path = dir_path + audio_file;
            string saveplay = "";
            string temp_wav_file = "";

            // Joining works through SpeakVoice markup: each step renders temp_(i-1) followed by
            // i.wav into temp_i. The first step renders an empty string, so the wav numbered
            // wav_num_start itself is never played.
            for (i = wav_num_start; i <= wav_num_end; i++)
            {
                saveplay = "";

                if (i > wav_num_start)
                {
                    saveplay = "<play file=\"" + dir_path + "temp_" + (i - 1) + ".wav\"></play>";
                    saveplay = saveplay + " <play file=\"" + dir_path + i + ".wav\"></play>";
                }

                SpeakVoice.ReadFromBuffer(saveplay, dir_path + "temp_" + i + ".wav");
                //warten für lesezugriff
                Thread.Sleep(10);

                // Intermediate temps are deleted once the next one exists; the last two are kept
                // for the steps after the loop.
                if (i > wav_num_start && i < wav_num_end)
                {
                    File.Delete(dir_path + "temp_" + (i - 1) + ".wav");
                    Thread.Sleep(5);
                }
            }

            // Trace for 4 to 6: temp_4 comes from the empty string, temp_5 is temp_4 plus 5.wav,
            // temp_6 is temp_5 plus 6.wav, and temp_4 is deleted at step 5. temp_6 is rendered
            // into the output file, then temp_6 and temp_5 are deleted.
            SpeakVoice.ReadFromBuffer("<play file=\"" + dir_path + "temp_" + wav_num_end + ".wav\"></play>", wav_out_path);
            File.Delete(dir_path + "temp_" + wav_num_end + ".wav");
            Thread.Sleep(5);
            File.Delete(dir_path + "temp_" + (wav_num_end - 1) + ".wav");
            Thread.Sleep(5);

            // Removes every numbered phrase wav in the range and any temp left over; File.Delete
            // does not fail on a file that is already gone.
            for (i = wav_num_start; i <= wav_num_end; i++)
            {
                temp_wav_file = dir_path + i + ".wav";
                File.Delete(temp_wav_file);
                Thread.Sleep(5);
                File.Delete(dir_path + "temp_" + i + ".wav");
            }
        }

        private bool create_MP3()
        {
            return createMP3;
        }

        public bool Init_create_MP3()
        {
            // Reads the ValOptions DWORD from HKLM and tests bit 11. A value of 2048 shifted right
            // by 11 is 1, which is odd, so MP3 output is on; 0 gives 0 and leaves it off.
            RegistryKey rk = Registry.LocalMachine;
            rk = rk.OpenSubKey(@"SOFTWARE\MIBEBEX-GMBH\IxmeNia32");
            int val = (int)rk.GetValue("ValOptions");
            rk.Close();
            val = val >> 11;

            if ((val % 2) == 0)
            {
                createMP3 = false;
            }

            else
            {
                createMP3 = true;
            }

            // The return value is always false; the only result is the createMP3 field.
            return false;
        }
        #endregion
    }
}//end namespace
