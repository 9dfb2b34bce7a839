using System;
using System.IO;
using System.Collections;
using System.Security;
using DaisyGenerator;

namespace IxdaVio
{
	/// <summary>
	/// Builds the DAISY files from one event list. The three create methods share the fields below
	/// as a running state.
	/// </summary>
	class DaisyGenerator
	{
		#region Values
		private DaisyEvent d_event;
		private int smil_num;
		private int phrase_num;
		private double smil_time;
		private int wav_num_start;
		private int wav_num_end;
		private string smil_id = "";
		private string smil_file = "";
		private string audio_id = "";
		private string audio_file = "";
		private string h_num = "";
		private string phraseID = "";
		private string headline = "";
		private string text = "";
		#endregion

		/// <summary>
		/// Method for setting some values to null
		/// </summary> 
		public bool var_to_null()
		{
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
			return true;
		}
	
		/// <summary>
		/// Method for creating and filling ncc.html 
		/// </summary>
		/// <param name="daisyEvents">Array with all DaisyEvents starting with n</param>
		/// <param name="file_path">Path to where to save the ncc.html</param>
		public bool create_ncc(ArrayList daisyEvents, string file_path)
		{
			var_to_null();
			TextWriter tw = new StreamWriter(file_path);
			create_ncc_header(tw);
			// Sections are numbered from 1, so the first heading links to smil_1.smil.
			for(int i = 0; i < daisyEvents.Count; i++)
			{
				d_event = (DaisyEvent)daisyEvents[i];
				switch(d_event.type)
				{
					// A heading must be followed by an n_smil_phrase event and then an n_text
					// event. Otherwise false is returned. The index skips past both so they are
					// not handled again in this loop.
					case DaisyEvent.Event_Types.n_h1: i++;
						smil_num++;
						h_num = d_event.h_num + "";
						if (i + 1 >= daisyEvents.Count)
						{
							tw.Close();
							return false;
						}
						d_event =  (DaisyEvent)daisyEvents[i];
						i++;
						if (d_event.type == DaisyEvent.Event_Types.n_smil_phrase)
						{
							phrase_num++;
							d_event = (DaisyEvent)daisyEvents[i];
						}
						else
						{
							tw.Close();
							return false;
						}
						if (d_event.type == DaisyEvent.Event_Types.n_text)
						{
							headline = d_event.text;
						}
						else
						{
							tw.Close();
							return false;
						}
						smil_id = "smil_" + smil_num;
						smil_file = smil_id + ".smil";
						// The heading's own marker is counted already, and create_smils numbers
						// phrases from 0.
						phraseID = "phrase_"+ (phrase_num - 1);
						tw.WriteLine("\t<h" + h_num + " id=\"" + smil_id + "\">");
						tw.WriteLine("\t\t<a href=\"" + smil_file + "#" + phraseID + "\">" + SecurityElement.Escape(d_event.text) + "</a>");
						tw.WriteLine("\t</h"+ h_num + ">");
						break;

					// Every phrase marker is counted, so phraseID points at the phrase that opens
					// the heading.
					case DaisyEvent.Event_Types.n_smil_phrase: phrase_num++;
						break;
				}
			}
			// Close body and html tags and close stream
			tw.WriteLine("</body>");
			tw.WriteLine("</html>");
			tw.Close();

			return true;
		}

