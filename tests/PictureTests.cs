/*
 * Checks Picture on its own against a plain 800x600 form. Each case either paints into a white
 * 800x600 bitmap through Painted and reads pixels, or drives the edge trim. The trim is driven by
 * calling Moving, MoveStart, Moving and MoveEnd in the order MainForm's mouse handlers would,
 * where the first Moving is the hover that finds the edge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace imgW.Tests
{
	public class PictureTests
	{
		Form form = new Form { ClientSize = new Size(800, 600) };

		static Bitmap Painted(Picture pic)
		{
			Bitmap b = new Bitmap(800, 600);
			using (Graphics g = Graphics.FromImage(b)) {
				g.Clear(Color.White);
				pic.Paint(g);
			}
			return b;
		}

		Picture ZmyPicture()
		{
			zmy.Zmy z = new zmy.Zmy();
			z.ReadZmy(TestFiles.SaveZmy(TestFiles.NewDir(), "pic") + ".zmy");
			return new Picture(form, z);
		}

		[Fact]
		public void FlipDrawsMirroredAlsoWhenTrimmed()
		{
			Picture pic = new Picture(form, TestFiles.RedBlue(400, 200));
			pic.FlipX();
			Bitmap b = Painted(pic);
			// RedBlue is red on the left, so after FlipX blue shows at the left.
			Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(10, 100).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), b.GetPixel(390, 100).ToArgb());

			// Source 100..400 mirrored: blue 0..200, red 200..300.
			pic.TrimImage(new Rectangle(0, 0, 300, 200));
			b = Painted(pic);
			Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(190, 100).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), b.GetPixel(290, 100).ToArgb());
			Assert.Equal(Color.White.ToArgb(), b.GetPixel(310, 100).ToArgb());

			pic.FlipY();
			b = Painted(pic);
			// The colours run in vertical bands, so a vertical flip leaves (10,10) blue.
			Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(10, 10).ToArgb());

			Picture zmyPic = ZmyPicture();
			zmyPic.FlipX();
			// The red left half of the 200x150 composite now lies on the right.
			Color c = Painted(zmyPic).GetPixel(10, 75);
			Assert.True(c.R < 80 && c.B > 200, c.ToString());
		}

		[Fact]
		public void SecondTrimOfFlippedPictureMirrorsWithinTheSource()
		{
			Picture byMenu = new Picture(form, TestFiles.RedBlue(400, 200));
			Picture byEdge = new Picture(form, TestFiles.RedBlue(400, 200));
			foreach (Picture pic in new[] { byMenu, byEdge }) {
				pic.FlipX();
				pic.TrimImage(new Rectangle(0, 0, 300, 200));
				// Flipped, the window's first 300 columns show the source's last 300, so the kept
				// source starts at 100.
				Assert.Equal(new Rectangle(100, 0, 300, 200), pic.srcRect);
			}
			byMenu.TrimImage(new Rectangle(50, 0, 250, 200));
			// Hovering at the left edge first makes the press start a trim, which is then dragged
			// 50 pixels inward.
			byEdge.Moving(new Point(1, 100));
			byEdge.MoveStart(new Point(1, 100));
			byEdge.Moving(new Point(51, 100));
			byEdge.MoveEnd(new Point(51, 100));
			foreach (Picture pic in new[] { byMenu, byEdge }) {
				// Cutting 50 off the left of a flipped picture removes the source's right end
				// (350..400), so the source start stays at 100.
				Assert.Equal(new Rectangle(100, 0, 250, 200), pic.srcRect);
				Assert.Equal(new Rectangle(50, 0, 250, 200), pic.destRect);
			}

			byMenu.ResetTrim();
			Assert.Equal(new Rectangle(0, 0, 400, 200), byMenu.srcRect);
			Assert.Equal(new Rectangle(0, 0, 400, 200), byMenu.destRect);
		}

		[Fact]
		public void PressAndReleaseOnAnEdgeWithoutMoveAppliesNothing()
		{
			Picture pic = new Picture(form, TestFiles.RedBlue(400, 200));
			pic.Moving(new Point(399, 100));
			pic.MoveStart(new Point(399, 100));
			pic.Moving(new Point(300, 100));
			pic.MoveEnd(new Point(300, 100));
			Assert.Equal(302, pic.destRect.Width);

			pic.ResetTrim();
			pic.Moving(new Point(399, 100));
			pic.MoveStart(new Point(399, 100));
			pic.MoveEnd(new Point(399, 100));
			Assert.Equal(400, pic.destRect.Width);
			Assert.Equal(400, pic.srcRect.Width);
		}

		[Fact]
		public void EdgeDragOutwardStopsAtTheImageBorder()
		{
			Action<Picture, int, int> drag = (pic, from, to) => {
				pic.Moving(new Point(from, 100));
				pic.MoveStart(new Point(from, 100));
				pic.Moving(new Point(to, 100));
				pic.MoveEnd(new Point(to, 100));
			};
			Picture left = new Picture(form, TestFiles.RedBlue(400, 200));
			drag(left, 399, 299);
			drag(left, 0, -50);
			// The right trim is kept. Dragging the left edge outward brings nothing back, since
			// the source already starts at 0.
			Assert.Equal(new Rectangle(0, 0, 301, 200), left.srcRect);

			Picture right = new Picture(form, TestFiles.RedBlue(400, 200));
			drag(right, 0, 100);
			drag(right, 399, 449);
			// Unflipped, the right edge already meets the source's end at 400, so the outward drag
			// changes nothing.
			Assert.Equal(new Rectangle(100, 0, 300, 200), right.srcRect);
			// Flipped, the same drag brings back the source's left part, inside the image.
			right.FlipX();
			drag(right, 399, 449);
			Assert.Equal(new Rectangle(50, 0, 350, 200), right.srcRect);
		}

		[Fact]
		public void AlphaFadesZmyAndGammaChangesImagesButNotLabels()
		{
			Picture pic = ZmyPicture();
			// (50,75) lies in the red part, so green is low.
			Assert.True(Painted(pic).GetPixel(50, 75).G < 60);
			for (int i = 0; i < 5; i++) {
				pic.AlphaDown();
			}
			// Five steps down let the white background show through, which raises green.
			Assert.True(Painted(pic).GetPixel(50, 75).G > 100);

			Bitmap gray = new Bitmap(10, 10);
			using (Graphics g = Graphics.FromImage(gray)) {
				g.Clear(Color.FromArgb(128, 128, 128));
			}
			Picture image = new Picture(form, gray);
			image.Gamma = 0.5f;
			// At gamma 0.5 the test expects the 128 grey to brighten past 150.
			Assert.True(Painted(image).GetPixel(5, 5).R > 150);

			Picture label = new Picture(form, new Picture.PicString());
			label.Gamma += 0.1f;
			// For a text label, the test expects the gamma to stay at 1.0 after an increase.
			Assert.Equal(1.0f, label.Gamma);
		}
	}
}
