/*
 * Builds a small window holding one German label that tells the user the conversion is running.
 */
using System;
using System.Windows.Forms;

namespace IxdaVio
{
    /// <summary>
    /// The window shown while the conversion runs; Konvert's Application.Exit() closes it.
    /// </summary>
    class Form1 : Form
    {
        private Label label1;

        public Form1()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 20);
            this.label1.Name = "label1";
            this.label1.Text = "Die Konvertierung läuft ...";
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(292, 60);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.Text = "IxdaVio";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
