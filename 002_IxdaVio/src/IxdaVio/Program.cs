/*
 * Starts the conversion on a separate thread at once, then splits the first argument the same way.
 * With exactly two parts it shows Form1, and once the form closes it exits and aborts the
 * conversion. With any other count Main returns, and the conversion thread, a foreground thread,
 * keeps the process alive until it finishes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using AxWMPLib;

namespace IxdaVio
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                System.Console.WriteLine("Sie haben keinen Parameter übergeben");
                return;
            }

            Konvert konvert = new Konvert(args);
            Thread convert_thread = new Thread(konvert.start_Konvert);
            convert_thread.Start();
            char[] split_paths = new char[1];
            split_paths[0] = ',';
            args = args[0].Split(split_paths);
            if (args.Length == 2)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());
                Application.Exit();
                convert_thread.Abort(); 
            }
        }

       
    }
}
