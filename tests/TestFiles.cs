using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace imgW.Tests
{
	/// <summary>
	/// Pictures made for the tests in a folder of their own, and the user's side of a window:
	/// mouse events and modal dialogs.
	/// </summary>
	static class TestFiles
	{
		public static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "imgW-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// A bitmap, left half red and right half blue.
		/// </summary>
		public static Bitmap RedBlue(int width, int height)
		{
			Bitmap b = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(b)) {
				g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
				g.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
			}
			return b;
		}

		/// <summary>
		/// Saves an 800x600 picture with a yellow square inside the detail rectangle
		/// (400,200,200,200) as NAME.zmy and NAME.zmw, fitted into 200x150; a second rectangle
		/// is added and removed again.
		/// </summary>
		public static string SaveZmy(string dir, string name)
		{
			string src = Path.Combine(dir, name + ".png");
			using (Bitmap b = RedBlue(800, 600)) {
				using (Graphics g = Graphics.FromImage(b)) {
					g.FillRectangle(Brushes.Yellow, 450, 250, 100, 100);
				}
				b.Save(src);
			}
			using (zmy.Zmy z = new zmy.Zmy()) {
				z.SourceImageName = src;
				z.AddRect(new Rectangle(400, 200, 200, 200));
				z.AddRect(new Rectangle(0, 0, 100, 100));
				z.RemoveRect(new Rectangle(0, 0, 100, 100));
				z.SaveToZmy(Path.Combine(dir, name + ".zmy"), 200, 150);
				z.SaveToZmw(Path.Combine(dir, name + ".zmw"), 200, 150);
			}
			return Path.Combine(dir, name);
		}

		/// <summary>
		/// Calls the form's own handler, OnMouseDown, OnMouseMove, OnMouseUp or OnMouseWheel.
		/// </summary>
		public static void Mouse(Form f, string handler, MouseButtons button, int x, int y, int delta = 0)
		{
			typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(f, new object[] { new MouseEventArgs(button, 1, x, y, delta) });
		}

		/// <summary>
		/// Acts on the next modal form once it is shown, from inside its modal loop.
		/// </summary>
		public static void WhenShown(Action<Form> act)
		{
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += (s, e) => {
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Modal && o.Visible);
				if (f != null) {
					t.Stop();
					act(f);
				}
			};
			t.Start();
		}
	}
}
