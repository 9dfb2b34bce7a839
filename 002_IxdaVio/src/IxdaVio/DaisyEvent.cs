using System;

namespace IxdaVio
{
    /// <summary>
    /// One event of a document: SaxParser's element starts, attributes, texts and element ends,
    /// and DaisyAutomat's meta pairs, headings, phrase markers and texts that the generators walk.
    /// </summary>
    class DaisyEvent
    {
        #region vars
        public Event_Types type;
        /// <summary>
        /// Level of a heading (1-6).
        /// </summary>
        public int h_num;
        /// <summary>
        /// The text, or the name of an element.
        /// </summary>
        public string text;
        public string attr_name;
        public string attr_value;
        #endregion

        public enum Event_Types
        {
            start_element,
            attribute,
            characters,
            end_element,
            tags,
            meta_attr,
            n_smil_phrase,
            n_text,
            n_h1
        }
    }
}
