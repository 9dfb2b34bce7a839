using System;
using System.Collections;
using System.IO;
using System.Security;
using DaisyGenerator;

namespace IxdaVio
{
    /// <summary>
    /// Builds master.smil from the event list: one ref per heading. It counts smil files and
    /// phrases as NccGenerator does, so the refs point at the par ids SmilGenerator wrote.
    /// </summary>
    class MasterSmilGenerator
    {
        #region var
        private DaisyEvent d_event;
        private int smil_num;
        private int phrase_num;
        private string headline = "";
        private string titel = "Titel";
        private string output = "";
        #endregion

        #region methods
        /// <summary>
        /// Erstelle aus den Daisyevents die master.smil
        /// </summary>
        /// <param name="daisyEvents">Ereignisse</param>
        /// <param name="file_path">Pfad der master.smil</param>
        /// <param name="time">Gesamtzeit</param>
        /// <returns>ok oder nicht ok</returns>
        public bool create_mastersmil(ArrayList daisyEvents, string file_path, double time)
        {
            smil_num = 0;
            phrase_num = 0;
            for (int i = 0; i < daisyEvents.Count; i++)
            {
                d_event = (DaisyEvent)daisyEvents[i];
                if (d_event.type == DaisyEvent.Event_Types.meta_attr && d_event.attr_name == "name" && d_event.attr_value.ToLower() == "dc:title")
                {
                    titel = ((DaisyEvent)daisyEvents[i + 1]).attr_value;
                }
            }
            create_master_header(new Time(time));

            for (int i = 0; i < daisyEvents.Count; i++)
            {
                d_event = (DaisyEvent)daisyEvents[i];
                if (d_event.type == DaisyEvent.Event_Types.tags)
                {
                    // The heading's phrase id is the count after the heading and before its phrase
                    // marker, as in NccGenerator.
                    smil_num++;
                    phrase_num++;
                    headline = " . ";
                    if (i + 2 < daisyEvents.Count && ((DaisyEvent)daisyEvents[i + 2]).type == DaisyEvent.Event_Types.n_text)
                    {
                        headline = ((DaisyEvent)daisyEvents[i + 2]).text;
                    }
                    else
                    {
                        // A heading without text speaks no phrase, so its marker is skipped.
                        i++;
                    }
                    this.output += "\t\t<ref title=\"" + SecurityElement.Escape(headline) + "\" src=\"smil_" + smil_num + ".smil#phrase_" + phrase_num + "\" id=\"smil_" + smil_num + "\"/>\r\n";
                }
                else if (d_event.type == DaisyEvent.Event_Types.n_smil_phrase)
                {
                    phrase_num++;
                }
            }
            this.output += "\t</body>\r\n";
            this.output += "</smil>\r\n";

            TextWriter tw = new StreamWriter(file_path);
            tw.Write(output);
            tw.Close();
            output = "";
            return true;
        }

        /// <summary>
        /// schreibt den Kopf der master.smil in die Ausgabe
        /// </summary>
        public void create_master_header(Time daisy_time)
        {
            this.output += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";
            this.output += "<!DOCTYPE smil PUBLIC \"-//W3C//DTD SMIL 1.0//EN\" ";
            this.output += "\"http://www.w3.org/TR/REC-smil/SMIL10.dtd\">\r\n";
            this.output += "<smil>\r\n";
            this.output += "\t<head>\r\n";
            this.output += "\t\t<meta name=\"dc:title\" content=\"" + SecurityElement.Escape(titel) + "\"/>\r\n";
            this.output += "\t\t<meta name=\"dc:format\" content=\"Daisy 2.02\"/>\r\n";
            this.output += "\t\t<meta name=\"dc:identifier\" content=\"Unknown\"/>\r\n";
            this.output += "\t\t<meta name=\"ncc:timeInThisSmil\" content=\"" + string.Format("{0:D2}", daisy_time.hours) + ":" + string.Format("{0:D2}", daisy_time.minutes) + ":" + string.Format("{0:D2}", daisy_time.seconds) + "." + string.Format("{0:D3}", daisy_time.milli_seconds) + "\"/>\r\n";
            this.output += "\t\t<layout>\r\n";
            this.output += "\t\t\t<region id=\"txtView\"/>\r\n";
            this.output += "\t\t</layout>\r\n";
            this.output += "\t</head>\r\n";
            this.output += "\t<body>\r\n";
        }
        #endregion
    }
}
