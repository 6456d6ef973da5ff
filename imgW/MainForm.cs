using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace imgW
{
	/// <summary>
	/// The main window: holds the pictures, paints them in order (last on top) and hands the mouse
	/// and the context menu's commands to them.
	/// </summary>
	public class MainForm : Form
	{
		const double WheelZoom = 1.1;
		internal List<Picture> pictures = new List<Picture>();
		Picture movingPicture;
		Point menuPoint;

		public MainForm()
		{
			Text = "imgW";
			ClientSize = new Size(800, 600);
			BackColor = Color.Gray;
			DoubleBuffered = true;

			ContextMenuStrip = new ContextMenuStrip();
			ContextMenuStrip.Items.Add("Open...", null, MenuOpen_Click);
			ContextMenuStrip.Items.Add("Add text", null, MenuAddText_Click);
			AddCommand("Text settings...", p => {
				if (p.picType == Picture.PicType.STRING) {
					p.ShowStringSetting();
				}
			});
			ContextMenuStrip.Items.Add(new ToolStripSeparator());
			AddCommand("Flip horizontal", p => p.FlipX());
			AddCommand("Flip vertical", p => p.FlipY());
			AddCommand("Alpha up", p => p.AlphaUp());
			AddCommand("Alpha down", p => p.AlphaDown());
			AddCommand("Alpha reset", p => p.AlphaReset());
			AddCommand("Gamma up", p => p.Gamma += 0.1f);
			AddCommand("Gamma down", p => p.Gamma -= 0.1f);
			AddCommand("100%", p => p.ZoomValue = 1.0);
			AddCommand("Fit to window", p => p.SetSizeToRect(ClientRectangle));
			AddCommand("Center", p => p.MoveToCenter(ClientRectangle));
			AddCommand("Trim to window", p => p.TrimImage(ClientRectangle));
			AddCommand("Reset trim", p => p.ResetTrim());
			AddCommand("Reset", p => p.Reset());
		}

		/// <summary>
		/// A command acts on the topmost picture under the point where the menu opened, if any.
		/// </summary>
		void AddCommand(string text, Action<Picture> command)
		{
			ContextMenuStrip.Items.Add(text, null, (s, e) => {
				Picture p = PictureAt(menuPoint);
				if (p != null) {
					command(p);
					Invalidate();
				}
			});
		}

		Picture PictureAt(Point point)
		{
			return pictures.LastOrDefault(p => p.HitTest(point));
		}

		/// <summary>
		/// Adds a picture of the file: .zmy and .zmw through zmy, anything else as an image.
		/// </summary>
		internal void OpenFile(string path)
		{
			Picture pic;
			string ext = Path.GetExtension(path).ToLower();
			if (ext == ".zmy" || ext == ".zmw") {
				zmy.Zmy z = new zmy.Zmy();
				zmy.zmy_err err = (ext == ".zmy") ? z.ReadZmy(path) : z.ReadZmw(path);
				if (err != zmy.zmy_err.SUCCESS) {
					z.Dispose();
					MessageBox.Show(this, path + ": " + err, Text);
					return;
				}
				pic = new Picture(this, z);
			} else {
				pic = new Picture(this, Image.FromFile(path));
			}
			pic.filename = path;
			pictures.Add(pic);
			pic.Invalidate();
		}

		void MenuOpen_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog d = new OpenFileDialog()) {
				d.Multiselect = true;
				d.Filter = "Pictures|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.zmy;*.zmw|All files|*.*";
				if (d.ShowDialog(this) == DialogResult.OK) {
					foreach (string file in d.FileNames) {
						OpenFile(file);
					}
				}
			}
		}

		void MenuAddText_Click(object sender, EventArgs e)
		{
			Picture pic = new Picture(this, new Picture.PicString());
			pictures.Add(pic);
			pic.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (Picture p in pictures) {
				p.Paint(e.Graphics);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			menuPoint = e.Location;
			if (e.Button == MouseButtons.Left) {
				movingPicture = PictureAt(e.Location);
				if (movingPicture != null) {
					movingPicture.MoveStart(e.Location);
				}
			}
		}

		/// <summary>
		/// With the button down the pressed picture is dragged or trimmed; with no button the
		/// picture under the pointer tracks the edge and sets the cursor.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (movingPicture != null) {
				movingPicture.Moving(e.Location);
				return;
			}
			Picture p = PictureAt(e.Location);
			if (p != null) {
				p.Moving(e.Location);
			} else {
				Cursor = Cursors.Default;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left && movingPicture != null) {
				movingPicture.MoveEnd(e.Location);
				movingPicture = null;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			Picture p = PictureAt(e.Location);
			if (p != null) {
				p.Zoom(e.Location, e.Delta > 0 ? WheelZoom : 1 / WheelZoom);
			}
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			foreach (Picture p in pictures) {
				p.Dispose();
			}
		}
	}
}