		/// <summary>
		/// Method for creating and filling masterssmil.smil
		/// </summary>
		/// <param name="daisyEvents">Array with all DaisyEvents starting with n</param>
		/// <param name="file_path">Path to where to save the masterssmil.smil</param>
		public bool create_mastersmil(ArrayList daisyEvents, string file_path)
		{
			var_to_null();
			TextWriter tw = new StreamWriter(file_path);
			create_master_header(tw);
			
			for(int i = 0; i < daisyEvents.Count; i++)
			{
				d_event = (DaisyEvent)daisyEvents[i];
				switch(d_event.type)
				{
					// This walk repeats create_ncc so that section and phrase ids in the master
					// index match those in ncc.html.
					case DaisyEvent.Event_Types.n_h1: i++;
						smil_num++;
						h_num = d_event.h_num + "";
						if (i + 1 >= daisyEvents.Count)
						{
							tw.Close();
							return false;
						}
						d_event =  (DaisyEvent)daisyEvents[i];
						i++;
						if (d_event.type == DaisyEvent.Event_Types.n_smil_phrase)
						{
							phrase_num++;
							d_event = (DaisyEvent)daisyEvents[i];
						}
						else
						{
							tw.Close();
							return false;
						}
						if (d_event.type == DaisyEvent.Event_Types.n_text)
						{
							headline = d_event.text;
						}
						else
						{
							tw.Close();
							return false;
						}
						smil_id = "smil_" + smil_num;
						smil_file = smil_id + ".smil";
						phraseID = "phrase_" + (phrase_num - 1);
						tw.WriteLine("\t\t<ref title=\"" + SecurityElement.Escape(d_event.text) + "\" src=\"" + smil_file + "#" + phraseID + "\" id=\"" + smil_id + "\"/>");
						break;

					case DaisyEvent.Event_Types.n_smil_phrase: phrase_num++;
						break;
				}
			}
			// Close body and smil tags and close stream
			tw.WriteLine("</body>");
			tw.WriteLine("</smil>");
			tw.Close();

			return true;
		}

		/// <summary>
		/// Method for creating and filling smils
		/// </summary>
		/// <param name="daisyEvents">Array with all DaisyEvents starting with n_</param>
		/// <param name="dir">Path to where to save the smils</param>
		public bool create_smils(ArrayList daisyEvents, string dir)
		{
			// Each n_h1 event starts a new playback file and section recording. Phrase events
			// before the first heading have no open writer, so their text waits for the first one.
			var_to_null();
			TextWriter tw = null;
			for(int i = 0; i < daisyEvents.Count; i++)
			{
				d_event = (DaisyEvent)daisyEvents[i];
				switch(d_event.type)
				{
					case DaisyEvent.Event_Types.n_h1:  
						// A heading closes the previous section, so text still waiting is spoken
						// first and lands in that section's playback file and recording.
						if (text != "" && tw != null)
						{
							wav_num_end = phrase_num;
							phraseID = "phrase_" + phrase_num;
							create_phrase_audio(text, tw, phraseID, audio_file, audio_id, dir, phrase_num, ref smil_time);
							phrase_num++;
							text = "";
						}
						if (tw != null)
						{
							// This closes the seq, body and smil elements opened by
							// create_smil_header.
							tw.WriteLine("\t</seq>\r\n</body>\r\n</smil>");
							tw.Close();
							// wav_num_end is not reset per section, so a section with no spoken
							// phrase keeps the previous section's end. For example, section one
							// uses 0..2 and section two starts at 3 with end still 2, so no
							// recording is joined for it.
							if (wav_num_start <= wav_num_end)
							{
								concat_wav_files(wav_num_start, wav_num_end, dir, audio_file);
							}
						}
						// Clip times are offsets into this section's joined recording, so the
						// clock restarts at zero for every section.
						smil_time = 0;
						smil_num++;
						wav_num_start = phrase_num;
						smil_id = "smil_" + smil_num;
						smil_file = smil_id + ".smil";
						audio_file = smil_id + ".wav";
						audio_id = "audio_" + i;
						// dir is joined to the file name as is, so it must already end with a path
						// separator.
						tw = new StreamWriter(dir + smil_file);
						create_smil_header(tw);
						break;

					case DaisyEvent.Event_Types.n_smil_phrase: 	
						if (text != "" && tw != null)
						{
							wav_num_end = phrase_num;
							audio_id = "audio_" + phrase_num;
							phraseID = "phrase_" + phrase_num;
							create_phrase_audio(text, tw, phraseID, audio_file, audio_id, dir, phrase_num, ref smil_time);
							phrase_num++;
							text = "";
						}
						break;

					// Text fragments collect until the next phrase marker, heading or the end of
					// the list. Each fragment is prefixed with " . ", so the collected text always
					// starts with it.
					case DaisyEvent.Event_Types.n_text: text += " . " + d_event.text;
						break;
					
				}
			}
			// The last section has no following heading, so its pending text and closing tags are
			// written here.
			if (text != "" && tw != null)
			{
				audio_id = "audio_" + (daisyEvents.Count-1);
				wav_num_end = phrase_num;
				phraseID = "phrase_" + phrase_num;
				create_phrase_audio(text, tw, phraseID, audio_file, audio_id, dir, phrase_num, ref smil_time);
				phrase_num++;
				text = "";
			}
			if (tw != null)
			{
				tw.WriteLine("\t</seq>\r\n</body>\r\n</smil>");
				tw.Close();
				if (wav_num_start <= wav_num_end)
				{
					concat_wav_files(wav_num_start, wav_num_end, dir, audio_file);
				}
			}
			return true;
		}

