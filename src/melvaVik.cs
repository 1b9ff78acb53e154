/*
 * A window that starts and stops the periodic KML export and shows its status. It owns one
 * SyncProcess. Start and Stop clicks each call start or stop on a fresh thread, so a stop that
 * waits up to five seconds for the export thread does not freeze the window. Status events arrive
 * on the export thread, and each UI update goes through a Set method that re-invokes itself on the
 * UI thread when called from another thread. Closing the form calls stopAll.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MelvaVik.Properties;

using System.Threading;


namespace MelvaVik
{
    public class melvaVik : Form
    {
        private GroupBox grpExport;
        private Label lblExportKML;
        private Label label1;
        private PictureBox pictureBox1;
        private Button btnStopExportKML;
        private Button btnStartExportKml;
        private NumericUpDown nupTimeExport;

        

        private SyncProcess syncprocess;

        // Override dispose method to clean up resources
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The interval box allows 5 to 300 seconds in steps of 5 and starts at 20. Stop starts
        /// disabled, so Start is the only enabled button at launch.
        /// </summary>
        private void InitializeComponent() {
            this.grpExport = new System.Windows.Forms.GroupBox();
            this.lblExportKML = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnStopExportKML = new System.Windows.Forms.Button();
            this.btnStartExportKml = new System.Windows.Forms.Button();
            this.nupTimeExport = new System.Windows.Forms.NumericUpDown();
            this.grpExport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nupTimeExport)).BeginInit();
            this.SuspendLayout();
            // 
            // grpExport
            // 
            this.grpExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.grpExport.Controls.Add(this.lblExportKML);
            this.grpExport.Controls.Add(this.label1);
            this.grpExport.Controls.Add(this.pictureBox1);
            this.grpExport.Controls.Add(this.btnStopExportKML);
            this.grpExport.Controls.Add(this.btnStartExportKml);
            this.grpExport.Controls.Add(this.nupTimeExport);
            this.grpExport.Location = new System.Drawing.Point(12, 12);
            this.grpExport.Name = "grpExport";
            this.grpExport.Size = new System.Drawing.Size(364, 64);
            this.grpExport.TabIndex = 1;
            this.grpExport.TabStop = false;
            this.grpExport.Text = "KML from Rotas";
            // 
            // lblExportKML
            // 
            this.lblExportKML.AutoSize = true;
            this.lblExportKML.Location = new System.Drawing.Point(186, 46);
            this.lblExportKML.Name = "lblExportKML";
            this.lblExportKML.Size = new System.Drawing.Size(10, 13);
            this.lblExportKML.TabIndex = 5;
            this.lblExportKML.Text = "-";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(125, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "segs";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::MelvaVik.Properties.Resources.Terminado;
            this.pictureBox1.Location = new System.Drawing.Point(7, 20);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(46, 24);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // btnStopExportKML
            // 
            this.btnStopExportKML.Enabled = false;
            this.btnStopExportKML.Location = new System.Drawing.Point(266, 20);
            this.btnStopExportKML.Name = "btnStopExportKML";
            this.btnStopExportKML.Size = new System.Drawing.Size(75, 23);
            this.btnStopExportKML.TabIndex = 0;
            this.btnStopExportKML.Text = "Stop";
            this.btnStopExportKML.UseVisualStyleBackColor = true;
            this.btnStopExportKML.Click += new System.EventHandler(this.btnStopExportKML_Click);
            // 
            // btnStartExportKml
            // 
            this.btnStartExportKml.Location = new System.Drawing.Point(185, 20);
            this.btnStartExportKml.Name = "btnStartExportKml";
            this.btnStartExportKml.Size = new System.Drawing.Size(75, 23);
            this.btnStartExportKml.TabIndex = 0;
            this.btnStartExportKml.Text = "Start";
            this.btnStartExportKml.UseVisualStyleBackColor = true;
            this.btnStartExportKml.Click += new System.EventHandler(this.btnStartExportKml_Click);
            // 
            // nupTimeExport
            // 
            this.nupTimeExport.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nupTimeExport.Location = new System.Drawing.Point(79, 25);
            this.nupTimeExport.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.nupTimeExport.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nupTimeExport.Name = "nupTimeExport";
            this.nupTimeExport.Size = new System.Drawing.Size(40, 20);
            this.nupTimeExport.TabIndex = 3;
            this.nupTimeExport.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.nupTimeExport.ValueChanged += new System.EventHandler(this.nupTimeExport_ValueChanged);
            // 
            // melvaVik
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(389, 84);
            this.Controls.Add(this.grpExport);
            this.Name = "melvaVik";
            this.Text = "MelvaVik";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.melvaVik_FormClosing);
            this.grpExport.ResumeLayout(false);
            this.grpExport.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nupTimeExport)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;




        public melvaVik()
        {
            InitializeComponent();
            syncprocess = new SyncProcess(); 
            syncprocess.ChangeExportKml += new SyncProcess.ChangingExportKMLHandler(syncprocess_ChangeExportKml);
            
        }

        /// <summary>
        /// Runs on the export thread after each pass, with either the error text or the time the
        /// pass finished, and forwards it to the label.
        /// </summary>
        void syncprocess_ChangeExportKml(object sender, CustomEventArgs ca)
        {
            SetLblExport(ca.Message() );
        }



        private delegate void SetLblExportDelegate(string status);
        /// <summary>
        /// From a non-UI thread InvokeRequired is true, so the method calls itself through Invoke,
        /// which blocks until the UI thread has set the text. The other Set methods below follow
        /// the same pattern.
        /// </summary>
        private void SetLblExport(string status)
        {
            if (lblExportKML.InvokeRequired)
                lblExportKML.Invoke(new SetLblExportDelegate(SetLblExport),
                                    new object[]{status});
            else
                lblExportKML.Text = status;
        }

        private void btnStartExportKml_Click(object sender, EventArgs e)
        {
            Thread starting = new Thread(delegate()
            {
                try
                {
                    // start returns false when an export is already registered, and the buttons
                    // and picture then stay as they are. The interval is read from the box when
                    // this thread runs.
                    if (syncprocess.start(SyncProcess.Process.ExportKML, (int)nupTimeExport.Value))
                    {

                        SetBtnStartExportKml(false);
                        SetBtnStopExportKml(true);
                        SetExportKmlRunning();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message );
                }
            });
            starting.Start();
        }


        private delegate void SetBtnStartExportKmlDelegate(bool status);
        private void SetBtnStartExportKml(bool status)
        {
            if (btnStartExportKml.InvokeRequired)
                btnStartExportKml.Invoke(new SetBtnStartExportKmlDelegate(SetBtnStartExportKml),
                                    new object[]{status});
            else
                btnStartExportKml.Enabled = status;
        }

        private delegate void SetBtnStopExportKmlDelegate(bool status);
        private void SetBtnStopExportKml(bool status)
        {
            if (btnStopExportKML.InvokeRequired)
                btnStopExportKML.Invoke(new SetBtnStopExportKmlDelegate(SetBtnStopExportKml),
                                    new object[] { status });
            else
                btnStopExportKML.Enabled = status;
        }

        private delegate void SetExportKmlRunningDelegate();
        private void SetExportKmlRunning()
        {
            if (pictureBox1.InvokeRequired)
                pictureBox1.Invoke(new SetExportKmlRunningDelegate(SetExportKmlRunning));
                                    
            else
                pictureBox1.Image = Resources.ADisputar ;
        }

        private delegate void SetExportKmlStoppedDelegate();
        private void SetExportKmlStopped()
        {
            if (pictureBox1.InvokeRequired)
                pictureBox1.Invoke(new SetExportKmlStoppedDelegate(SetExportKmlStopped));

            else
                pictureBox1.Image = Resources.Terminado;
        }

        /// <summary>
        /// The setter multiplies by 1000, so 20 becomes a 20000 ms sleep. A running loop uses the
        /// new value from its next sleep on.
        /// </summary>
        private void nupTimeExport_ValueChanged(object sender, EventArgs e)
        {
            syncprocess.TimeoutExport = (int)nupTimeExport.Value;
        }

        private void btnStopExportKML_Click(object sender, EventArgs e)
        {
            Thread stopping = new Thread(delegate()
            {
                try
                {
                    // stop returns false when no export is registered. On true, the buttons and
                    // picture return to the idle state, even if the export thread outlasted the
                    // five-second wait.
                    if (syncprocess.stop(SyncProcess.Process.ExportKML))
                    {

                        SetBtnStartExportKml(true);
                        SetBtnStopExportKml(false);
                        SetExportKmlStopped();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            });
            stopping.Start();
        }

        /// <summary>
        /// stopAll aborts and joins each registered thread here on the UI thread, before the form
        /// closes.
        /// </summary>
        private void melvaVik_FormClosing(object sender, FormClosingEventArgs e)
        {
            syncprocess.stopAll();
        }

    }
}
