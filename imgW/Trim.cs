/*
 * Lets the user crop a picture by dragging one of its edges. While no drag runs, Trimming watches
 * the cursor and records which edge of destRect is within reach, setting the form's cursor and the
 * picture's Border. TrimStart begins a drag only when an edge was recorded, each later Trimming
 * call computes a preview crop and draws guide lines, and TrimEnd writes the preview into the
 * picture's srcRect and destRect. The return values tell Picture whether the event was used here,
 * so that it is not also treated as a move.
 */
using System.Drawing;
using System.Windows.Forms;

namespace imgW
{
	/// <summary>
	/// NONE means no edge is within reach of the cursor.
	/// </summary>
	enum TrimPosition
	{
		LEFT,
		TOP,
		RIGHT,
		BOTTOM,
		NONE
	}

	class Trim
	{
		/// <summary>
		/// The comparisons are strict, so a point counts when it is less than 3 pixels from an
		/// edge; for an edge at 100 that is 98 to 102.
		/// </summary>
		const int _HitRange = 3;
		public static int HitRange
		{
			get { return _HitRange; }
		}
		Picture pic;

		TrimPosition position = TrimPosition.NONE;
		Point startPoint = Point.Empty;
		Rectangle startDestRect = Rectangle.Empty;
		Rectangle startSrcRect = Rectangle.Empty;
		Rectangle newDestRect = Rectangle.Empty;
		/// <summary>
		/// Stays Rectangle.Empty until a drag produces a valid preview, and TrimEnd applies nothing
		/// while it is empty.
		/// </summary>
		Rectangle newSrcRect = Rectangle.Empty;
		bool triming = false;