		/// <summary>
		/// Method for creating the .wav-file for one phrase and writing its entry into the .smil-file
		/// </summary>
		/// <param name="text">Text in one phrase</param>
		/// <param name="tw">Text writer for .smil-file</param>
		/// <param name="phraseID">The id for the phrase</param>
		/// <param name="audio_file">Filename for total file at the end with all .wav-files concated</param>
		/// <param name="audio_id">the id for speakvoice</param>
		/// <param name="dir_path">Path for saveing the file</param>
		/// <param name="phrase_num">Number for the phrase</param>
		/// <param name="smil_time">Total time for smil file</param>
		public void create_phrase_audio(string text, TextWriter tw, string phraseID, string audio_file, string audio_id, string dir_path, int phrase_num, ref double smil_time)
		{
			// Phrase recordings are named by phrase number alone. concat_wav_files relies on this
			// to find and delete them.
			string phrase_file = dir_path + phrase_num + ".wav";

			SpeakVoice.ReadFromBuffer(text, phrase_file); // create wav file for text	

			WaveStream.WaveStreamReader wsr = new WaveStream.WaveStreamReader(phrase_file); // create wav file object for phrase
			double length = wsr.getLength(); // get phrase length
			wsr.CloseWaveFile();

			// Clips follow one another on one timeline. For example, phrases of 1.5 s and 2.25 s
			// give the second clip 1.500 to 3.750.
			double start = smil_time;
			double end = smil_time + length;
			smil_time += length;
			
			Time ct_start = new Time(start); 
			Time ct_end = new Time(end);

			tw.WriteLine("\t\t<par endsync=\"last\" id=\"" + phraseID + "\">");
			tw.WriteLine("\t\t\t<seq>");
			// D3 pads the fractional part to three digits, so 50 milliseconds is written as ".050"
			// and not ".50".
			tw.WriteLine("\t\t\t\t<audio src=\"" + audio_file 
				+ "\" clip-begin=\"npt=" + String.Format("{0:D1}", ct_start.seconds2) + "." + String.Format("{0:D3}", ct_start.milli_seconds2) 
				+ "s\" clip-end=\"npt=" + String.Format("{0:D1}", ct_end.seconds2) + "." + String.Format("{0:D3}", ct_end.milli_seconds2) 
				+ "s\" id=\"" + audio_id + "\"/>");	
			tw.WriteLine("\t\t\t</seq>");
			tw.WriteLine("\t\t</par>");
		}
		
		/// <summary>
		/// Method for concatenating the .wav-files
		/// </summary>
		/// <param name="wav_num_start">Start number</param>
		/// <param name="wav_num_end">End number</param>
		/// <param name="dir_path">Path for the file</param>
		/// <param name="audio_file">The smil .wav that should be created</param>
		public void concat_wav_files(int wav_num_start, int wav_num_end, string dir_path, string audio_file)
		{
			string output_file = dir_path + audio_file;
			string text = "";
			string file = "";
			// The range is inclusive at both ends. For example, 3..5 plays 3.wav, 4.wav and 5.wav
			// in that order.
			for(int j = wav_num_start; j <= wav_num_end; ++j)
			{
				text += "<play file=\"" + dir_path + j + ".wav\"></play>";
			}
			// The synthesizer renders this list of play elements into the single section
			// recording.
			SpeakVoice.ReadFromBuffer(text, output_file); // create smil_file.wav file
			// The phrase files are deleted only after the joined file is written, because the join
			// reads them.
			for(int j = wav_num_start; j <= wav_num_end; ++j)
			{
					file = dir_path + j + ".wav";
					File.Delete(file);
			}
		}

