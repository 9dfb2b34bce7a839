/*
 * Builds ncc.html, the navigation page, as one string in output and writes it in a single step.
 * create_ncc_header first emits the XHTML head, whose meta tags start from defaults and are
 * overridden by name/content pairs found in the events. create_ncc then walks the events and turns
 * each heading into an h1–h6 link to smil_N.smil#phrase_M. N and M are counted over the same
 * events SmilGenerator walked. The smil count and total time passed in come from that generator,
 * so this runs after create_smils.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using DaisyGenerator;

namespace IxdaVio
{
    class NccGenerator
    {
        #region var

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
        /// <summary>
        /// Accumulates the whole page; nothing reaches the file until the final Write in
        /// create_ncc.
        /// </summary>
        private string output = "";
        private string ncc_id = "";
        /// <summary>
        /// Used only for the head's title element; meta values never change it, and var_to_null
        /// leaves it alone.
        /// </summary>
        private string titel = "Titel";
        #endregion
        #region methods
        /// <summary>
        /// Clears the per-run state so a second create_ncc starts numbering from zero with an empty
        /// page; titel is not reset and the result is always true.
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
            output = "";
            ncc_id = "";
            return true;
        }
        /// <summary>
        /// Erstelle aus den Daisyevents die ncc.html
        /// </summary>
        /// <param name="daisyEvents">Ereignisse</param>
        /// <param name="file_path">Pfad der ncc.html</param>
        /// <param name="smil_Num">Anzahl der smil-Dateien</param>
        /// <param name="time">Gesamtzeit</param>
        /// <returns>ok oder nicht ok</returns>
        public bool create_ncc(ArrayList daisyEvents, string file_path, int smil_Num, double time)
        {
            // Resetting first empties output, which the header and then the headings append to in
            // order.
            var_to_null();
            // Opening the writer creates or truncates the file at once; on the false return below
            // it is closed with nothing written.
            TextWriter tw = new StreamWriter(file_path);
            Time daisy_time = new Time(time);
            create_ncc_header(smil_Num, daisy_time, daisyEvents); //Alle meta-Tags heraussuchen und rein schreiben

            // Headings are read as a fixed sequence: a tags event, then a phrase marker, then
            // optionally a text event with the heading words. i is advanced by hand through that
            // sequence.
            for (int i = 0; i < daisyEvents.Count; i++)  //Alle h1-h6-Tags heraussuchen und rein schreiben
            {
                d_event = (DaisyEvent)daisyEvents[i];
                if (d_event.type == DaisyEvent.Event_Types.tags)
                {
                    #region if h1-h6 tag

                    // Steps to the event after the heading, which must be its phrase marker;
                    // anything else ends the run with false.
                    i++;
                    // One smil file per heading, so smil_num matches SmilGenerator's smil_N
                    // numbering. The heading and its phrase marker each advance phrase_num, just
                    // as they do there; a marker whose heading has no text is taken back below.
                    smil_num++;
                    phrase_num++;
                    h_num = "" + d_event.h_num;
                    d_event = (DaisyEvent)daisyEvents[i];

                    i++;

                    if (d_event.type == DaisyEvent.Event_Types.n_smil_phrase)
                    {
                        phrase_num++;
                        // A marker that ends the list is taken as a heading without text.
                        if (i < daisyEvents.Count)
                        {
                            d_event = (DaisyEvent)daisyEvents[i];
                        }
                    }
                    else
                    {
                        //fehler
                        tw.Close();
                        return false;
                    }

                    if (d_event.type == DaisyEvent.Event_Types.n_text)
                    {
                        headline = d_event.text;
                    }
                    else
                    {
                        // Steps back so the loop's own i++ lands on this non-text event and
                        // handles it, for example as the next heading.
                        i--;
                        headline = " . ";
                    }

                    // ncc_id_N matches the text src that SmilGenerator writes into smil_N.smil, so
                    // the two files point at each other.
                    ncc_id = "ncc_id_" + smil_num;
                    smil_id = "smil_" + smil_num;
                    smil_file = smil_id + ".smil";
                    // Trace from the start: the first heading makes smil_num 1 and phrase_num 1,
                    // and its marker makes phrase_num 2, so the link target is
                    // smil_1.smil#phrase_1.
                    phraseID = "phrase_" + (phrase_num - 1);
                    // A heading without text speaks no phrase in SmilGenerator, so its marker is not
                    // counted.
                    if (d_event.type != DaisyEvent.Event_Types.n_text)
                    {
                        phrase_num--;
                    }


                    // The first heading, smil_num 1, carries class="title"; later headings carry
                    // only their id.
                    if (smil_num == 1)
                    {
                        this.output += "<h" + h_num + " class=\"title\" id=\"" + ncc_id + "\">";
                    }
                    else
                    {
                        this.output += "<h" + h_num + " id=\"" + ncc_id + "\">";
                    }


                    // Escape turns characters such as & and < in the heading into entities, so the
                    // page stays well-formed XML.
                    this.output += "<a href=\"" + smil_file + "#" + phraseID + "\">" + SecurityElement.Escape(headline) + "</a>";
                    this.output += "</h" + h_num + ">\r\n";

                    #endregion
                }
                else if (d_event.type == DaisyEvent.Event_Types.n_smil_phrase)
                {
                    // A phrase marker outside a heading sequence only advances the counter from
                    // which the next heading's phraseID is derived.
                    phrase_num++;
                }
            }

            // Closes the body that the header opened; the finished page is then written in a
            // single step and output is cleared.
            this.output += "</body>\r\n";
            this.output += "</html>\r\n";

            tw.Write(output);
            tw.Close();
            output = "";
            return true;
        }
        /// <summary>
        /// schreibt den NCC-HTML-Header in die Ausgabe
        /// </summary>
        public void create_ncc_header(int smil_Num, Time daisy_time, ArrayList daisyEvents)
        {
            DaisyEvent name_event;
            DaisyEvent content_event;

            // Today's date is taken once and later written as dc:date.
            DateTime aktuelles_Datum = System.DateTime.Today;
            // Defaults first. Meta pairs in the document override them by name, whatever its case;
            // a name not among them is added lower-cased. A Hashtable has no defined enumeration
            // order, so the order of the meta lines can vary.
            Hashtable ht = new Hashtable(StringComparer.OrdinalIgnoreCase);

            // The head is appended in this order: declaration and doctype, title, charset meta,
            // the merged meta tags, then dc:date and ncc:totalTime last; finally the body is
            // opened.
            this.output += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n";
            this.output += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" ";
            this.output += "\"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n";
            this.output += "<html xml:lang=\"de\" lang=\"de\" xmlns=\"http://www.w3.org/1999/xhtml\">\r\n";

            this.output += "\t<head>\r\n";
            this.output += "\t<title>" + titel + "</title>\r\n";
            this.output += "\t\t<meta http-equiv=\"Content-type\" content=\"text/html; charset=utf-8\"/>\r\n";

            ht.Add("dc:format", "Daisy 2.02");
            ht.Add("dc:creator", "SolroTix PC-MP3");
            ht.Add("dc:identifier", "Unknown");
            ht.Add("dc:publisher", "Unknown");
            ht.Add("dc:title", "Titel");
            ht.Add("dc:source", "ISBN");
            ht.Add("ncc:charset", "utf-8");
            ht.Add("ncc:generator", "SolroTixPC_MP3, MIBEBEX GmbH.");
            ht.Add("ncc:narrator", "ATZ");
            ht.Add("ncc:pageFront", "0");
            ht.Add("ncc:pageNormal", "0");
            ht.Add("ncc:pageSpecial", "0");
            ht.Add("ncc:maxPageNormal", "0");
            ht.Add("ncc:multimediaType", "audioNCC");
            // ncc:tocItems is the number of smil files, one per heading.
            ht.Add("ncc:tocItems", smil_Num);

            int i = 0;
            for (i = 0; i < daisyEvents.Count; i++) 
            {
                name_event = (DaisyEvent)daisyEvents[i];

                // Attribute names are lower-cased in place on the shared event objects, so later
                // readers of the list, such as MasterSmilGenerator, see the lower-cased form.
                if( name_event.attr_name != null)
                    name_event.attr_name = name_event.attr_name.ToLower();
                // An event counts as a meta name when its type is meta_attr or its attribute is
                // name. The next event is tested the same way as its content, and the i++ keeps
                // the loop from reading it again as a name.
                if (name_event.type == DaisyEvent.Event_Types.meta_attr || name_event.attr_name == "name")
                {
                    //prüfe nach "content"
                    i++;
                    content_event = (DaisyEvent)daisyEvents[i];
                    content_event.attr_name = content_event.attr_name.ToLower();
                    if (content_event.type == DaisyEvent.Event_Types.meta_attr || content_event.attr_name == "content")
                    {
                        //Alle Hashtable Werte werden Kleingeschrieben
                        name_event.attr_value = name_event.attr_value.ToLower();
                        // The name is lower-cased before lookup, so dc:Title from the document
                        // becomes dc:title and replaces the default Titel. An unknown name such as
                        // dc:language is added.
                        if (ht.ContainsKey(name_event.attr_value))
                        {
                            ht[name_event.attr_value] = content_event.attr_value;
                        }
                        else
                        {
                            ht.Add(name_event.attr_value, content_event.attr_value);
                        }
                    }
                }
            }

            // Whatever value the document gave for ncc:tocItems, the count from SmilGenerator
            // wins.
            if (ht.ContainsKey("ncc:tocItems"))
            {
                ht["ncc:tocItems"] = smil_Num;
            }
            else
            {
                ht.Add("ncc:tocItems", smil_Num);
            }

            #region Ausgabe

            foreach (DictionaryEntry de in ht)
            {
                // Keys from the document are lower-cased, so a dc:date there matches and is
                // dropped; the generated date below takes its place.
                if (!de.Key.Equals("dc:date"))
                {
                    // Convert.ToString renders the integer tocItems value too; both key and value
                    // are escaped for use inside attributes.
                    this.output += "\t\t<meta name=\"" + SecurityElement.Escape(Convert.ToString(de.Key)) + "\" content=\"" + SecurityElement.Escape(Convert.ToString(de.Value)) + "\"/>\r\n";
                }
            }
            #region nachdem alle Metas-Daten in den Header ausgegeben wurden folgt noch die Aktuelledatum und TotalTime
            // D4 and D2 zero-pad the parts, so month 3 and day 7 print as 03 and 07 in yyyy-mm-dd
            // form.
            this.output += "\t\t<meta name=\"dc:date\" content=\""
                   + string.Format("{0:D4}", aktuelles_Datum.Year) + "-"
                   + string.Format("{0:D2}", aktuelles_Datum.Month) + "-"
                   + string.Format("{0:D2}", aktuelles_Datum.Day) + "\" scheme=\"yyyy-mm-dd\"/>\r\n";

            // The Time built from the total passed in is printed as hh:mm:ss, two digits each.
            this.output += "\t\t<meta name=\"ncc:totalTime\" content=\""
                                + string.Format("{0:D2}", daisy_time.hours) + ":"
                                + string.Format("{0:D2}", daisy_time.minutes) + ":"
                                + string.Format("{0:D2}", daisy_time.seconds) + "\" scheme=\"hh:mm:ss\"/>\r\n";
            this.output += "\t</head>\r\n";
            this.output += "<body>\r\n";
            #endregion
            #endregion
        }


        #endregion
    }
}
