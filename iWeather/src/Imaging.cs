using System;
using System.Drawing;

namespace iWeather
{
	/// <summary>
	/// The phone's imaging factory, which loads PNG files with their transparency.
	/// </summary>
	public interface IImagingFactory
	{
		void CreateImageFromFile(string filename, out IImage image);
	}

	/// <summary>
	/// An image loaded by IImagingFactory. Draw reads dstRect as a RECT: X is left, Y is top,
	/// Width is right and Height is bottom.
	/// </summary>
	public interface IImage
	{
		void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);
	}
}
