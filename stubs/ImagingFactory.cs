// Stand-in for the phone's imaging library (the COM ImagingFactory of Windows Mobile), which
// does not exist here. It loads each PNG with System.Drawing and paints it into the given hdc.
using System;
using System.Drawing;

namespace iWeather
{
	public class ImagingFactory : IImagingFactory
	{
		public void CreateImageFromFile(string filename, out IImage image)
		{
			image = new FileImage(new Bitmap(filename));
		}

		class FileImage : IImage
		{
			private Bitmap bitmap;

			public FileImage(Bitmap bitmap)
			{
				this.bitmap = bitmap;
			}

			public void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect)
			{
				using (Graphics g = Graphics.FromHdc(hdc))
				{
					g.DrawImage(bitmap, Rectangle.FromLTRB(dstRect.X, dstRect.Y, dstRect.Width, dstRect.Height));
				}
			}
		}
	}
}
