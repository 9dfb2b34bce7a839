/*
 * Reads the XML file with an XmlReader and flattens it into an ArrayList of DaisyEvent objects in
 * document order. The list is the input that DaisyAutomat walks. Closing the reader also closes
 * the FileStream, so a second call to startParse has no stream left to read.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace IxdaVio
{
    /// <summary>
    /// Reads the XML document into a list of events in document order: an element's start followed
    /// by one event per attribute, its texts, its end.
    /// </summary>
    class SaxParser
    {
        #region vars
        private FileStream file;
        #endregion

        #region Konstruktoren
        public SaxParser(FileStream file)
        {
            this.file = file;
        }
        #endregion

        #region Methoden
        /// <summary>
        /// liest das Dokument und gibt seine Ereignisse zurück
        /// </summary>
        public ArrayList startParse()
        {
            ArrayList events = new ArrayList();
            XmlReaderSettings settings = new XmlReaderSettings();
            // A DOCTYPE is read, but no DTD is fetched.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            settings.CloseInput = true;
            XmlReader reader = XmlReader.Create(file, settings);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // IsEmptyElement and LocalName must be read before MoveToNextAttribute moves
                    // the reader onto the attributes. A self-closing element such as <meta .../>
                    // has no EndElement node, so an end_element is added here to keep starts and
                    // ends paired, which DaisyAutomat's depth count needs.
                    bool empty = reader.IsEmptyElement;
                    string name = reader.LocalName;
                    events.Add(new DaisyEvent { type = DaisyEvent.Event_Types.start_element, text = name });
                    while (reader.MoveToNextAttribute())
                    {
                        // Attributes use the qualified Name, so a prefix is kept, while elements
                        // use LocalName without one.
                        events.Add(new DaisyEvent { type = DaisyEvent.Event_Types.attribute, attr_name = reader.Name, attr_value = reader.Value });
                    }
                    if (empty)
                    {
                        events.Add(new DaisyEvent { type = DaisyEvent.Event_Types.end_element, text = name });
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    events.Add(new DaisyEvent { type = DaisyEvent.Event_Types.end_element, text = reader.LocalName });
                }
                else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA
                    || reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    // Whitespace nodes are kept so spaces between inline elements survive;
                    // DaisyAutomat later collapses runs of whitespace.
                    events.Add(new DaisyEvent { type = DaisyEvent.Event_Types.characters, text = reader.Value });
                }
            }
            reader.Close();
            return events;
        }
        #endregion
    }
}
