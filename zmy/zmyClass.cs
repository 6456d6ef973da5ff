/*
 * Cuts a source image and a list of detail rectangles into downscaled JPEG pieces, saved either as
 * a tab-separated index beside separate piece files or as one binary file, and loads either form
 * back. Loading fills the images list with piece 0 as the whole picture and the rest as details.
 * ComposeParts then gives each piece a fractional placement and redraws piece 0 with the details
 * painted over it, and the DrawImage and CreateImage overloads scale the pieces onto a Graphics or
 * a new bitmap. Saving needs SourceImageName set first, and drawing needs a successful read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace zmy
{
	public enum zmy_err
	{
		SUCCESS = 0,
		NOFILE,
		NOT_ZMYFILE,
	}

	public class Zmy : IDisposable
	{
		/// <summary>
		/// Two-character version written after the "ZMW" or "ZMY" tag; the readers accept only
		/// "01".
		/// </summary>
		string Version = "01";

		/// <summary>
		/// Index 0 is the whole picture; each read, a new SourceImageName and Dispose all dispose
		/// and empty this list.
		/// </summary>
		List<ZmyPart> images = new List<ZmyPart>();
		/// <summary>
		/// Detail rectangles in source pixels, used only when saving.
		/// </summary>
		List<Rectangle> rects = new List<Rectangle>();

		string imgFile;
		string zmwDir;

		public string SourceImageName
		{
			get
			{
				if (imgFile == null)
				{
					throw new Exception("No data");
				}
				return imgFile;
			}
			// Throws when the file is missing; otherwise it drops any loaded pieces before
			// switching source.
			set
			{
				if (!File.Exists(value))
				{
					throw new Exception("File not exists \"" + value + "\"");
				}
				ClearParts();

				imgFile = value;
			}
		}

		public Image SourceImage
		{
			get
			{
				if (images.Count == 0)
				{
					throw new Exception("No data");
				}
				return images[0].im;
			}
		}

		public void AddRect(Rectangle re)
		{
			rects.Add(re);
		}

		public void RemoveRect(Rectangle re)
		{
			rects.Remove(re);
		}

		/// <summary>
		/// Writes a "ZMW01" line, then one tab-separated line per piece giving X, Y, Width, Height
		/// and file name: the whole image first, then each rectangle in order. Piece files are
		/// named after the index plus a counter, so pic.zmw gives pic0.zmwpart, pic1.zmwpart.
		/// </summary>
		public void SaveToZmw(string zmwFile, int width, int height)
		{
			List<Rectangle> re = new List<Rectangle>();

			using (Image im = Image.FromFile(imgFile))
			using (StreamWriter sw = new StreamWriter(zmwFile))
			{
				sw.WriteLine("ZMW" + Version);

				re.Add(new Rectangle(0, 0, im.Width, im.Height));
				re.AddRange(rects);

				int cnt = 0;

				foreach (Rectangle r in re)
				{
					int newW;
					int newH;

					// A piece smaller than the limit on both sides keeps its size; otherwise the
					// smaller ratio keeps the aspect, so 4000x2000 into 1000x800 gives 0.25 and
					// 1000x500.
					if (r.Width < width && r.Height < height)
					{
						newW = r.Width;
						newH = r.Height;
					}
					else
					{
						double dw = (double)width / r.Width;
						double dh = height / (double)r.Height;
						double minD = Math.Min(dw, dh);

						newW = (int)(r.Width * minD);
						newH = (int)(r.Height * minD);
					}

					using (Bitmap bit = new Bitmap(newW, newH))
					using (Graphics gr = Graphics.FromImage(bit))
					{
						Rectangle rect = new Rectangle(0, 0, newW, newH);

						gr.DrawImage(im, rect, r, GraphicsUnit.Pixel);

						string pName = Path.GetFileNameWithoutExtension(zmwFile) + cnt.ToString() + ".zmwpart";
						string imgDir = Path.GetDirectoryName(zmwFile);

						bit.Save(Path.Combine(imgDir, pName), ImageFormat.Jpeg);
						sw.WriteLine(r.X + "\t" + r.Y + "\t" + r.Width + "\t" + r.Height + "\t" + pName);
					}

					cnt++;
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// The file holds the five header chars, then for each piece four Int32 values (X, Y,
		/// Width, Height), an Int64 byte count and that many JPEG bytes; zero-sized rectangles are
		/// skipped.
		/// </summary>
		public void SaveToZmy(string zmyFile, int width, int height)
 		{
			List<Rectangle> re = new List<Rectangle>();

			using (Image im = Image.FromFile(imgFile))
			using (FileStream fs = new FileStream(zmyFile, FileMode.Create))
			using (BinaryWriter bw = new BinaryWriter(fs))
			{
				bw.Write(("ZMY" + Version).ToCharArray());
				
				re.Add(new Rectangle(0, 0, im.Width, im.Height));
				re.AddRange(rects);

				int cnt = 0;

				foreach (Rectangle r in re)
				{
					if (r.Width == 0 || r.Height == 0) { continue; }

					double zoom = 1.0;
					if (r.Width > width || r.Height > height)
					{
						double dw = (double)width / r.Width;
						double dh = height / (double)r.Height;
						zoom = Math.Min(dw, dh);
					}
					int newW = (int)(r.Width * zoom);
					int newH = (int)(r.Height * zoom);

					using (Bitmap bit = new Bitmap(newW, newH))
					using (Graphics gr = Graphics.FromImage(bit))
					{
						Rectangle rect = new Rectangle(0, 0, newW, newH);
						gr.DrawImage(im, rect, r, GraphicsUnit.Pixel);

						bw.Write(r.X);
						bw.Write(r.Y);
						bw.Write(r.Width);
						bw.Write(r.Height);

						// On the whole-image piece, each detail area is filled black at this
						// piece's scale, inset by 10 pixels per side; the details come back at
						// higher resolution in their own pieces, which are drawn over piece 0.
						if (cnt == 0)
						{
							for (int i = 1; i < re.Count; i++)
							{
								int space = 10;
								gr.FillRectangle(Brushes.Black, 
									new Rectangle((int)(re[i].X * zoom) + space, (int)(re[i].Y * zoom) + space,
												  (int)(re[i].Width * zoom) - (space * 2), (int)(re[i].Height * zoom) - (space * 2)));
							}
						}

						using (MemoryStream ms = new MemoryStream())
						{
							bit.Save(ms, ImageFormat.Jpeg);

							// The count goes through the writer, and the JPEG bytes then go
							// straight to the file stream right after it.
							bw.Write(ms.Length);
							ms.WriteTo(fs);
						}
					}

					Application.DoEvents();

					cnt++;
				}
			}
		}

		/// <summary>
		/// Returns NOT_ZMYFILE unless the first line starts with "ZMW" and a known two-character
		/// version.
		/// </summary>
		public zmy_err ReadZmw(string zmwFile)
		{
			ClearParts();

			zmwDir = Path.GetDirectoryName(zmwFile);

			using (StreamReader fi = new StreamReader(zmwFile))
			{
				string head = fi.ReadLine();
				if (head == null || head.Length < 5 || head.Substring(0, 3) != "ZMW") { return zmy_err.NOT_ZMYFILE; }

				string imgVer = head.Substring(3, 2);
				switch (imgVer)
				{
					case "01": return ReadZmw_01(fi);
				}
			}
			return zmy_err.NOT_ZMYFILE;
		}

		public zmy_err ReadZmy(string zmyFile)
		{
			using (FileStream fs = new FileStream(zmyFile, FileMode.Open, FileAccess.Read))
			{
				return ReadZmy(fs);
			}
		}

		/// <summary>
		/// Reads five chars and dispatches on the version after "ZMY"; any other tag or version
		/// gives NOT_ZMYFILE.
		/// </summary>
		public zmy_err ReadZmy(Stream stream)
		{
			ClearParts();

			BinaryReader br = new BinaryReader(stream);

			char[] head = new char[5];
			br.Read(head, 0, 5);
			string header = new string(head);

			if (header.Substring(0, 3) != "ZMY") { return zmy_err.NOT_ZMYFILE; }

			switch (header.Substring(3, 2))
			{
				case "01": return ReadZmy_01(br);
			}
			return zmy_err.NOT_ZMYFILE;
		}

		/// <summary>
		/// Fits the picture into width by height while keeping its aspect: an original of 4000x3000
		/// into 800x800 gives 0.2 and an 800x600 bitmap. Returns null when nothing is loaded.
		/// </summary>
		public Image CreateImage(int width, int height)
		{
			if (images.Count == 0) { return null; }

			Rectangle org = images[0].re;
			double zoomW = (double)width / org.Width;
			double zoomH = (double)height / org.Height;
			double zoom = Math.Min(zoomW, zoomH);

			return CreateImage(zoom);
		}

		public Image CreateImage(double f)
		{
			Rectangle org = images[0].re;

			int newW = (int)((org.Width * f) + 0.5);
			int newH = (int)((org.Height * f) + 0.5);
			Bitmap bit = new Bitmap(newW, newH);

			using (Graphics g = Graphics.FromImage(bit))
			{
				DrawImage(g, f);
			}
			return bit;
		}

		public void DrawImage(Graphics g, int width, int height)
		{
			if (images.Count == 0) { return; }

			Rectangle org = images[0].re;

			double zoomW = (double)width / org.Width;
			double zoomH = (double)height / org.Height;
			double zoom = Math.Min(zoomW, zoomH);

			DrawImage(g, zoom);
		}

		/// <summary>
		/// Each piece's source rectangle is scaled by d, and its stored image, which may be
		/// smaller, is stretched over it; list order puts the details over piece 0.
		/// </summary>
		public void DrawImage(Graphics g, double d)
		{
			foreach (ZmyPart zPart in images)
			{
				Rectangle rect = new Rectangle((int)((zPart.re.X * d) + 0.5),
											   (int)((zPart.re.Y * d) + 0.5),
											   (int)((zPart.re.Width * d) + 0.5),
											   (int)((zPart.re.Height * d) + 0.5));
				Rectangle srcRect = new Rectangle(0, 0, zPart.im.Width, zPart.im.Height);

				g.DrawImage(zPart.im, rect, srcRect, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// srcRect is in pixels of piece 0's image, and only the width ratio sets zoom. destRect
		/// (0,0,800,600) with srcRect (100,50,400,300) gives zoom 2 and a whole-picture origin of
		/// (-200,-100).
		/// </summary>
		public void DrawImage(Graphics g, Rectangle destRect, Rectangle srcRect, ImageAttributes ia)
		{
			if (images.Count == 0) { return; }

			double zoom = (double)destRect.Width / srcRect.Width;

			int x = destRect.X - (int)(srcRect.X * zoom);
			int y = destRect.Y - (int)(srcRect.Y * zoom);

			Rectangle rect = new Rectangle(
				x,
				y,
				(int)((images[0].im.Width * zoom) + 0.5),
				(int)((images[0].im.Height * zoom) + 0.5));

			// The clip keeps pieces outside destRect from painting the rest of the surface and is
			// restored afterwards.
			var oldClip = g.Clip;
			g.SetClip(destRect);

			foreach (ZmyPart zPart in images)
			{
				Rectangle calc = zPart.CalcRect(rect);
				Rectangle partSrcRect = new Rectangle(0, 0, zPart.im.Width, zPart.im.Height);

				if (ia == null)
				{
					g.DrawImage(zPart.im, calc, partSrcRect, GraphicsUnit.Pixel);
				}
				else
				{
					g.DrawImage(zPart.im, calc, partSrcRect.X, partSrcRect.Y, partSrcRect.Width, partSrcRect.Height, GraphicsUnit.Pixel, ia);
				}
			}

			g.Clip = oldClip;
		}

		private Rectangle ClipRectangle(Rectangle source, Rectangle target)
		{
			int left   = Math.Max(source.X, target.X);
			int top    = Math.Max(source.Y, target.Y);
			int right  = Math.Min(source.Right, target.Right);
			int bottom = Math.Min(source.Bottom, target.Bottom);

			int w = right - left;
			int h = bottom - top;

			if (w <= 0 || h <= 0) { return Rectangle.Empty; }

			return new Rectangle(left, top, w, h);
		}

		void ClearParts()
		{
			foreach (ZmyPart p in images)
			{
				p.Dispose();
			}
			images.Clear();
		}

		/// <summary>
		/// Each line needs five tab-separated fields with four integers, or the read ends with
		/// NOT_ZMYFILE; files resolve against zmwDir.
		/// </summary>
		zmy_err ReadZmw_01(StreamReader sr)
		{
			while (sr.Peek() != -1)
			{
				string line = sr.ReadLine();
				string[] buf = line.Split('\t');

				if (buf.Length != 5) { return zmy_err.NOT_ZMYFILE; }

				int x, y, width, height;
				string file;

				try
				{
					x = int.Parse(buf[0]);
					y = int.Parse(buf[1]);
					width = int.Parse(buf[2]);
					height = int.Parse(buf[3]);
					file = buf[4];
				}
				catch
				{
					return zmy_err.NOT_ZMYFILE;
				}

				ZmyPart p = new ZmyPart(x, y, width, height, file);
				p.im = Image.FromFile(Path.Combine(zmwDir, file));

				images.Add(p);
			}

			if (images.Count == 0) { return zmy_err.NOT_ZMYFILE; }
			ComposeParts();
			return zmy_err.SUCCESS;
		}

		zmy_err ReadZmy_01(BinaryReader br)
		{
			while (br.BaseStream.Position < br.BaseStream.Length)
			{
				int x = br.ReadInt32();
				int y = br.ReadInt32();
				int width = br.ReadInt32();
				int height = br.ReadInt32();
				long length = br.ReadInt64();

				// A negative count, or one that runs past the stream end, is rejected before any
				// buffer is allocated.
				if (length < 0 || length > br.BaseStream.Length - br.BaseStream.Position)
				{
					return zmy_err.NOT_ZMYFILE;
				}

				byte[] buf = new byte[length];
				br.Read(buf, 0, buf.Length);

				ImageConverter ic = new ImageConverter();
				ZmyPart zPart = new ZmyPart(x, y, width, height, "");
				zPart.im = (Image)ic.ConvertFrom(buf);

				images.Add(zPart);
			}

			if (images.Count == 0) { return zmy_err.NOT_ZMYFILE; }
			ComposeParts();
			return zmy_err.SUCCESS;
		}

		/// <summary>
		/// Gives every piece its position as fractions of the whole picture and replaces piece 0
		/// by the composite of all pieces; both readers call it after loading the pieces.
		/// </summary>
		void ComposeParts()
		{
			//Zoom
			for (int i = 1; i < images.Count; i++)
			{
				ZmyPart z = images[i];

				// Fractions of the whole picture's source rectangle: a whole of 4000x3000 with a
				// piece at (1000,750,2000,1500) gives 0.25, 0.25, 0.5 and 0.5.
				z.posX = (z.re.X == 0) ? 0 : (double)z.re.X / images[0].re.Width;
				z.posY = (z.re.Y == 0) ? 0 : (double)z.re.Y / images[0].re.Height;

				z.posW = (double)z.re.Width / images[0].re.Width;
				z.posH = (double)z.re.Height / images[0].re.Height;

				z.zoom = (int)((double)images[0].im.Width / z.im.Width + 0.5);
			}
			images[0].posX = 0;
			images[0].posY = 0;
			images[0].posW = 1;
			images[0].posH = 1;

			//Zoomed
			var oldIm = images[0].im;
			// CreateImage fits the original size into piece 0's current pixel size and draws every
			// piece, including the old piece 0, so that image can be disposed only afterwards.
			images[0].im = CreateImage(images[0].im.Width, images[0].im.Height);
			oldIm.Dispose();
		}

		public void Dispose()
		{
			foreach (ZmyPart p in images)
			{
				p.Dispose();
			}
			images.Clear();
		}
	}
}
