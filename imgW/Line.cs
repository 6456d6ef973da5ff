/*
 * A pen and two end points for one straight line drawn over a picture.
 */
using System.Drawing;

namespace imgW
{
	public class Line
	{
		public Pen pen;
		public Point p1;
		public Point p2;
		public Line(Pen _pen, Point _p1, Point _p2)
		{
			pen = _pen;
			p1 = _p1;
			p2 = _p2;
		}
	}
}
