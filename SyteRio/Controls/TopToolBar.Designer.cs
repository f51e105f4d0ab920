using Valnelix.UI.Controls;
using SyteRio.Controls;

namespace SyteRio.Controls
{
  partial class TopToolBar
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public TopToolBar()
    {
      InitializeComponent();
    }

    private void TopToolBar_ButtonPressed(object sender, System.EventArgs e)
    {
      System.Windows.Forms.Control obj = (System.Windows.Forms.Control)sender;

      if (obj.Tag == null) return;

      System.Windows.Forms.Form form = this.FindForm();

      switch (obj.Tag.ToString())
      {
      case "close":
        form.Close();
        break;
      }
    }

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
      this.piLogo = new System.Windows.Forms.PictureBox();
      this.lbVersion = new System.Windows.Forms.Label();
      this.btClose = new PWImageControl();
      ((System.ComponentModel.ISupportInitialize)(this.piLogo)).BeginInit();
      this.SuspendLayout();
      // 
      // piLogo
      // 
      this.piLogo.BackColor = System.Drawing.Color.Transparent;
      this.piLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.piLogo.Image = global::SyteRio.Properties.Resources.valnelix_LG_RGB_small_white_h501;
      this.piLogo.Location = new System.Drawing.Point(16, 16);
      this.piLogo.Name = "piLogo";
      this.piLogo.Size = new System.Drawing.Size(266, 61);
      this.piLogo.TabIndex = 7;
      this.piLogo.TabStop = false;
      // 
      // lbVersion
      // 
      this.lbVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.lbVersion.BackColor = System.Drawing.Color.Transparent;
      this.lbVersion.ForeColor = System.Drawing.Color.DimGray;
      this.lbVersion.Location = new System.Drawing.Point(518, 62);
      this.lbVersion.Name = "lbVersion";
      this.lbVersion.Size = new System.Drawing.Size(165, 18);
      this.lbVersion.TabIndex = 9;
      this.lbVersion.Text = "version info";
      this.lbVersion.TextAlign = System.Drawing.ContentAlignment.BottomRight;
      // 
      // btClose
      // 
      this.btClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btClose.BackColor = System.Drawing.Color.Transparent;
      this.btClose.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btClose.ForeColor = System.Drawing.Color.White;
      this.btClose.Image = global::SyteRio.Properties.Resources.bt_close_15;
      this.btClose.ImageInflation = 0;
      this.btClose.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btClose.Location = new System.Drawing.Point(668, -1);
      this.btClose.Name = "btClose";
      this.btClose.Size = new System.Drawing.Size(16, 16);
      this.btClose.StatusLocation = new System.Drawing.Point(0, 0);
      this.btClose.StatusSize = 0;
      this.btClose.TabIndex = 10;
      this.btClose.Tag = "close";
      this.btClose.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btClose.TextTop = 0;
      this.btClose.Title = null;
      this.btClose.ToolTipText = null;

      // 
      // TopToolBar
      // 
      this.BackgroundImage = global::SyteRio.Properties.Resources.topbar_bg2;
      this.Controls.Add(this.btClose);
      this.Controls.Add(this.lbVersion);
      this.Controls.Add(this.piLogo);
      this.Name = "TopToolBar";
      this.Size = new System.Drawing.Size(683, 80);
      this.ButtonPressed += new System.EventHandler(this.TopToolBar_ButtonPressed);
      ((System.ComponentModel.ISupportInitialize)(this.piLogo)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.PictureBox piLogo;
    public System.Windows.Forms.Label lbVersion;
    private PWImageControl btClose;
  }

}