		public Trim(Picture p)
		{
			pic = p;
		}
		/// <summary>
		/// Snapshots the picture's rectangles so each preview is computed from where the drag
		/// began.
		/// </summary>
		public bool TrimStart(Point p)
		{
			if (position != TrimPosition.NONE) {
				startPoint = p;
				startDestRect = pic.destRect;
				startSrcRect = pic.srcRect;
				triming = true;
			}
			return triming;
		}
		public bool Trimming(Point p)
		{
			// Text pictures never hover an edge, so position stays NONE and TrimStart never starts
			// a trim for them.
			if (pic.picType == Picture.PicType.STRING) {
				return false;
			}
			if (triming) {
				int x, w, wx, ww, right, y, h, wy, wh, bottom;
				// The image's left and top in the preview's coordinates, where a flipped picture is
				// mirrored within the current source as TrimEnd applies it.
				int imageLeft = pic.flipX ? startSrcRect.X + startSrcRect.Right - pic.Image.Width : 0;
				int imageTop = pic.flipY ? startSrcRect.Y + startSrcRect.Bottom - pic.Image.Height : 0;
				switch (position) {
					case TrimPosition.LEFT:
						// The mouse offset is turned into source pixels by dividing by the zoom
						// and rounding. Example: zoom 2 and a 41 pixel drag to the right give 21
						// source pixels, so the left edge on screen moves by 42.
						x = startSrcRect.X + (int)((p.X - startPoint.X) / pic.ZoomValue + 0.5);
						w = startSrcRect.Right - x;
						wx = (int)(startDestRect.X + (x - startSrcRect.X) * pic.ZoomValue + 0.5);
						ww = (int)(w * pic.ZoomValue + 0.5);
						// The trimmed part must stay inside the image, narrower than it and wider
						// than 50 screen pixels; otherwise the last valid preview stays.
						if (x >= imageLeft && w < pic.Image.Width && ww > 50) {
							newSrcRect = new Rectangle(x, startSrcRect.Y, w, startSrcRect.Height);
							newDestRect = new Rectangle(wx, startDestRect.Y, ww, startDestRect.Height);
							pic.Lines.Clear();
							// Each guide is two pixels wide, white on the edge and black just
							// inside it.
							pic.Lines.Add(new Line(Pens.White,
								new Point(newDestRect.X, newDestRect.Y),
								new Point(newDestRect.X, newDestRect.Bottom)));
							pic.Lines.Add(new Line(Pens.Black
								, new Point(newDestRect.X + 1, newDestRect.Y),
								new Point(newDestRect.X + 1, newDestRect.Bottom)));
						}
						break;
					case TrimPosition.TOP:
						y = startSrcRect.Y + (int)((p.Y - startPoint.Y) / pic.ZoomValue + 0.5);
						h = startSrcRect.Bottom - y;
						wy = (int)(startDestRect.Y + ((y - startSrcRect.Y) * pic.ZoomValue + 0.5));
						wh = (int)(h * pic.ZoomValue + 0.5);
						if (y >= imageTop && h < pic.Image.Height && wh > 50) {
							newSrcRect = new Rectangle(startSrcRect.X, y, startSrcRect.Width, h);
							newDestRect = new Rectangle(startDestRect.X, wy, startDestRect.Width, wh);
							pic.Lines.Clear();
							pic.Lines.Add(new Line(Pens.White,
								new Point(newDestRect.X, newDestRect.Y),
								new Point(newDestRect.Right, newDestRect.Y)));
							pic.Lines.Add(new Line(Pens.Black
								, new Point(newDestRect.X, newDestRect.Y + 1),
								new Point(newDestRect.Right, newDestRect.Y + 1)));
						}
						break;
					case TrimPosition.RIGHT:
						// Only the right end moves, so destRect keeps its X and only its width
						// changes.
						right = startSrcRect.Right + (int)((p.X - startPoint.X) / pic.ZoomValue + 0.5);
						w = right - startSrcRect.Left;
						ww = (int)(w * pic.ZoomValue + 0.5);
						if (right <= imageLeft + pic.Image.Width && w < pic.Image.Width && ww > 50) {
							newSrcRect = new Rectangle(startSrcRect.X, startSrcRect.Y, w, startSrcRect.Height);
							newDestRect = new Rectangle(startDestRect.X, startDestRect.Y, ww, startDestRect.Height);
							pic.Lines.Clear();
							pic.Lines.Add(new Line(Pens.White,
								new Point(newDestRect.Right, newDestRect.Y),
								new Point(newDestRect.Right, newDestRect.Bottom)));
							pic.Lines.Add(new Line(Pens.Black
								, new Point(newDestRect.Right - 1, newDestRect.Y),
								new Point(newDestRect.Right - 1, newDestRect.Bottom)));
						}
						break;
					case TrimPosition.BOTTOM:
						bottom = startSrcRect.Bottom + (int)((p.Y - startPoint.Y) / pic.ZoomValue + 0.5);
						h = bottom - startSrcRect.Top;
						wh = (int)(h * pic.ZoomValue + 0.5);
						if (bottom <= imageTop + pic.Image.Height && h < pic.Image.Height && wh > 50) {
							newSrcRect = new Rectangle(startSrcRect.X, startSrcRect.Y, startSrcRect.Width, h);
							newDestRect = new Rectangle(startDestRect.X, startDestRect.Y, startDestRect.Width, wh);
							pic.Lines.Clear();
							pic.Lines.Add(new Line(Pens.White,
								new Point(newDestRect.X, newDestRect.Bottom),
								new Point(newDestRect.Right, newDestRect.Bottom)));
							pic.Lines.Add(new Line(Pens.Black
								, new Point(newDestRect.X, newDestRect.Bottom - 1),
								new Point(newDestRect.Right, newDestRect.Bottom - 1)));
						}
						break;
				}
				// The whole form is repainted, which clears the previous guide lines.
				pic.Parent.Invalidate();
				return true;
			} else {
				// Edges are checked left, top, right, bottom, so at a corner the left or top edge
				// wins.
				if ((pic.destRect.X - _HitRange) < p.X) {
					if (p.X < (pic.destRect.X + _HitRange)) {
						position = TrimPosition.LEFT;
						pic.Parent.Cursor = Cursors.SizeWE;
						pic.Border = BorderType.S_LEFT;
						return false;
					}
				}
				if ((pic.destRect.Y - _HitRange) < p.Y) {
					if (p.Y < (pic.destRect.Y + _HitRange)) {
						position = TrimPosition.TOP;
						pic.Parent.Cursor = Cursors.SizeNS;
						pic.Border = BorderType.S_TOP;
						return false;
					}
				}
				if ((pic.destRect.Right - _HitRange) < p.X) {
					if (p.X < (pic.destRect.Right + _HitRange)) {
						position = TrimPosition.RIGHT;
						pic.Parent.Cursor = Cursors.SizeWE;
						pic.Border = BorderType.S_RIGHT;
						return false;
					}
				}
				if ((pic.destRect.Bottom - _HitRange) < p.Y) {
					if (p.Y < (pic.destRect.Bottom + _HitRange)) {
						position = TrimPosition.BOTTOM;
						pic.Parent.Cursor = Cursors.SizeNS;
						pic.Border = BorderType.S_BOTTOM;
						return false;
					}
				}
				// No edge is within reach, so the cursor and Border go back to normal.
				position = TrimPosition.NONE;
				pic.Parent.Cursor = Cursors.Default;
				pic.Border = BorderType.NONE;
			}
			return false;
		}

		public bool TrimEnd(Point p)
		{
			if (!triming) {
				return false;
			}

			// If no valid preview was made during the drag, the picture is left as it was.
			if (newSrcRect != Rectangle.Empty) {
				pic.Border = BorderType.NONE;
				pic.Lines.Clear();
				// Preview values are in unflipped coordinates, so they are mirrored within the
				// current source, from srcRect.X to srcRect.Right (Y likewise), before being applied.
				if (pic.flipX) {
					newSrcRect.X = pic.srcRect.X + pic.srcRect.Right - newSrcRect.X - newSrcRect.Width; 
				}
				if (pic.flipY) {
					newSrcRect.Y = pic.srcRect.Y + pic.srcRect.Bottom - newSrcRect.Y - newSrcRect.Height; 
				}
				pic.srcRect = newSrcRect;
				pic.destRect = newDestRect;
				// The preview is used up, so a later press and release with no move applies nothing.
				newSrcRect = Rectangle.Empty;
				pic.Parent.Invalidate();
				// Update forces the repaint to happen now instead of waiting for the next paint
				// message.
				pic.Parent.Update();
			}
			triming = false;
			// Returns true for any finished drag so that the release does not also end a move.
			return true;
		}
	}
}
