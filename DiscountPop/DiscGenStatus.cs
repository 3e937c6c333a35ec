/*
 * The status window DataGen.Run shows while it works: one line of text telling the current stage.
 * Run works on the calling thread with no message loop running, so showing the window and setting
 * StatusText repaint it at once.
 */
namespace DiscountPop {
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Small fixed window with a single status label.
	/// </summary>
	internal class DiscGenStatus : Form {
		private Label statusLabel;

		internal DiscGenStatus( String status ) {
			statusLabel = new Label();
			statusLabel.Dock = DockStyle.Fill;
			statusLabel.TextAlign = ContentAlignment.MiddleCenter;
			statusLabel.Text = status;
			Controls.Add( statusLabel );

			Text = "DiscountPop";
			ClientSize = new Size( 320, 80 );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
		}

		/// <summary>
		/// Shows the new text and repaints straight away.
		/// </summary>
		internal String StatusText {
			set {
				statusLabel.Text = value;
				Repaint();
			}
		}

		/// <summary>
		/// The first text is painted as soon as the window is shown.
		/// </summary>
		protected override void SetVisibleCore( bool value ) {
			base.SetVisibleCore( value );
			if ( value )
				Repaint();
		}

		// no message loop runs during Run, so the paint messages are handled here
		private void Repaint() {
			Refresh();
			Application.DoEvents();
		}
	} // class
} // namespace
