namespace EVTARA.FIT.FiberChek
{
	partial class PDFHiddenWindow
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.reportViewer = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// reportViewer
			// 
			this.reportViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.reportViewer.Location = new System.Drawing.Point(0, 0);
			this.reportViewer.MinimumSize = new System.Drawing.Size(20, 20);
			this.reportViewer.Name = "reportViewer";
			this.reportViewer.Size = new System.Drawing.Size(81, 45);
			this.reportViewer.TabIndex = 0;
			this.reportViewer.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.reportViewer_DocumentCompleted);
			this.reportViewer.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.reportViewer_Navigated);
			// 
			// PDFHiddenWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(81, 45);
			this.Controls.Add(this.reportViewer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "PDFHiddenWindow";
			this.Opacity = 0D;
			this.ShowInTaskbar = false;
			this.Text = "PDFHiddenWindow";
			this.Load += new System.EventHandler(this.PDFHiddenWindow_Load);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.WebBrowser reportViewer;
	}
}
