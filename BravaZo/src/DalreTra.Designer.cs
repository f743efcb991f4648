namespace BravaZo
{
    partial class DalreTra
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.numDays = new System.Windows.Forms.NumericUpDown();
            this.dtHoursMinutes = new System.Windows.Forms.DateTimePicker();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tbDays = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numDays)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // numDays
            // 
            this.numDays.Dock = System.Windows.Forms.DockStyle.Right;
            this.numDays.Location = new System.Drawing.Point(52, 0);
            this.numDays.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
            this.numDays.MaximumSize = new System.Drawing.Size(18, 0);
            this.numDays.MinimumSize = new System.Drawing.Size(18, 0);
            this.numDays.Name = "numDays";
            this.numDays.Size = new System.Drawing.Size(18, 20);
            this.numDays.TabIndex = 1;
            this.numDays.TabStop = false;
            this.numDays.ValueChanged += new System.EventHandler(this.numDays_ValueChanged);
            // 
            // dtHoursMinutes
            // 
            this.dtHoursMinutes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dtHoursMinutes.CustomFormat = "H \'hrs\' m \'min\'";
            this.dtHoursMinutes.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtHoursMinutes.Location = new System.Drawing.Point(70, 0);
            this.dtHoursMinutes.MinimumSize = new System.Drawing.Size(90, 20);
            this.dtHoursMinutes.Name = "dtHoursMinutes";
            this.dtHoursMinutes.ShowUpDown = true;
            this.dtHoursMinutes.Size = new System.Drawing.Size(95, 20);
            this.dtHoursMinutes.TabIndex = 1;
            this.dtHoursMinutes.ValueChanged += new System.EventHandler(this.dtHoursMinutes_ValueChanged);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.tbDays);
            this.panel1.Controls.Add(this.numDays);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.MinimumSize = new System.Drawing.Size(70, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(70, 20);
            this.panel1.TabIndex = 0;
            // 
            // tbDays
            // 
            this.tbDays.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbDays.Location = new System.Drawing.Point(1, 0);
            this.tbDays.Name = "tbDays";
            this.tbDays.Size = new System.Drawing.Size(53, 20);
            this.tbDays.TabIndex = 0;
            this.tbDays.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbDays_KeyDown);
            this.tbDays.Leave += new System.EventHandler(this.tbDays_Leave);
            // 
            // DalreTra
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.dtHoursMinutes);
            this.Name = "DalreTra";
            this.Size = new System.Drawing.Size(165, 20);
            this.Load += new System.EventHandler(this.DalreTra_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numDays)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NumericUpDown numDays;
        private System.Windows.Forms.DateTimePicker dtHoursMinutes;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox tbDays;



    }
}
