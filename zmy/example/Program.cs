using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace zmy.example
{
	/// <summary>
	/// Saves a picture with its detail rectangles as .zmy and .zmw, reads both back and writes
	/// each composite as a PNG.
	/// usage: example SOURCE NAME WIDTH HEIGHT X,Y,W,H [X,Y,W,H ...]
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 5)
			{
				Console.Error.WriteLine("usage: example SOURCE NAME WIDTH HEIGHT X,Y,W,H [X,Y,W,H ...]");
				return 2;
			}
			int width = int.Parse(args[2]);
			int height = int.Parse(args[3]);

			using (Zmy zmy = new Zmy())
			{
				zmy.SourceImageName = args[0];
				for (int i = 4; i < args.Length; i++)
				{
					string[] v = args[i].Split(',');
					zmy.AddRect(new Rectangle(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3])));
				}
				zmy.SaveToZmy(args[1] + ".zmy", width, height);
				zmy.SaveToZmw(args[1] + ".zmw", width, height);
			}

			foreach (string ext in new string[] { ".zmy", ".zmw" })
			{
				using (Zmy zmy = new Zmy())
				{
					zmy_err err = (ext == ".zmy") ? zmy.ReadZmy(args[1] + ext) : zmy.ReadZmw(args[1] + ext);
					Console.WriteLine(args[1] + ext + ": " + err);
					if (err != zmy_err.SUCCESS) { return 1; }

					using (Image im = zmy.CreateImage(width, height))
					{
						im.Save(args[1] + ext + ".png", ImageFormat.Png);
					}
				}
			}
			return 0;
		}
	}
}
