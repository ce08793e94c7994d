/*
 * Wraps a raw ZALVENOR MagImage and the colour mapper given with it, exposing both through IImage.
 * Geometry, range, bearing and raw pixel members read the MagImage directly. Display members
 * (Bits, BoundaryCount, CopyBits, GetRow, the boundary methods, SavePPM and GetBitmap) go through
 * a ColorImage. That ColorImage is built once by the mapper on first use and then cached. Dispose
 * releases the image, the cache and the mapper together.
 */
using System;
using GalveTia.Sonar.Interfaces;
using ZALVENOR;
using ImageType = GalveTia.Sonar.Interfaces.ImageType;



namespace GalveTia.Sonar.SdkWrapper
{
    public sealed class ImageModel:IImage,IDisposable
    {
        readonly MagImage _Sdk;
        readonly ColorMapperModel _ColorMapper;

        internal ImageModel (MagImage sdk, IColorMapper ColorMapper)
        {
            // The "as" cast yields null for any IColorMapper that is not a ColorMapperModel. In
            // that case every colour-based member later throws InvalidOperationException.
            this._ColorMapper = ColorMapper as ColorMapperModel;
            this._Sdk = sdk;
        }
        private ZALVENOR.ColorMapper ColorMapper { get { return _ColorMapper; } }



        public static implicit operator MagImage (ImageModel model)
        {
            return model._Sdk;
        }

        #region Interface ISdkImage Members


        object IImage.GetBitmap() { return GetBitmap(); }
        /// <summary>
        /// Copies the colour-mapped pixels into a Bgr32 WPF bitmap at 96 DPI. The stride rounds the
        /// row's bit count up to a multiple of 32, then converts it to bytes. For Width 100: 3200
        /// bits stays 3200, and 3200 &gt;&gt; 3 gives 400 bytes. Freeze makes the bitmap immutable
        /// so it can be used from other threads.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource GetBitmap ()
        {
            int len = this.Width * this.Height;
            uint[] data = new uint[len];
            this.CopyBits(data, (uint)len);
            
            int stride = (((this.Width * 32) + 31) & ~31) >> 3;
            System.Windows.Media.Imaging.BitmapSource bitmap
                = System.Windows.Media.Imaging.BitmapSource.Create(
                    this.Width, this.Height, 96.0, 96.0,
                    System.Windows.Media.PixelFormats.Bgr32, null, data, stride );

            bitmap.Freeze();
            return bitmap;
        }
        /// <summary>
        /// On first access the mapper turns the raw image into a ColorImage, and the result is
        /// cached. Later mapper changes therefore do not affect this image. With no mapper, this
        /// throws InvalidOperationException.
        /// </summary>
        ColorImage ColorImage 
        { 
            get 
            {
                if (_ColorImage == null)
                {
                    if (this._ColorMapper == null)
                    {
                        throw (new System.InvalidOperationException ());
                    }
                    _ColorImage = _ColorMapper.MapImage (this._Sdk);
                } 
                return _ColorImage;
            } 
        }
       

        public ImageType Type
        {
            // This is a direct numeric cast, so it relies on the SDK enum and the interface
            // ImageType having matching values.
            get { return (ImageType)_Sdk.ImageType; }
        }

        #endregion

        #region ISdkImage Members


        public IntPtr Bits
        {
            get 
            {
                return this.ColorImage.Bits;
            }
        }

        public int BoundaryCount
        {
            get 
            {
                return this.ColorImage.BoundaryCount;
            }
        }

        public void CopyBits(uint[] data, uint len)
        {
            this.ColorImage.CopyBits(data,len);
        }

        public double FOVMaxAngle
        {
            get { return _Sdk.FOVMaxAngle; }
        }

        public double FOVMinAngle
        {
            get { return _Sdk.FOVMinAngle; }
        }

        public void GetBoundaryLineSegment(int index, out float x0, out float y0, out float x1, out float y1)
        {
            this.ColorImage.GetBoundaryLineSegment(index, out x0, out y0, out x1, out y1);
        }

        public float GetBoundaryRadiansApproximate(int index)
        {
            return ColorImage.GetBoundaryRadiansApproximate(index);
        }

        /// <summary>
        /// This reads the raw MagImage value, not the colour-mapped pixel that CopyBits and GetRow
        /// return.
        /// </summary>
        public uint GetPixel(int row, int col)
        {
            return _Sdk.GetPixel(row, col);
        }

        public void GetPixelCoordinateAtRangeBearing(float range, float radians, out int x, out int y)
        {
            _Sdk.GetPixelCoordinateAtRangeBearing(range, radians, out x, out y);
        }

        public void GetPixelCoordinateAtXY(float xmeters, float ymeters, out int x, out int y)
        {
            _Sdk.GetPixelCoordinateAtXY(xmeters, ymeters, out x, out y);
        }

        public double GetPixelRange(int row, int col)
        {
            return _Sdk.GetPixelRange(row, col);
        }

        public double GetPixelRelativeBearing(int row, int col)
        {
            return _Sdk.GetPixelRelativeBearing(row, col);
        }

        public IntPtr GetRow(int row)
        {
            return this.ColorImage.GetRow(row);
        }

        public int Height
        {
            get { return _Sdk.Height; }
        }

        public int OriginCol
        {
            get { return _Sdk.OriginCol; }
        }

        public int OriginRow
        {
            get { return _Sdk.OriginRow; }
        }

        public double RangeResolution
        {
            get { return _Sdk.RangeResolution; }
        }

        public double BearingResolution
        {
            get { return _Sdk.BearingResolution; }
        }

        public void SavePPM(string file_name)
        {
            this.ColorImage.SavePPM(file_name);
        }

        public int Width
        {
            get { return _Sdk.Width; }
        }

        public float MaxRangeOfPixel
        {
            get { return _Sdk.MaxRangeOfPixel; }
        }
		/// <summary>
		/// Copies the raw 16-bit intensity values from the MagImage. CopyBits, by contrast, returns
		/// 32-bit mapped colours and forces the colour mapping.
		/// </summary>
		public void CopyRawBits(ushort[] data,uint len)
		{
			_Sdk.CopyBits(data, len);
		}
        /// <summary>
        /// The colour image is disposed only if it was ever built. The ColorModelMapper passed to
        /// the constructor is disposed as well, so it cannot be used after this image is disposed.
        /// </summary>
        public void Dispose()
        {
            _Sdk.Dispose();
            if (_ColorImage != null)
            {
                _ColorImage.Dispose();
            }
            if (_ColorMapper != null)
            {
                _ColorMapper.Dispose();
            }
        }

    	#endregion
		ColorImage _ColorImage;
	}
}
