using System;
using System.Collections;
using System.Text.RegularExpressions;

namespace IxdaVio
{
    /// <summary>
    /// Turns SaxParser's events into the events that SmilGenerator, NccGenerator and
    /// MasterSmilGenerator walk: meta pairs, and for each heading and paragraph a phrase marker
    /// followed by its whole text.
    /// </summary>
    class DaisyAutomat
    {
        #region vars
        private ArrayList sax_events;
        #endregion

        #region Konstruktoren
        public DaisyAutomat(ArrayList sax_events)
        {
            this.sax_events = sax_events;
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Each meta with name and content gives two meta_attr events (name, then content). Each
        /// heading h1-h6 gives tags with its level, n_smil_phrase and, if it holds text, n_text; each
        /// p or li after the first heading that holds text gives n_smil_phrase and n_text, one
        /// without text gives nothing. Inline markup is joined into the text.
        /// </summary>
        /// <param name="sax_events">Ereignisse des SaxParser</param>
        /// <returns>Ereignisse für die Generatoren</returns>
        public ArrayList startAutomat(ArrayList sax_events)
        {
            this.sax_events = sax_events;
            ArrayList daisyEvents = new ArrayList();
            bool heading_found = false;
            // Depth of the heading or paragraph whose text is collected; 0 outside of one.
            int block_depth = 0;
            int depth = 0;
            string text = "";

            for (int i = 0; i < sax_events.Count; i++)
            {
                DaisyEvent d_event = (DaisyEvent)sax_events[i];
                if (d_event.type == DaisyEvent.Event_Types.start_element)
                {
                    depth++;
                    string name = d_event.text.ToLower();
                    if (block_depth > 0)
                    {
                        continue;
                    }
                    if (name == "meta")
                    {
                        string meta_name = null;
                        string meta_content = null;
                        for (int j = i + 1; j < sax_events.Count && ((DaisyEvent)sax_events[j]).type == DaisyEvent.Event_Types.attribute; j++)
                        {
                            DaisyEvent attr = (DaisyEvent)sax_events[j];
                            if (attr.attr_name == "name")
                            {
                                meta_name = attr.attr_value;
                            }
                            else if (attr.attr_name == "content")
                            {
                                meta_content = attr.attr_value;
                            }
                        }
                        if (meta_name != null && meta_content != null)
                        {
                            daisyEvents.Add(new DaisyEvent { type = DaisyEvent.Event_Types.meta_attr, attr_name = "name", attr_value = meta_name });
                            daisyEvents.Add(new DaisyEvent { type = DaisyEvent.Event_Types.meta_attr, attr_name = "content", attr_value = meta_content });
                        }
                    }
                    else if (Regex.IsMatch(name, "^h[1-6]$"))
                    {
                        heading_found = true;
                        daisyEvents.Add(new DaisyEvent { type = DaisyEvent.Event_Types.tags, h_num = name[1] - '0' });
                        daisyEvents.Add(new DaisyEvent { type = DaisyEvent.Event_Types.n_smil_phrase });
                        block_depth = depth;
                    }
                    // SmilGenerator has no smil open before the first heading.
                    else if ((name == "p" || name == "li") && heading_found)
                    {
                        block_depth = depth;
                    }
                }
                else if (d_event.type == DaisyEvent.Event_Types.characters && block_depth > 0)
                {
                    text += d_event.text;
                }
                else if (d_event.type == DaisyEvent.Event_Types.end_element)
                {
                    if (depth == block_depth)
                    {
                        text = Regex.Replace(text, @"\s+", " ").Trim();
                        if (text != "")
                        {
                            // A p or li gets its phrase only once it is known to hold text.
                            if (!Regex.IsMatch(d_event.text.ToLower(), "^h[1-6]$"))
                            {
                                daisyEvents.Add(new DaisyEvent { type = DaisyEvent.Event_Types.n_smil_phrase });
                            }
                            daisyEvents.Add(new DaisyEvent { type = DaisyEvent.Event_Types.n_text, text = text });
                        }
                        text = "";
                        block_depth = 0;
                    }
                    depth--;
                }
            }
            return daisyEvents;
        }
        #endregion
    }
}
