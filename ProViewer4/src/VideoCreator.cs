/*
 * Turns WPF visuals into frames of an AVI video file. Assigning CurrentFrame renders the visual
 * into an off-screen bitmap, re-encodes it as PNG in memory and decodes it into a GDI+ Bitmap held
 * in Frame. AddFrame then appends that bitmap to the video stream and disposes it. The off-screen
 * bitmap and the stream are both created on first use from Width, Height and FPS, so these must be
 * final before the first frame. Close ends the file.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AviFile;

namespace ProViewer4
{
	class VideoCreator
	{
		AviManager aviManager;
		VideoStream aviStream;
        RenderTargetBitmap image;
				
		public int Width { get; set; }
		public int Height { get; set; }
		public double FPS { get; set; }

		VideoStream Stream
		{
			get
			{
				if (aviStream == null)
				{
					// The buffer size is one frame in bytes: Pbgra32 has 32 bits per pixel, so 640
					// x 480 gives 640 * 480 * 32 / 8 = 1,228,800.
					aviStream = aviManager.AddVideoStream(
						true, FPS, Width * Height * PixelFormats.Pbgra32.BitsPerPixel / 8,
						Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				}

				return aviStream;
			}
			set
			{
				aviStream = value;
			}
		}
		
		RenderTargetBitmap Image
		{
			get
			{
				if (image == null)
				{
                    // At 96 DPI one device-independent unit equals one pixel, so the visual is
                    // drawn at its layout size.
                    image = new RenderTargetBitmap(Width, Height, 96.0, 96.0, PixelFormats.Pbgra32);
				}

				return image;
			}
			set
			{
				image = value;
			}
		}

		Bitmap Frame { get; set; }

		public Visual CurrentFrame
		{
			set
			{
                Image.Render(value);
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(Image));
                MemoryStream memStream = new MemoryStream();
                enc.Save(memStream);
                // Saving leaves the position at the end, so it is reset to let FromStream read the
                // PNG from the start.
                memStream.Position = 0;

                Frame = (Bitmap)System.Drawing.Image.FromStream(memStream);
			}
		}

        public VideoCreator(string filename, int width, int height, int fps = 25)
		{
			aviManager = new AviManager(filename, false);
			Width = width;
			Height = height;
			FPS = fps;
		}

		/// <summary>
		/// Does nothing until CurrentFrame has been assigned.
		/// </summary>
		public void AddFrame()
		{
			if (Frame != null)
			{
				if (Stream == null)
				{
					Stream = aviManager.AddVideoStream(true, FPS, Frame);
				}
				else
				{
					Stream.AddFrame(Frame);
				}
				// The bitmap is disposed once it is written, so CurrentFrame must be assigned
				// again before the next AddFrame.
				Frame.Dispose();
			}
		}

		public void Close()
		{
			aviManager.Close();
		}
	}
}