		#region Creating headers for .smil-file, ncc.html and master.smil
		/// <summary>
		/// Method for creating the header for *.smil file
		/// </summary>
		/// <param name="tw">a text writer for the file</param>
		public void create_smil_header(TextWriter tw)
		{				
			// Write header in file
			tw.WriteLine("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>");
			tw.WriteLine("<smil>");
			tw.WriteLine("\t<head>");
			tw.WriteLine("\t\t<meta name=\"dc:title\" content=\"Titel\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:identifier\" content=\"\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:generator\" content=\"TMspeakDocuPC_MP3, MIBEBEX GmbH.\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:totalElapsedTime\" content=\"20:20:20.20\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:timeInThisSmil\" content=\"20:20:20.20\"/>");
			tw.WriteLine("\t\t<meta name=\"title\" content=\"Titel\"/>");
			tw.WriteLine("\t\t<layout>");
			tw.WriteLine("\t\t\t<region id=\"txtView\"/>");
			tw.WriteLine("\t\t</layout>");
			tw.WriteLine("\t</head>");
			tw.WriteLine("\t<body>");
			// This seq stays open until the section is finished in create_smils.
			tw.WriteLine("\t<seq>");
		}
			
		/// <summary>
		/// Create header for ncc.html
		/// </summary>
		/// <param name="tw">Text writer for the file</param>
		public void create_ncc_header(TextWriter tw)
		{
			//write head in file
			tw.WriteLine("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>");
			tw.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"de\" lang=\"de\">");
			tw.WriteLine("\t<head>");
			tw.WriteLine("\t<title>Titel</title>");
			tw.WriteLine("\t\t<meta http-equiv=\"Content-type\" content=\"text/html; charset=iso-8859-1\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:creator\" content=\"TMspeakdocu PC-MP3\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:date\" content=\"2008-12-12\" scheme=\"yyyy-mm-dd\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:identifier\" content=\"\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:language\" content=\"de\" scheme=\"ISO 639\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:publisher\" content=\"\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:source\" content=\"ISBN\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:title\" content=\"Titel\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:charset\" content=\"iso-8859-1\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:generator\" content=\"TMspeakDocuPC_MP3, MIBEBEX GmbH.\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:narrator\" content=\"ZALTEREL\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:tocItems\" content=\"12\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:pageFront\" content=\"0\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:pageNormal\" content=\"0\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:pageSpecial\" content=\"0\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:maxPageNormal\" content=\"0\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:depth\" content=\"2\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:multimediaType\" content=\"audioNCC\"/>");
			tw.WriteLine("\t\t<layout>");
			tw.WriteLine("\t\t\t<region id=\"txtView\"/>");
			tw.WriteLine("\t\t</layout>");
			tw.WriteLine("\t</head>");
			// The body stays open; create_ncc writes the headings and then closes it.
			tw.WriteLine("<body>");
		}

		/// <summary>
		/// Create new header for master.smil
		/// </summary>
		/// <param name="tw">Text writer</param>
		public void create_master_header(TextWriter tw)
		{
			// Write header in file 
			tw.WriteLine("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>");
			tw.WriteLine("<!DOCTYPE smil PUBLIC \"-//W3C//DTD SMIL 1.0 //EN\" \"http://www.w3.org/TR/REC-SMIL/SMIL10.dtd\">");
			tw.WriteLine("<smil>");
			tw.WriteLine("\t<head>");
			tw.WriteLine("\t\t<meta name=\"dc:title\" content=\"Titel\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>");
			tw.WriteLine("\t\t<meta name=\"dc:identifier\" content=\"\"/>");
			tw.WriteLine("\t\t<meta name=\"ncc:generator\" content=\"TMspeakDocuPC_MP3, MIBEBEX GmbH.\"/>");
			tw.WriteLine("\t\t<layout>");
			tw.WriteLine("\t\t\t<region id=\"txtView\"/>");
			tw.WriteLine("\t\t</layout>");
			tw.WriteLine("\t</head>");
			// The body stays open; create_mastersmil adds one ref per section and closes it.
			tw.WriteLine("<body>");
		}
		#endregion
	}
}
