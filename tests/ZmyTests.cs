/*
 * Checks the zmy library through files written by TestFiles.SaveZmy. Both formats read back to the
 * same 200x150 composite, and .zmw stores one part image per piece beside its index. Inputs that
 * are not zmy data return NOT_ZMYFILE.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace imgW.Tests
{
	public class ZmyTests
	{
		[Theory]
		[InlineData(".zmy")]
		[InlineData(".zmw")]
		public void SavedPictureReadsBackToItsComposite(string ext)
		{
			string dir = TestFiles.NewDir();
			string name = TestFiles.SaveZmy(dir, "pic");
			using (zmy.Zmy z = new zmy.Zmy()) {
				Assert.Equal(zmy.zmy_err.SUCCESS, ext == ".zmy" ? z.ReadZmy(name + ext) : z.ReadZmw(name + ext));

				// Piece 0 is fitted into 200x150; inside the detail area the composite shows the
				// detail piece over the blacked-out part of piece 0.
				Bitmap composite = (Bitmap)z.SourceImage;
				Assert.Equal(new Size(200, 150), composite.Size);
				// The yellow square, 450..550 by 250..350 in the 800x600 source, scales by 0.25 to
				// about 112..137 by 62..87, so (125,75) lies inside it.
				Color c = composite.GetPixel(125, 75);
				Assert.True(c.R > 200 && c.G > 200 && c.B < 80, c.ToString());

				// A 100x100 box fits the 4:3 picture as 100x75, while the factor 0.5 scales the
				// 800x600 source to 400x300.
				Assert.Equal(new Size(100, 75), z.CreateImage(100, 100).Size);
				Assert.Equal(new Size(400, 300), z.CreateImage(0.5).Size);

				using (Bitmap b = new Bitmap(200, 150)) {
					using (Graphics g = Graphics.FromImage(b)) {
						g.Clear(Color.White);
						ImageAttributes ia = new ImageAttributes();
						// Matrix33 scales alpha, here by half.
						ia.SetColorMatrix(new ColorMatrix { Matrix33 = 0.5f });
						z.DrawImage(g, new Rectangle(0, 0, 200, 150), new Rectangle(0, 0, 200, 150), ia);
					}
					// Half-transparent red over white.
					Color p = b.GetPixel(50, 75);
					Assert.True(p.R > 200 && p.G > 60 && p.G < 200, p.ToString());
				}
			}
		}

		[Fact]
		public void ZmwPartsLieBesideTheIndexOnePerPiece()
		{
			string dir = TestFiles.NewDir();
			TestFiles.SaveZmy(dir, "pic");
			// There are two parts, piece 0 and the one detail rectangle; the removed rectangle
			// leaves no part.
			Assert.Equal(2, Directory.GetFiles(dir, "*.zmwpart").Length);
			Assert.True(File.Exists(Path.Combine(dir, "pic0.zmwpart")));
			using (Image im = Image.FromFile(Path.Combine(dir, "pic1.zmwpart"))) {
				Assert.Equal(new Size(150, 150), im.Size);
			}
		}

		[Fact]
		public void NotZmyGivesNotZmyFile()
		{
			string dir = TestFiles.NewDir();
			using (zmy.Zmy z = new zmy.Zmy()) {
				Assert.Equal(zmy.zmy_err.NOT_ZMYFILE, z.ReadZmy(new MemoryStream(Encoding.ASCII.GetBytes("PNG and more bytes"))));
				// An empty index, a short header and an index naming a part file absent from the
				// folder all return NOT_ZMYFILE.
				foreach (string index in new[] { "", "ZM\n", "ZMW01\n0\t0\tpic0.zmwpart\n" }) {
					string file = Path.Combine(dir, "bad.zmw");
					File.WriteAllText(file, index);
					Assert.Equal(zmy.zmy_err.NOT_ZMYFILE, z.ReadZmw(file));
				}
			}
		}
	}
}
