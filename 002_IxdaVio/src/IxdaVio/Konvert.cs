/*
 * Runs one whole conversion of a source file into an output folder named after that file. The
 * comma-joined first argument is split to find the input path, and the folder is created and made
 * current. The events from SaxParser are reshaped by DaisyAutomat, and SmilGenerator then writes
 * the smil files and their audio. NccGenerator and MasterSmilGenerator need the smil count and
 * total time that create_smils leaves in sg, so that call must come first. A setting read at the
 * end picks a beep or a spoken notice before Application.Exit.
 */
using System;
using System.Collections;
using System.IO;
using AxWMPLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace IxdaVio
{
    public class Konvert
    {

        string[] args;
        [DllImport("kernel32.dll")]
        public static extern bool Beep(int frequency, int duration);

        #region Konstruktoren
        public Konvert(string[] args)
        {
            this.args = args;
        }
        #endregion
        /// <summary>
        /// Startet die Konvertierung
        /// </summary>
        #region Methoden

        public void start_Konvert()
        {
            RegistryInfo.RegistryValue save_value = new RegistryInfo.RegistryValue();
            char[] split_paths = new char[1];
            split_paths[0] = ',';
            // The first argument holds comma-separated parts. With three parts the input path is
            // the third, otherwise the second, so "a,b" gives b.
            args = args[0].Split(split_paths);
            string input_file = "";

            if (args.Length == 3)
            {
                input_file = args[2];
            }
            else
            {
                input_file = args[1];
            }

            FileInfo fi = new FileInfo(input_file);

            int extlen = fi.Extension.Length;
            int fullen = fi.Name.Length;
            string strip_name = fi.Name.Substring(0, fullen - extlen);
           
        
            // The file name minus its extension names the output folder: for buch.xml in folder D,
            // output goes to D\buch\, with ncc.html and master.smil inside it.
            string output_dir = fi.DirectoryName +"\\" +strip_name +"\\"  ;
            string smil_dat = output_dir + "master.smil";
            string ncc_data = output_dir + "ncc.html";


            Directory.CreateDirectory(output_dir);
            Directory.SetCurrentDirectory(output_dir);
            File.Create(output_dir + "mathml2.dtd").Close() ;
            // Once the folder is current, smil and audio files are written through the relative
            // prefix .\ while ncc.html and master.smil keep their full paths.
            output_dir = ".\\";

            SpeakVoice.Init();

            ArrayList ev = null;
            ArrayList daisyEvents = null;
            FileStream file;
            // The full path, since a relative input_file named the old current folder.
            file = new FileStream(fi.FullName, FileMode.Open);
            SaxParser daisySaxParser = new SaxParser(file);

            DaisyAutomat da = new DaisyAutomat(ev);
            SmilGenerator sg = new SmilGenerator();
            // The MP3 setting must be read before create_smils, which consults it for every smil
            // it closes.
            sg.Init_create_MP3();
            NccGenerator ncc = new NccGenerator();
            MasterSmilGenerator master = new MasterSmilGenerator();

            ev = daisySaxParser.startParse();
            daisyEvents = da.startAutomat(ev);
            sg.create_smils(daisyEvents, output_dir);
            ncc.create_ncc(daisyEvents, ncc_data, sg.smil_num, sg.daisy_time);
            master.create_mastersmil(daisyEvents, smil_dat, sg.daisy_time);
            if (save_value.ReadEndMessage() == 2)
            {
                Beep(400, 300);
            }
            else if (save_value.ReadEndMessage() == 3)
            {
                SpeakVoice.ReadFromBuffer("Konvertierung beendet . . .", "");
            }

            Application.Exit();
        }

        #endregion
    }
}
