/*
 * Drives a MainForm that is never shown. Pictures come from files written to a fresh temporary
 * folder, and mouse handlers are invoked through TestFiles.Mouse. Menu items are clicked by their
 * text, so each command acts at the point of the last press. Dialogs are answered by a
 * TestFiles.WhenShown callback, registered before the call that opens them.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace imgW.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets an empty form and its own
		/// folder.
		/// </summary>
		MainForm form = new MainForm();
		string dir = TestFiles.NewDir();

		string Png(string name)
		{
			string file = Path.Combine(dir, name);
			TestFiles.RedBlue(400, 200).Save(file);
			return file;
		}

		void Menu(string text)
		{
			// PerformClick runs the item's click handler, so commands added through AddCommand act
			// on the picture under the last pressed point.
			form.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick();
		}

		[Fact]
		public void OpenAddsPicturesAtTheirSizes()
		{
			form.OpenFile(Png("a.png"));
			// SaveZmy returns the path without its extension, and the .zmw it wrote is fitted into
			// 200x150.
			form.OpenFile(TestFiles.SaveZmy(dir, "b") + ".zmw");
			Assert.Equal(new Rectangle(0, 0, 400, 200), form.pictures[0].destRect);
			Assert.Equal(new Rectangle(0, 0, 200, 150), form.pictures[1].destRect);
			Assert.EndsWith("b.zmw", form.pictures[1].filename);
		}

		[Fact]
		public void FileThatIsNotZmyIsReportedAndAddsNothing()
		{
			string bad = Path.Combine(dir, "bad.zmy");
			File.WriteAllText(bad, "not a picture");
			bool shown = false;
			// The message box blocks OpenFile until it closes, so the callback must be registered
			// first, and it closes the box.
			TestFiles.WhenShown(box => {
				shown = true;
				box.Close();
			});
			form.OpenFile(bad);
			Assert.True(shown);
			Assert.Empty(form.pictures);
		}

		[Fact]
		public void DragMovesTheTopmostPictureAndAnEdgeTrims()
		{
			form.OpenFile(Png("a.png"));
			form.OpenFile(Png("b.png"));
			Picture top = form.pictures[1];
			// Both pictures lie at the origin. The press hits pictures[1], which is last in the
			// list and so topmost, and the drag moves it by (250-200, 150-100) = (50,50).
			TestFiles.Mouse(form, "OnMouseDown", MouseButtons.Left, 200, 100);
			TestFiles.Mouse(form, "OnMouseMove", MouseButtons.Left, 250, 150);
			TestFiles.Mouse(form, "OnMouseUp", MouseButtons.Left, 250, 150);
			Assert.Equal(new Point(50, 50), top.destRect.Location);
			Assert.Equal(Point.Empty, form.pictures[0].destRect.Location);

			// Over the right edge the cursor turns; a drag that would leave 50 pixels or less
			// keeps the last valid preview.
			TestFiles.Mouse(form, "OnMouseMove", MouseButtons.None, 449, 100);
			// x=449 is the right edge of the moved picture: 50 + 400 - 1.
			Assert.Equal(Cursors.SizeWE, form.Cursor);
			TestFiles.Mouse(form, "OnMouseDown", MouseButtons.Left, 449, 100);
			TestFiles.Mouse(form, "OnMouseMove", MouseButtons.Left, 350, 100);
			Assert.Equal(2, top.Lines.Count);
			TestFiles.Mouse(form, "OnMouseMove", MouseButtons.Left, 60, 100);
			TestFiles.Mouse(form, "OnMouseUp", MouseButtons.Left, 60, 100);
			// The move to 60 is rejected, so the release applies the trim previewed at x=350.
			Assert.Equal(new Rectangle(50, 50, 302, 200), top.destRect);
			Assert.Empty(top.Lines);

			TestFiles.Mouse(form, "OnMouseMove", MouseButtons.None, 700, 500);
			Assert.Equal(Cursors.Default, form.Cursor);
		}

		[Fact]
		public void WheelZoomsAboutThePointer()
		{
			form.OpenFile(Png("a.png"));
			// A delta of 120 zooms by 1.1 about the pointer. 400x200 becomes 440x220 and (100,50)
			// stays fixed, so the corner moves to 100-110=-10 and 50-55=-5.
			TestFiles.Mouse(form, "OnMouseWheel", MouseButtons.None, 100, 50, 120);
			Assert.Equal(new Rectangle(-10, -5, 440, 220), form.pictures[0].destRect);
			TestFiles.Mouse(form, "OnMouseWheel", MouseButtons.None, 100, 50, -120);
			Assert.Equal(new Size(400, 200), form.pictures[0].destRect.Size);
		}

		[Fact]
		public void MenuCommandsActOnThePictureWhereTheMenuOpened()
		{
			form.OpenFile(Png("a.png"));
			Picture pic = form.pictures[0];
			// A right press only sets the menu point, and (700,500) misses the picture, so the
			// flip is skipped.
			TestFiles.Mouse(form, "OnMouseDown", MouseButtons.Right, 700, 500);
			Menu("Flip vertical");
			Assert.False(pic.flipY);
			TestFiles.Mouse(form, "OnMouseDown", MouseButtons.Right, 100, 100);
			Menu("Flip horizontal");
			// Fitting 400x200 into the 800x600 client area keeps the 2:1 ratio, giving 800x400.
			Menu("Fit to window");
			Assert.True(pic.flipX);
			Assert.Equal(new Rectangle(0, 0, 800, 400), pic.destRect);
			Menu("Reset");
			Assert.False(pic.flipX);
			Assert.Equal(new Rectangle(0, 0, 400, 200), pic.destRect);
		}

		[Fact]
		public void TextSettingsOkShowsTheWholeNewLabelAndCancelChangesNothing()
		{
			Menu("Add text");
			Picture label = form.pictures[0];
			Size before = label.destRect.Size;
			TestFiles.Mouse(form, "OnMouseDown", MouseButtons.Right, 10, 10);
			TestFiles.WhenShown(d => {
				((DlgStringSetting)d).textStr.Text = "a much longer label than before";
				d.AcceptButton.PerformClick();
			});
			Menu("Text settings...");
			Assert.Equal("a much longer label than before", label.picString.str);
			// After OK, both rectangles take the size of the newly rendered text image.
			Assert.Equal(new Rectangle(Point.Empty, label.picString.GetImage().Size), label.destRect);
			Assert.True(label.destRect.Width > before.Width);
			Assert.Equal(label.destRect.Size, label.srcRect.Size);

			TestFiles.WhenShown(d => {
				((DlgStringSetting)d).textStr.Text = "x";
				d.CancelButton.PerformClick();
			});
			Menu("Text settings...");
			Assert.Equal("a much longer label than before", label.picString.str);
		}

		[Fact]
		public void DialogEditsComeBackThroughGetFromDlg()
		{
			// The dialog is never shown here. The first style box maps to Bold, and the colour
			// buttons carry their colours in BackColor.
			DlgStringSetting d = new DlgStringSetting(new Picture.PicString());
			Assert.Equal(new Picture.PicString().str, d.textStr.Text);
			d.textStr.Text = "abc";
			d.comboFontFamily.Text = "DejaVu Sans";
			d.numFontSize.Value = 20;
			d.checkStyles[0].Checked = true;
			d.buttonForeColor.BackColor = Color.Red;
			d.numForeAlpha.Value = 255;
			d.buttonBackColor.BackColor = Color.Blue;
			d.numBackAlpha.Value = 0;
			Picture.PicString s = d.GetFromDlg();
			Assert.Equal("abc", s.str);
			Assert.Equal("DejaVu Sans", s.fontFamily);
			Assert.Equal(20.0f, s.fontSize);
			Assert.Equal(FontStyle.Bold, s.fontStyle);
			Assert.Equal(Color.Red, s.foreColor);
			Assert.Equal(255, s.foreAlpha);
			Assert.Equal(Color.Blue, s.backColor);
			Assert.Equal(0, s.backAlpha);
		}
	}
}
