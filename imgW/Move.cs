/*
 * Drags a rectangle by the mouse offset from where the drag began, and repaints the outlines of
 * the rectangle's old and new places on the parent form. Start must run first, Moving follows each
 * mouse move, and End finishes the drag and returns the last rectangle.
 */
using System.Windows.Forms;
using System.Drawing;

namespace imgW
{
	class Move
	{
		Form parent;
		/// <summary>
		/// Point.Empty marks that no drag is under way, so Moving and End return Rectangle.Empty
		/// until Start has run.
		/// </summary>
		Point startPoint = Point.Empty;
		Rectangle startRect = Rectangle.Empty;
		Rectangle newRect = Rectangle.Empty;

		public Move(Form f)
		{
			parent = f;
		}

		internal void Start(Point point, Rectangle rect)
		{
			startPoint = point;
			startRect = rect;
			newRect = startRect;
		}

		internal Rectangle Moving(Point point)
		{
			if (startPoint == Point.Empty) {
				return Rectangle.Empty;
			}
			Point offset = new Point(point.X - startPoint.X, point.Y - startPoint.Y);
			// Called before and after newRect changes, so that both the old and the new outline
			// get repainted.
			Invalidate();
			newRect = new Rectangle(startRect.X + offset.X, startRect.Y + offset.Y, startRect.Width, startRect.Height);
			Invalidate();
			return newRect;
		}

		internal Rectangle End()
		{
			if (startPoint == Point.Empty) {
				return Rectangle.Empty;
			}
			startPoint = Point.Empty;
			return newRect;
		}

		/// <summary>
		/// Invalidates only four one-pixel strips along the top, right, bottom and left edges of
		/// newRect, not its inside.
		/// </summary>
		private void Invalidate()
		{
			parent.Invalidate(new Rectangle(newRect.X, newRect.Y, newRect.Width, 1));
			parent.Invalidate(new Rectangle(newRect.Right, newRect.Y, 1, newRect.Height));
			parent.Invalidate(new Rectangle(newRect.X, newRect.Bottom, newRect.Width, 1));
			parent.Invalidate(new Rectangle(newRect.X, newRect.Y, 1, newRect.Height));
		}

		internal void Paint(Graphics g)
		{
		}
	}
}
