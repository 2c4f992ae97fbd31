/*
 * Keeps a borderless form with no taskbar entry pinned at (-20000, -20000) once MakeImmovable sets
 * the flag. Each later move away from that point logs a trace and puts the form back. Before the
 * flag is set, moves are left alone.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Xsl;
using System.ServiceProcess;
using GalvoMex;

namespace VelviTro.WMSync
{
    public class frmSync : Form
    {
        private IContainer components;

        public frmSync()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Used as both X and Y of the pinned location.
        /// </summary>
        public const int FIXED_COORDINATE = -20000;

        // Flag: When true, the window will not be alowed to move
        public bool Immovable { get; set; }

        public void MakeImmovable()
        {
            Immovable = true;
        }
        private void frmSync_Move(object sender, EventArgs e)
        {
            if (Immovable)
            {
                // Only a location where both coordinates equal the fixed value returns early.
                // Setting Location below raises Move again, and this check ends that second call
                // instead of looping.
                if (Location.X == FIXED_COORDINATE)
                {
                    if (Location.Y == FIXED_COORDINATE)
                    {
                        return;
                    }
                }
                ELROVANDiagnostics.TraceDebug("frmSync_Move: Ignoring move event sent before window was ever visible.");
                Location = new Point(FIXED_COORDINATE, FIXED_COORDINATE);
            }
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSync));
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(284, 262);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "frmSync";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "frmSync";
            this.Move += new EventHandler(this.frmSync_Move);
            this.ResumeLayout(false);
        }
    }

}
