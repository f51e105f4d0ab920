namespace ValdeTor.Controls
{
    partial class PersonalInfoTextBox : Valnelix.UI.Controls.PWUserControl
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
            ulText = new Valnelix.UI.Controls.PWTextBox();
            ulCheck = new Valnelix.UI.Controls.PWCheckBox();
            label1 = new System.Windows.Forms.Label();
            ulSelection = new Valnelix.UI.Controls.PWComboBox();
            SuspendLayout();
            // 
            // ulText
            // 
            ulText.Location = new System.Drawing.Point(3, 13);
            ulText.Name = "ulText";
            ulText.Size = new System.Drawing.Size(162, 20);
            ulText.TabIndex = 4;
            ulText.Visible = false;
            // 
            // ulCheck
            // 
            ulCheck.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            ulCheck.Location = new System.Drawing.Point(0, -1);
            ulCheck.Name = "ulCheck";
            ulCheck.Size = new System.Drawing.Size(18, 24);
            ulCheck.TabIndex = 5;
            ulCheck.Visible = false;
            ulCheck.CheckedChanged += new System.EventHandler(ulCheck_CheckedChanged);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(0, -2);
            label1.MaximumSize = new System.Drawing.Size(185, 200);
            label1.Name = "label1";
            label1.Padding = new System.Windows.Forms.Padding(2);
            label1.Size = new System.Drawing.Size(39, 17);
            label1.TabIndex = 3;
            label1.Text = "label1";
            label1.Click += new System.EventHandler(label1_Click);
            // 
            // ulSelection
            // 
            ulSelection.Data = null;
            ulSelection.DisplayMember = "Title";
            ulSelection.FormattingEnabled = true;
            ulSelection.Location = new System.Drawing.Point(3, 13);
            ulSelection.Name = "ulSelection";
            ulSelection.SelectedItem = null;
            ulSelection.Size = new System.Drawing.Size(162, 21);
            ulSelection.TabIndex = 6;
            ulSelection.ValueMember = "DataValue";
            ulSelection.Visible = false;
            // 
            // PersonalInfoTextBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            AutoSize = true;
            Controls.Add(ulSelection);
            Controls.Add(ulCheck);
            Controls.Add(ulText);
            Controls.Add(label1);
            Name = "PersonalInfoTextBox";
            Size = new System.Drawing.Size(186, 37);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Valnelix.UI.Controls.PWTextBox ulText;
        private Valnelix.UI.Controls.PWCheckBox ulCheck;
        private System.Windows.Forms.Label label1;
        private Valnelix.UI.Controls.PWComboBox ulSelection;


    }
}
