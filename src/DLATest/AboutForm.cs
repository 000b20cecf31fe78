/*
 * Fills the about dialog at construction from assembly metadata and process bitness, overwriting
 * text that InitializeComponent set.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace DLATest
{
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
            Assembly assembly = typeof(AboutForm).Assembly;

            this.versionNumberLabel.Text = ThisAssembly.AssemblyInformationalVersion;
            AssemblyCopyrightAttribute copyright = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
            if( copyright != null )
                this.copyrightLabel.Text = copyright.Copyright;

            // On a 32-bit system the description keeps its designer text; only a 64-bit system
            // shows the product name with the process bitness.
            if( Environment.Is64BitOperatingSystem )
            {
                this.descriptionLabel.Text = Environment.Is64BitProcess ? Application.ProductName + " (64-bit Mode)" : Application.ProductName + " (32-bit Mode)";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
