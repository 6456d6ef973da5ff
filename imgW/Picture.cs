/*
 * Holds one picture shown on a form, either a bitmap, a source reached through Zmy, or text
 * rendered to a bitmap by PicString, and keeps where it is drawn (destRect), which part of the
 * source is shown (srcRect), its zoom, gamma, alpha and flips. Mouse presses, moves and releases
 * come in through MoveStart, Moving and MoveEnd; a Trim object gets the first chance to handle
 * them as an edge drag that crops srcRect, and only otherwise a Move object shifts destRect. Paint
 * draws the picture with flips applied, then the guide lines that Trim puts in Lines. Changes
 * invalidate the old and the new destRect on the parent form so both places get repainted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace imgW
{
	public class Picture : IDisposable
    {
        public PicType picType = PicType.IMG;

		public enum PicType
		{
			IMG,
			STRING
		}

		[Serializable]
		public class PicString
		{
			/// <summary>
			/// Only the fontSize and fontFamily setters set this flag; GetImage clears it after
			/// building a new bitmap.
			/// </summary>
			bool needCreateNewImage = true;
			float _fontSize = 50.0f;
			public float fontSize
			{
				get { return _fontSize; }
				set {
					// Font sizes below 14 are raised to 14, so repeated shrinking stops there.
					_fontSize = Math.Max(value, 14.0f);
					needCreateNewImage = true;
				}
			}
			string _fontFamily = "MS UI Gothic";
			public string fontFamily
			{
				get { return _fontFamily; }
				set {
					_fontFamily = value;
					needCreateNewImage = true;
				}
			}
			FontStyle _fontStyle;
			public FontStyle fontStyle
			{
				get { return _fontStyle; }
				set { _fontStyle = value; }
			}
			public Color foreColor { get; private set; }
			public Color backColor { get; private set; }
			public int foreAlpha { get; private set; }
			public int backAlpha { get; private set; }
			string _str = "新規文字列";
			public string str
			{
				get { return _str; }
				set { _str = value; }
			}

			Image img;
			public PicString()
			{
				SetColors(Color.Black, 200, Color.White, 100);
			}
			public void SetColors(Color fc, int fa, Color bc, int ba)
			{
				foreColor = fc;
				backColor = bc;
				foreAlpha = fa;
				backAlpha = ba;
			}
			/// <summary>
			/// Returns the cached bitmap unless it is missing or flagged stale; otherwise it
			/// disposes the old one, so callers must not keep using an image returned earlier.
			/// </summary>
			public Image GetImage()
			{
				if (!needCreateNewImage && img != null) {
					return img;
				}
				needCreateNewImage = false;
				if (img != null) {
					img.Dispose();
				}
				SizeF size;
				Font font = new Font(fontFamily, fontSize, fontStyle);
				// An empty string is replaced by "blank", which is written back into str.
				if (str == "") str = "blank";
				// The text is measured on a throwaway 1x1 bitmap so that the real bitmap can be
				// made just large enough for it.
				using (Bitmap bm = new Bitmap(1, 1)) {
					using (Graphics gra = Graphics.FromImage(bm)) {
						size = gra.MeasureString(str, font);
					}
				}
				// The measured size is truncated to whole pixels.
				img = new Bitmap((int)size.Width, (int)size.Height);
				using (Graphics gra = Graphics.FromImage(img)) {
					using (Brush br = new SolidBrush(Color.FromArgb(backAlpha, backColor))) {
						gra.FillRectangle(br, 0, 0, img.Width, img.Height);
					}
					using (StringFormat format = new StringFormat()) {
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
						format.Trimming = StringTrimming.None;
						format.FormatFlags = StringFormatFlags.NoWrap;
						using (Brush br = new SolidBrush(Color.FromArgb(foreAlpha, foreColor))) {
							gra.DrawString(str, font, br, new Rectangle(0, 0, img.Width, img.Height), format);
						}
					}
				}
				font.Dispose();
				return img;
			}
		}

		public PicString picString;
		public string filename;
		Trim trim;
		Move move;

		Image showImage;
		Image _Image;
		/// <summary>
		/// The getter prefers Zmy's source, then the bitmap or the rendered text by picType. The
		/// setter fills srcRect and destRect only while they are still empty, so a first image is
		/// shown whole at 1:1 and later assignments keep the current crop and position.
		/// </summary>
		public Image Image
		{
			get {
				if (Zmy != null) {
					return Zmy.SourceImage;
				} else if (picType == PicType.IMG) {
					return _Image;
				} else if (picType == PicType.STRING) {
					return picString.GetImage();
				}
				return null;
			}
			set {
				_Image = value;
				if (srcRect == Rectangle.Empty) {
					srcRect = new Rectangle(0, 0, _Image.Width, _Image.Height);
				}
				if (destRect == Rectangle.Empty) {
					destRect = srcRect;
				}
			}
		}

		zmy.Zmy _Zmy;
		public zmy.Zmy Zmy
		{
			get { return _Zmy; }
			set {
				_Zmy = value;
				if (srcRect == Rectangle.Empty) {
					srcRect = new Rectangle(0, 0, _Zmy.SourceImage.Width, _Zmy.SourceImage.Height);
				}
				if (destRect == Rectangle.Empty) {
					destRect = srcRect;
				}
			}
		}

		public Rectangle destRect { get; set; }
		public Rectangle srcRect { get; set; }

		double _ZoomValue = 1.0;
		public double ZoomValue
		{//倍率
			get { return _ZoomValue; }
			set {
				if (picType == PicType.IMG) {
					_ZoomValue = value;
					// For bitmaps the drawn size follows the source size times the zoom, rounded;
					// for example a 200 by 100 srcRect at 1.5 gives 300 by 150. Text only stores
					// the value.
					destRect = new Rectangle(destRect.X, destRect.Y, (int)(srcRect.Width * ZoomValue + 0.5), (int)(srcRect.Height * ZoomValue + 0.5));
				} else if (picType == PicType.STRING) {
					_ZoomValue = value;
				}
			}
		}

		float _Gamma = 1.0f;
		public float Gamma
		{//ガンマ値
			get {
				return _Gamma;
			}
			set {
				if (picType == PicType.STRING) {
					return;
				}
				_Gamma = value;
				// Clamped to 0.1..5.
				_Gamma = Math.Max(0.1f, _Gamma);
				_Gamma = Math.Min(5, _Gamma);
				iAttribute.SetGamma(_Gamma);
				// With Zmy the attributes are applied at draw time, so a repaint is enough;
				// otherwise the buffered copy in showImage must be rebuilt first.
				if (_Zmy != null) {
					Invalidate();
				} else {
					MakeBufferImage();
					Invalidate();
				}
			}
		}

		float _Alpha = 1.0f;
		public float Alpha
		{//アルファ値
			get {
				return _Alpha;
			}
			set {
				// The value is clamped to 0..1 and stored for text too, but only images receive the
				// color matrix.
				_Alpha = Math.Min(1, Math.Max(0, value));
				if (picType == PicType.STRING) {
					return;
				}
				ColorMatrix cm = new ColorMatrix();
				// Matrix33 scales the alpha channel, so 0.5 draws the image half transparent.
				cm.Matrix33 = _Alpha;
				iAttribute.SetColorMatrix(cm);
				if (_Zmy != null) {
					Invalidate();
				} else {
					MakeBufferImage();
					Invalidate();
				}
			}
		}

		bool _flipX = false;
		public bool flipX
		{//水平反転
			get {
				return _flipX;
			}
			set {
				if (_flipX == value) {
					return;
				}
				_flipX = value;
				Invalidate();
			}
		}

		bool _flipY = false;
		public bool flipY
		{//垂直反転
			get {
				return _flipY;
			}
			set {
				if (_flipY == value) {
					return;
				}
				_flipY = value;
				Invalidate();
			}
		}

		public ImageAttributes iAttribute { get; set; }
		public Form Parent { get; set; }
		public List<Line> Lines = new List<Line>();

		public BorderType Border { get; set; }
		
		public Picture(Form f, Image im)
		{
			picType = PicType.IMG;
			Parent = f;
			// The image is set before Trim and Move are made; its setter fills srcRect and
			// destRect.
			Image = im;
			trim = new Trim(this);
			move = new Move(Parent);
			iAttribute = new ImageAttributes();
			iAttribute.SetGamma(_Gamma);
		}

		public Picture(Form f, zmy.Zmy z)
		{
			picType = PicType.IMG;
			Parent = f;
			Zmy = z;
			trim = new Trim(this);
			move = new Move(Parent);
			iAttribute = new ImageAttributes();
			iAttribute.SetGamma(_Gamma);
		}

		/// <summary>
		/// No ImageAttributes is made for text; the Gamma and Alpha setters return before reaching
		/// it for STRING, and Dispose checks it for null.
		/// </summary>
		public Picture(Form f, PicString pics)
		{
			picType = PicType.STRING;
			Parent = f;
			trim = new Trim(this);
			move = new Move(Parent);
			picString = pics;
			Image = picString.GetImage();
		}

		public void MoveStart(Point point)
		{
			// A press on a hovered edge starts a trim instead of a move.
			if (trim.TrimStart(point)) {
				return;
			}
			move.Start(point, destRect);
		}

		public void Moving(Point point)
		{
			// Trimming also tracks which edge is hovered when no trim is under way; it returns
			// false then, and move.Moving returns Rectangle.Empty while no drag is running.
			if (trim.Trimming(point)) {
				return;
			}
			Rectangle re = move.Moving(point);
			if (re == Rectangle.Empty) {
				return;
			}
			Invalidate();
			destRect = re;
			Invalidate();
		}

		public void MoveEnd(Point point)
		{
			// TrimEnd returns true whenever a trim drag was active, so that release does not also
			// end a move.
			if (trim.TrimEnd(point)) {
				return;
			}
			Rectangle re = move.End();
			if (re != Rectangle.Empty) {
				destRect = re;
			}
		}

		public void MoveToCenter(Rectangle re)
		{
			Invalidate();
			// Only the width and height of re are used, so the picture is centred as if re started
			// at 0,0; for an 800 by 600 area and a 200 by 100 picture the top-left becomes
			// 300,250.
			destRect = new Rectangle((re.Right - re.Left) / 2 - destRect.Width / 2,
				(re.Bottom - re.Top) / 2 - destRect.Height / 2, destRect.Width, destRect.Height);
			Invalidate();
		}
		/// <summary>
		/// Scales about the given point so that the pixel under it stays put. Example: left edge
		/// 100, point.X 200, zoom 2 gives xShift 100 and a new left of 0, and the point, now 200
		/// screen pixels in, stays at 200.
		/// </summary>
		public void Zoom(Point point, double zoom)
		{
			_ZoomValue *= zoom;
			// When shrinking, the larger old area is invalidated before destRect changes; when
			// growing, the larger new area is invalidated afterwards.
			if (zoom < 1) {
				Invalidate();
			}
			if (picType == PicType.IMG) {
				int xShift = (int)((point.X - destRect.Left) * (zoom - 1) + 0.5);
				int yShift = (int)((point.Y - destRect.Top) * (zoom - 1) + 0.5);
				//画像移動
				destRect = new Rectangle(
					destRect.X - xShift, destRect.Y - yShift,
					(int)(srcRect.Width * ZoomValue + 0.5),
					(int)(srcRect.Height * ZoomValue + 0.5)
				);
			} else if (picType == PicType.STRING) {
				// Text is zoomed by changing the font size and re-rendering, so destRect and
				// srcRect become the new bitmap's size, shown at its own place.
				picString.fontSize *= (float)zoom;
				Size size = picString.GetImage().Size;
				destRect = new Rectangle(destRect.X, destRect.Y, size.Width, size.Height);//素材移動
				srcRect = new Rectangle(0, 0, size.Width, size.Height);
			}
			if (zoom > 1) {
				Invalidate();
			}
		}
		/// <summary>
		/// Shows the whole source again while keeping the visible part where it is: the crop's
		/// offset in the source, scaled by the zoom, is moved left and up from destRect. With a
		/// flip the offset is measured from the far side; for a 400 wide image with srcRect from 50
		/// to 150 and flipX, x is 250, and at zoom 2 destRect moves left by 500.
		/// </summary>
		public void ResetTrim()
		{
			Invalidate();
			Rectangle orgRect = new Rectangle(0, 0, Image.Width, Image.Height);
			int x = srcRect.X;
			int y = srcRect.Y;
			if (flipX) {
				x = orgRect.Width - srcRect.Right;
			}
			if (flipY) {
				y = orgRect.Height - srcRect.Bottom;
			}
			x = (int)(x * ZoomValue);
			y = (int)(y * ZoomValue);
			Rectangle re = new Rectangle(destRect.X - x, destRect.Y - y, (int)(Image.Width * ZoomValue),
				 (int)(Image.Height * ZoomValue));
			srcRect = orgRect;
			destRect = re;
			Invalidate();
		}
		public void Reset()
		{
			flipX = false;
			flipY = false;
			// The zoom is reset through the field so that ResetTrim computes destRect at zoom 1.
			_ZoomValue = 1.0;
			Gamma = 1.0f;
			ResetTrim();
		}
		public bool HitTest(Point p)
		{
			// Grown by HitRange on every side so edge handles just outside the picture still count
			// as hits.
			Rectangle re = new Rectangle(destRect.X - Trim.HitRange, destRect.Y - Trim.HitRange,
				destRect.Width + Trim.HitRange * 2, destRect.Height + Trim.HitRange * 2);
			return re.Contains(p);
		}

		public void Paint(Graphics g)
		{
			if (Zmy == null) {
				Image img = null;
				if (picType == PicType.IMG) {
					// The buffer made with gamma and alpha is used when it exists.
					img = showImage != null ? showImage : _Image;
				} else if (picType == PicType.STRING) {
					img = picString.GetImage();
				}
				Rectangle re = destRect;
				Rectangle sr = srcRect;
				if (flipX) {
				//水平反転时ClientArea外に表示されてしまうので位置を調整（縮小時はソース画像も拡大して表示数を得る）
					re.X +=re.Width;
					re.Width *= -1;
					// After mirroring, re.X is the right end of the picture. If it lies beyond the
					// client area, nx screen pixels are cut from the rectangle and nx / ZoomValue
					// columns from the start of sr, which the mirror puts on the right. Example:
					// client right 800, destRect X 700 width 200 at zoom 1 gives re.X 900, nx 101,
					// a width of -99 and re.X 798.
					int nx = re.X - Parent.ClientRectangle.Right + 1;
					if (nx > 0) {
						re.Width += nx;
						int xx = (int)(nx / ZoomValue);
						sr.Width -= xx;
						sr.X += xx;
						re.X -= nx + 1;
					}
				}
				if (flipY) {
					re.Y += re.Height;
					re.Height *= -1;
					int ny = re.Y - Parent.ClientRectangle.Bottom + 1;
					if (ny > 0) {
						re.Height += ny;
						int yy = (int)(ny / ZoomValue);
						sr.Height -= yy;
						sr.Y += yy;
						re.Y -= ny + 1;
					}
				}
				// libgdiplus draws nothing, or the wrong part, into a rectangle of negative size, so
				// the mirror is a transform and the image goes into the same rectangle made positive.
				GraphicsState state = g.Save();
				g.TranslateTransform(re.X, re.Y);
				g.ScaleTransform(re.Width < 0 ? -1 : 1, re.Height < 0 ? -1 : 1);
				g.DrawImage(img, new Rectangle(0, 0, Math.Abs(re.Width), Math.Abs(re.Height)), sr.X, sr.Y, sr.Width, sr.Height, GraphicsUnit.Pixel);
				g.Restore(state);
			} else {
				// A flip mirrors the draw about the middle of destRect.
				GraphicsState state = g.Save();
				// Translating by Left+Right and scaling by -1 maps x to Left+Right-x; for destRect
				// from 100 to 300, 100 lands on 300 and 300 on 100.
				g.TranslateTransform(flipX ? destRect.Left + destRect.Right : 0, flipY ? destRect.Top + destRect.Bottom : 0);
				g.ScaleTransform(flipX ? -1 : 1, flipY ? -1 : 1);
				// Gamma and Alpha of 1 draw without attributes.
				if (Gamma == 1.0f && Alpha == 1.0f) {
					Zmy.DrawImage(g, destRect, srcRect, null);
				} else {
					Zmy.DrawImage(g, destRect, srcRect, iAttribute);
				}
				g.Restore(state);
			}

			// Lines are drawn after the image so Trim's guides appear on top.
			foreach (Line l in Lines) {
				g.DrawLine(l.pen, l.p1, l.p2);
			}
			move.Paint(g);
		}

		/// <summary>
		/// Repaints only the area under destRect, and does nothing without a parent form.
		/// </summary>
		public void Invalidate()
		{
			if (Parent != null) {
				Parent.Invalidate(destRect);
			}
		}

		public void Invalidate(Rectangle re)
		{
			Parent.Invalidate(re);
		}

		/// <summary>
		/// Fits the picture into re while keeping its aspect ratio, using the smaller of the two
		/// scale factors. For example a 400 by 200 picture into a 200 by 200 area gives zoom 0.5
		/// and 200 by 100. The top-left is kept unless the result runs past re's right or bottom
		/// edge, then it is pushed back to that edge.
		/// </summary>
		internal void SetSizeToRect(Rectangle re)
		{
			double xpec = (double)re.Width / destRect.Width;
			double ypec = (double)re.Height / destRect.Height;
			double zoom = Math.Min(xpec, ypec);
			_ZoomValue *= zoom;
			int w = (int)(destRect.Width * zoom);
			int h = (int)(destRect.Height * zoom);
			int x = destRect.X;
			int y = destRect.Y;
			if (x + w > re.Right) {
				x += re.Right - (x + w);
			}
			if (y + h > re.Bottom) {
				y += re.Bottom - (y + h);
			}
			Invalidate();
			destRect = new Rectangle(x, y, w, h);
			Invalidate();
		}

		internal void ShowStringSetting()
		{
			DlgStringSetting d = new DlgStringSetting(picString);
			if (d.ShowDialog() != DialogResult.OK) {
				return;
			}
			// The dialog's result replaces picString.
			picString = d.GetFromDlg();
			// The new bitmap is shown whole at the same place, as Zoom does for text.
			Size size = picString.GetImage().Size;
			Invalidate();
			destRect = new Rectangle(destRect.X, destRect.Y, size.Width, size.Height);
			srcRect = new Rectangle(0, 0, size.Width, size.Height);
			Invalidate();
		}

		/// <summary>
		/// Crops to the part of re that overlaps the picture. The change of each edge is measured
		/// in screen pixels and divided by the zoom, truncated, to get source pixels. Example:
		/// destRect 100,100,400,300 at zoom 2 and re 150,120,200,200 give changes of 50, 20, -200,
		/// -100, which become 25, 10, -100, -50 on srcRect.
		/// </summary>
		internal void TrimImage(Rectangle re)
		{
			re.Intersect(destRect);
			if (re.Width == 0 || re.Height == 0) {
				return;
			}

			int ex = re.X - destRect.X;
			int ey = re.Y - destRect.Y;
			int ew = re.Width - destRect.Width;
			int eh = re.Height - destRect.Height;
			destRect = new Rectangle(destRect.X + ex, destRect.Y + ey, destRect.Width + ew, destRect.Height + eh);
			ex = (int)(ex / ZoomValue);
			ey = (int)(ey / ZoomValue);
			ew = (int)(ew / ZoomValue);
			eh = (int)(eh / ZoomValue);
			Rectangle sr = new Rectangle(srcRect.X + ex, srcRect.Y + ey, srcRect.Width + ew, srcRect.Height + eh);
			// Mirrored within the current source, from srcRect.X to srcRect.Right (Y likewise).
			if (flipX) {
				sr.X = srcRect.X + srcRect.Right - sr.X - sr.Width;
			}
			if (flipY) {
				sr.Y = srcRect.Y + srcRect.Bottom - sr.Y - sr.Height;
			}
			srcRect = sr;
		}

		internal void AlphaUp()
		{
			// Steps of 0.1; the Alpha setter clamps the result to 0..1.
			Alpha += 0.1f;
		}

		internal void AlphaDown()
		{
			Alpha -= 0.1f;
		}

		public void Dispose()
		{
			// Image resolves through its getter, so this disposes Zmy's source, the cached text
			// bitmap, or the plain bitmap.
			Image.Dispose();
			if (showImage != null) {
				showImage.Dispose();
			}
			if (iAttribute != null) {
				iAttribute.Dispose();
			}
		}

		/// <summary>
		/// With neutral gamma and alpha the buffer is dropped and Paint draws the original;
		/// otherwise the whole image is rendered once through iAttribute into showImage, which is
		/// made at the image's size on first need and reused.
		/// </summary>
		private void MakeBufferImage()
		{
			if (Gamma == 1.0f && Alpha == 1.0f) {
				if (showImage != null) {
					showImage.Dispose();
					showImage = null;
				}
			} else {
				if (showImage == null) {
					showImage = new Bitmap(Image.Width, Image.Height);
				}
				Graphics gra = Graphics.FromImage(showImage);
				gra.Clear(Color.Transparent);
				gra.DrawImage(Image, new Rectangle(0, 0, Image.Width, Image.Height),
					0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, iAttribute);
				gra.Dispose();
			}
		}

		internal void AlphaReset()
		{
			Alpha = 1.0f;
		}

		internal void FlipX()
		{
			flipX = !flipX;
		}
		internal void FlipY()
		{
			flipY = !flipY;
		}
	}

	/// <summary>
	/// Trim sets NONE or one of the S_ values to mark the hovered edge.
	/// </summary>
	public enum BorderType
	{
		NONE = 0,
		SIZABLE,
		S_LEFT,
		S_TOP,
		S_RIGHT,
		S_BOTTOM
	}
}
