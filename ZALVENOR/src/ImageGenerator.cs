using System;
using System.Runtime.InteropServices;

namespace ZALVENOR
{
    /// <summary>
    /// Class for setting imaging options and creating SoundMetaData.
    /// </summary>
    /// <remarks>
    /// This class is used to set options that affect the quality and format of 
    /// the output images and range profiles created by the Ping. In addition 
    /// to the standard image generation methods, this class also provides 
    /// SoundMetaData.  To use SoundMetaData, first create an ImageGenerator, 
    /// and then call 
    /// <see cref="GetRangeProfile"/> 
    /// to generate a range profile of the ping.  Other setter methods 
    /// in this class can be used as well to configure the output of 
    /// the GetRangeProfile method.
    /// </remarks>
    /// <example>
    /// <para>
    /// Create an ImageGenerator, pass it to a Ping, then
    /// request an image.
    /// </para>
    /// <code>
    /// class Program
    /// {
    ///     static void Main(string[] args)
    ///     {
    ///        Transducer xdcr = new Transducer();
    ///        Head head = new Head(xdcr);
    ///        ImageGenerator imager = new ImageGenerator();
    ///        imager.SetHead(head);
    ///        Ping ping = new Ping();
    ///        Pinger pinger = new SerialPinger("COM3", 115200);
    ///        pinger.AddHandler(ping);
    ///        MagImage image = imager.GetImageXY(ping);
    ///        head.MarkImageDataConsumed(image);
    ///        pinger.Dispose();
    ///     }
    /// }
    /// </code>
    /// </example>
    public class ImageGenerator : IDisposable
    {
        // ----- managed resources -----
        private readonly HandleRef _handle;
        /// <summary>
        /// This becomes true once the native object has been destroyed. It is never reset, so a
        /// disposed instance cannot be used again.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Creates the underlying ImageGenerator object.
        /// </summary>
        /// <remarks>Must be called before trying to generate any images.</remarks>
        public ImageGenerator()
        {
            IntPtr p = NativeMethods.OBNOROImageGenerator_Create();
            // HandleRef pairs the native pointer with this wrapper. The marshaller then keeps the
            // wrapper alive for the whole length of each P/Invoke call that receives the handle.
            _handle = new HandleRef(this, p);
        }

        /// <summary>
        /// Creates the underlying ImageGenerator object. Not for direct use.
        /// </summary>
        /// <remarks>
        /// This constructor is used automatically by pinner configuration routines 
        /// (and is not, therefore, for direct call). It is an unfortunate artifact 
        /// of the use of swig wrappers in other (python/matlab) SDKs, and is a hold 
        /// over here to maintain compatibility between language extensions.
        /// </remarks>
        internal ImageGenerator(IntPtr p)
        {
            // This constructor wraps a pointer created elsewhere and takes ownership of it.
            // Dispose and the finalizer destroy it the same way as a pointer from the public
            // constructor. The code that supplies p must therefore not destroy it separately or
            // give the same pointer to a second wrapper, or the native object is destroyed twice.
            _handle = new HandleRef(this, p);
        }

        // ----- lifetime -----

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ImageGenerator()
        {
            // This passes false because, during finalization, other managed objects may already
            // have been finalized. The class releases only the native object, and Dispose(bool)
            // does that whatever the flag is.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once the native object is destroyed, the finalizer has nothing left to do, so the
            // object is taken off the finalization queue.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // The flag is set before the native destroy. A second Dispose call, or a finalizer
            // that runs after an explicit Dispose, then returns early instead of destroying the
            // same native object again.
            _disposed = true;
            // Both the explicit path and the finalizer path reach this call. The only resource
            // held is the native object, and no managed members need releasing. After this call
            // every public member throws ObjectDisposedException through its _disposed check. The
            // pointer this call returns is discarded.
            NativeMethods.OBNOROImageGenerator_Destroy(_handle);
        }

        /// <summary>
        /// Informs the ImageGenerator of the transducer configuration.
        /// </summary>
        /// <remarks>
        /// This method provides the (required) link between the 
        /// data returned from the Ping and and imaging methods.
        /// </remarks>
        /// <param name="head">The Head (transducer configuration) to use.</param>
        public void SetHead(Head head)
        {
            // Each public member checks this flag before touching the handle. After Dispose the
            // handle still holds the address of a native object that no longer exists.
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // A null head throws NullReferenceException when head.Handle is read, before the
            // native call is made.
            int retval = NativeMethods.OBNOROImageGenerator_SetHead(_handle, head.Handle);
            // This keeps the wrapper reachable until the native call has returned, so the
            // finalizer cannot run Dispose(false) and destroy the native object while the call is
            // still using it. The same call follows every native call in this class, and it has to
            // stay after that call, not before it.
            GC.KeepAlive(this);
            // Zero means success. Any other value is an error code from the native library and is
            // carried into SdkException unchanged. Every wrapper in this class uses this rule.
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Tests for compatibility between an ImageGenerator and a Head.
        /// </summary>
        /// <remarks>
        /// <para>
        /// For RTheta images, the data must be sampled in such a way as 
        /// to match the range resolution.  For images in XY and range profile, 
        /// any sample rate is acceptable
        /// </para>
        /// </remarks>
        /// <param name="head">Head to test for valid use with this ImageGenerator</param>
        public bool IsValidForHead(Head head)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            int valid;
            int retval = NativeMethods.OBNOROImageGenerator_IsValidForHead(_handle, head.Handle, out valid);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
            // Any positive value counts as valid. Zero and negative values return false.
            return valid > 0;
        }

        /// <summary>
        /// Sets the resolution policy applied when creating images.
        /// </summary>
        /// <param name="resolutionPolicy"> The resolution policy</param>
        public void SetImageResolutionPolicy(ImageRes resolutionPolicy)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The enum is passed as its underlying int, so the ImageRes members must keep the
            // numeric values the native library expects.
            int retval = NativeMethods.OBNOROImageGenerator_SetImageResolutionPolicy(_handle, (int)resolutionPolicy);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the resolution policy applied when creating images.
        /// </summary>
        /// <returns>ImageRes value</returns>
        public ImageRes ImageResolutionPolicy
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                int resolutionPolicy;
                int retval = NativeMethods.OBNOROImageGenerator_GetImageResolutionPolicy(_handle, out resolutionPolicy);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                // The native int is cast without validation. A value with no matching ImageRes
                // member still comes back, carrying that number.
                return (ImageRes)resolutionPolicy;
            }
        }

        /// <summary>
        /// Retrieves which image filters are currently applied.
        /// </summary>
        /// <returns>ImageFilterFlags enumerated value.</returns>
        public ImageFilterFlags ImageFilterFlags
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                int flags;
                int retval = NativeMethods.OBNOROImageGenerator_GetImageFilterFlags(_handle, out flags);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                // Filter flags are combined bitwise. Any bit the native side sets that has no
                // named ImageFilterFlags member is kept in the returned value.
                return (ImageFilterFlags)flags;
            }
        }

        /// <summary>
        /// Sets which image filters to apply when generating images.
        /// </summary>
        /// <param name="flags">enumerated filter values (can be combined with |)</param>
        public void SetImageFilterFlags(ImageFilterFlags flags)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The combined flags are passed as one int, so each flag value must match its bit on
            // the native side.
            int retval = NativeMethods.OBNOROImageGenerator_SetImageFilterFlags(_handle, (int)flags);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the range accuracy (resolution) of the pinger used to create the datafile.
        /// </summary>
        /// <remarks>
        /// A OBNORO is actually capable of more RangeResolution than it has accuracy.  
        /// To properly create an RThetaImage, the data must be sampled at a sufficiently 
        /// fine level that it can support the RangeResolution of the pinger.  The value 
        /// returned by this method is the native accuracy of the pinger creating this data.
        /// </remarks>
        /// <returns>Range resolution, in meters.</returns>
        public float RangeResolution
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                float resolution;
                // The value is in meters per range sample. For example, 0.03125 means one sample
                // every 3.125 cm, which is 32 samples per meter.
                int retval = NativeMethods.OBNOROImageGenerator_GetRangeResolution(_handle, out resolution);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return resolution;
            }
        }

        /// <summary>
        /// Sets the range accuracy (resolution) of the pinger used to create the datafile.
        /// </summary>
        /// <remarks>
        /// This method can be used to override the range accuracy of the data. Normally this 
        /// value is read from the Ping, and need not be manually set.
        /// </remarks>
        /// <param name="resolution_in_meters"></param>
        public void SetRangeResolution(float resolution_in_meters)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // This value overrides the resolution otherwise taken from the ping. It is passed
            // unchecked, so a zero or negative value can only be rejected through the return code.
            int retval = NativeMethods.OBNOROImageGenerator_SetRangeResolution(_handle, resolution_in_meters);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the Intensity threshold for a Range Profile.
        /// </summary>
        /// <remarks>
        /// Range profiles are generated from cross sections through the image 
        /// in r-theta space.  This method returns the intensity (brightness) 
        /// threshold used to determine the first strong return in the image.
        /// </remarks>
        /// <returns>Range Profile Intensity Threshold</returns>
        public ushort RangeProfileIntensityThreshold
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                ushort threshold;
                int retval = NativeMethods.OBNOROImageGenerator_GetRangeProfileIntensityThreshold(_handle, out threshold);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return threshold;
            }

        }

        /// <summary>
        /// Sets the Intensity threshold for a Range Profile.
        /// </summary>
        /// <remarks>
        /// Range profiles are generated from cross sections through the image 
        /// in r-theta space.  This method sets the intensity (brightness) 
        /// threshold used to determine the first strong return in the image.
        /// </remarks>
        /// <param name="threshold">Range Profile Intensity Threshold</param>
        public void SetRangeProfileIntensityThreshold(ushort threshold)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // Using ushort limits the threshold to 0 through 65535, and the native side receives
            // it as an unsigned 16-bit value.
            int retval = NativeMethods.OBNOROImageGenerator_SetRangeProfileIntensityThreshold(_handle, threshold);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the Start Range setting from the ImageGenerator
        /// </summary>
        /// <remarks>
        /// At close ranges, transducer reverberation generally swamps 
        /// all other acoustic returns.  This method retrieves the range 
        /// after which the range profile search for the first target 
        /// that exceeds a threshold begins.  It is therefore the equivalent 
        /// of a "blanking" range.  Range Profiles generated by a ping 
        /// will return 0 (start of image) until this range.
        /// </remarks>
        /// <returns>The StartRange used when the RangeProfile image 
        /// was originally imaged.</returns>
        public float RangeProfileStartRange
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                float start_range;
                int retval = NativeMethods.OBNOROImageGenerator_GetRangeProfileStartRange(_handle, out start_range);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return start_range;
            }
        }

        /// <summary>
        /// Sets the Start Range for the ImageGenerator
        /// </summary>
        /// <remarks>
        /// At close ranges, transducer reverberation generally swamps 
        /// all other acoustic returns.  This method sets the range 
        /// after which the range profile search for the first target 
        /// that exceeds a threshold begins.  It is therefore the equivalent 
        /// of a "blanking" range.  Range Profiles generated by a ping 
        /// will return 0 (start of image) until this range.
        /// </remarks>
        /// <param name="start_range">The StartRange to use for range profiles and sonar.dat creation</param>
        public void SetRangeProfileStartRange(float start_range)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            int retval = NativeMethods.OBNOROImageGenerator_SetRangeProfileStartRange(_handle, start_range);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Sets the size (in pixels) of MagImages created by the ImageGenerator.
        /// </summary>
        /// <param name="width">Width in pixels</param>
        /// <param name="height">Height in pixels</param>
        public void SetXYImageSize(int width, int height)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");
            // Width and height are sent to the native side unchecked. An invalid size can only be
            // rejected through a nonzero return, which becomes an SdkException.
            int retval = NativeMethods.OBNOROImageGenerator_SetXYImageSize(_handle, width, height);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Sets the width (in pixels) of RThetaImages created by the ImageGenerator.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The resolution in the "r" direction is computed from the ping by 
        /// ImageGenerator.  It is equal to the native range resolution of 
        /// the pinger, unless that resolution is coarser than the imager's 
        /// range accuracy (computed from the mathematical constraints 
        /// of taking images in these two undersampled spaces) at which point 
        /// the imager range accuracy is used.
        /// </para>
        /// <para>
        /// For example, gemini sends with a resolution of 1/32 of a meter, 
        /// (about 3.125 cm). However, with the Transducer focal point used for 
        /// most imaging, the imager cannot place accurate (within one pixel) 
        /// points at ranges smaller than ~10cm. Therefore, gemini uses 
        /// a native resolution of 10cm in RTheta space. Higher resolutions 
        /// images can be created by decreasing the focal point of the transducer, 
        /// and then the full range accuracy of the transducer can be used.
        /// </para>
        /// </remarks>
        /// <param name="width"></param>
        public void SetRThetaImageWidth(int width)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The width is sent unchecked. The resolution along r is worked out from the ping, so
            // this call sets only the pixel count, not the meters per pixel.
            int retval = NativeMethods.OBNOROImageGenerator_SetRThetaImageWidth(_handle, width);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the width (in pixels) of RThetaImages created by the ImageGenerator.
        /// </summary>
        /// <value>Width in pixels.</value>
        public int RThetaImageWidth
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                int width;
                int retval = NativeMethods.OBNOROImageGenerator_GetRThetaImageWidth(_handle, out width);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return width;
            }
        }

        /// <summary>
        /// Create a MagImage from a Ping.
        /// </summary>
        /// <remarks>
        /// This image can be displayed directly on the screen.
        /// </remarks>
        /// <param name="ping"></param>
        /// <returns>Underlying MagImage</returns>
        public MagImage GetImageXY(Ping ping)
        {
            // This starts as zero and is filled in by the native call through the ref argument. It
            // is wrapped only after a zero return, so a failed call creates no MagImage.
            IntPtr img = default(IntPtr);

            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // A null ping throws NullReferenceException when ping.Handle is read, before the
            // native call is made.
            int retval = NativeMethods.OBNOROImageGenerator_GetImageXY(_handle, ping.Handle, ref img);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
            return new MagImage(img);
        }

        /// <summary>
        /// Create a Mag(Range, Theta) Image from a Ping.
        /// </summary>
        /// <remarks>
        /// <para>
        /// A Pinger transmits a pie-shaped wedge of sound and measures the 
        /// returned echoes in polar (Range, Theta) space.  The resulting 
        /// RTheta image corrects for several imaging artifacts, the 
        /// primary one being how the echoes of the imaging points line up with 
        /// samples taken at a regular rate over Range. The RTheta image also 
        /// corrects for range distortions due to the speed of sound in water 
        /// (which varies with temperature, pressure and salinity.)
        /// </para>
        /// </remarks>
        /// <param name="ping">Ping from which to create the Image</param>
        /// <returns>Underlying MagImage.</returns>
        public MagImage GetImageRTheta(Ping ping)
        {
            IntPtr img = default(IntPtr);

            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The output contract is the same as for GetImageXY. The native side writes the image
            // address into img, and the address is wrapped only after success.
            int retval = NativeMethods.OBNOROImageGenerator_GetImageRTheta(_handle, ping.Handle, ref img);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);

            return new MagImage(img);
        }

        /// <summary>
        /// Takes a slice out of the (Range, Theta) matrix along a constant theta to get a slice of intensities by Range.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This range profile is created by first searching for an echo with 
        /// a greater intensity than the IntensityThreshold. Then the method 
        /// searches local band for the maximum intensity peak. The range 
        /// from the transducer to this peak is the range of the echo.
        /// </para>
        /// <para>
        /// For images created with the Transducer Steering Angle (TSA) not 
        /// set to zero, the steering angle is taken into account when 
        /// calculating the range.
        /// </para>
        /// </remarks>
        /// <param name="ping">Ping from which to create the Image</param>
        /// <returns>RangeProfile based on ping</returns>
        public RangeProfile GetRangeProfile(Ping ping)
        {
            IntPtr ranges = default(IntPtr);

            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The native call writes the address of the new profile into ranges. The RangeProfile
            // is built only after a zero return.
            int retval = NativeMethods.OBNOROImageGenerator_GetRangeProfile(_handle, ping.Handle, ref ranges);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
            return new RangeProfile(ranges);
        }

        /// <summary>
        /// Returns the stored RangeProfile from a ping.
        /// </summary>
        /// <remarks>
        /// This method can be used to 
        /// synchronize the RangeProfiles with SoundMetaData written to a sonar.son 
        /// file.  Call this method after Head.GetImage(), or 
        /// ImageGenerator.GetRangeProfile(), to get the RangeProfile.  
        /// Then call Head.GetSoundMetaData to store the meta data synchronized 
        /// to the .son file image.
        /// </remarks>
        /// <param name="ping">Ping from which to read the RangeProfile</param>
        /// <returns>RangeProfile stored with the ping.</returns>
        public RangeProfile GetStoredRangeProfile(Ping ping)
        {
            IntPtr ranges = default(IntPtr);

            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // This reads the profile already stored with the ping instead of computing one. Its
            // content therefore depends on which earlier call last stored a profile on this ping.
            int retval = NativeMethods.OBNOROImageGenerator_GetStoredRangeProfile(_handle, ping.Handle, ref ranges);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
            return new RangeProfile(ranges);
        }

        /// <summary>
        /// Sets the ping intensity above which to clip.
        /// </summary>
        /// <remarks>
        /// <para>
        /// In rare instances, gain and time varied gain will result in 
        /// ultrasound returns with intensities larger than the transducer's 
        /// A/D. By default, these echoes are clipped to the maximum intensity 
        /// return by the transducer (dependent upon pinger type), and 
        /// DataPoints are marked with the OBNORO_CLIPPED flag.
        /// </para>
        /// <para>
        /// The default ClippingThreshold for the ImageGenerator is 1 (5.23 
        /// microPascals) which instructs the transducer to clip data points larger 
        /// than its A/D saturation. In certain applications, such as 
        /// bathymetric surveying, it is desirable to know with confidence 
        /// which values in a ping cross a threshold of interest. In this case, 
        /// the ClippingThreshold can be lowered so that all values above the 
        /// ClippingThreshold will be marked as having crossed that threshold, 
        /// even values which would otherwise be clipped. The pink value in 
        /// the panamax illustration is such a case.
        /// </para>
        /// </remarks>
        /// <param name="threshold">Pressure in microPascals (uPa)</param>
        public void SetClippingThreshold(float threshold)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            int retval = NativeMethods.OBNOROImageGenerator_SetClippingThreshold(_handle, threshold);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the ping intensity above which to clip.
        /// </summary>
        /// <remarks>
        /// <para>
        /// In rare instances, gain and time varied gain will result in 
        /// ultrasound returns with intensities larger than the transducer's 
        /// A/D. By default, these echoes are clipped to the maximum intensity 
        /// return by the transducer (dependent upon pinger type), and 
        /// DataPoints are marked with the OBNORO_CLIPPED flag.
        /// </para>
        /// <para>
        /// The default ClippingThreshold for the ImageGenerator is 1 (5.23 
        /// microPascals) which instructs the transducer to clip data points larger 
        /// than its A/D saturation. In certain applications, such as 
        /// bathymetric surveying, it is desirable to know with confidence 
        /// which values in a ping cross a threshold of interest. In this case, 
        /// the ClippingThreshold can be lowered so that all values above the 
        /// ClippingThreshold will be marked as having crossed that threshold, 
        /// even values which would otherwise be clipped. The pink value in 
        /// the panamax illustration is such a case.
        /// </para>
        /// </remarks>
        /// <value>Pressure in microPascals (uPa)</value>
        public float ClippingThreshold
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                float threshold;
                int retval = NativeMethods.OBNOROImageGenerator_GetClippingThreshold(_handle, out threshold);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return threshold;
            }

        }

        /// <summary>
        /// Sets the ultrasound intensity below which to allow clipping.
        /// </summary>
        /// <remarks>
        /// <para>
        /// In some instances, the environment causes the ultrasound returns 
        /// to have quite low intensity (for example, a sandy sea floor at oblique 
        /// incidence angles).  In this case, within pressure resolution limits, 
        /// low ultrasound return intensity does not necessarily imply 
        /// low object reflectivity.  Therefore, the default behavior of the 
        /// transducer is to increase the pressure intensity of low ultrasound 
        /// returns so that they are at least 50% of max bin voltage at search 
        /// gain 20. This is to allow more dynamic range in the resultant image, 
        /// at the expense of absolute pressure intensity fidelity. The 
        /// NoiseThreshold Setting can be used to limit or widen the 
        /// bandwidth of pressures which are amplified.
        /// </para>
        /// <para>
        /// NoiseThreshold defines the intensity (in microPascals, uPa) below 
        /// which no amplification to fill the voltage dynamic range of 
        /// the gemini transducer is performed. In otherwords, above this 
        /// level, data is assumed to have the gain correctly set, and 
        /// static amplification is completed.
        /// </para>
        /// <para>
        /// ClippingThreshold and NoiseThreshold can be thought of as 
        /// limiting the bandwidth of data returns which are modified 
        /// from the direct pressure -> intensity transform.
        /// </para>
        /// </remarks>
        /// <param name="threshold">Pressure in uPA to allow clipping</param>
        public void SetNoiseThreshold(float threshold)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            int retval = NativeMethods.OBNOROImageGenerator_SetNoiseThreshold(_handle, threshold);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the ultrasound intensity below which to allow clipping.
        /// </summary>
        /// <remarks>
        /// <para>
        /// In some instances, the environment causes the ultrasound returns 
        /// to have quite low intensity (for example, a sandy sea floor at oblique 
        /// incidence angles).  In this case, within pressure resolution limits, 
        /// low ultrasound return intensity does not necessarily imply 
        /// low object reflectivity.  Therefore, the default behavior of the 
        /// transducer is to increase the pressure intensity of low ultrasound 
        /// returns so that they are at least 50% of max bin voltage at search 
        /// gain 20. This is to allow more dynamic range in the resultant image, 
        /// at the expense of absolute pressure intensity fidelity. The 
        /// NoiseThreshold Setting can be used to limit or widen the 
        /// bandwidth of pressures which are amplified.
        /// </para>
        /// <para>
        /// NoiseThreshold defines the intensity (in microPascals, uPa) below 
        /// which no amplification to fill the voltage dynamic range of 
        /// the gemini transducer is performed. In otherwords, above this 
        /// level, data is assumed to have the gain correctly set, and 
        /// static amplification is completed.
        /// </para>
        /// <para>
        /// ClippingThreshold and NoiseThreshold can be thought of as 
        /// limiting the bandwidth of data returns which are modified 
        /// from the direct pressure -> intensity transform.
        /// </para>
        /// </remarks>
        /// <value>Pressure in uPA below which clipping is allowed.</value>
        public float NoiseThreshold
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                float threshold;
                int retval = NativeMethods.OBNOROImageGenerator_GetNoiseThreshold(_handle, out threshold);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return threshold;
            }
        }

        /// <summary>
        /// Sets the speed of sound override in meters per second.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The native transducer computes speed of sound from temperature and salinity.
        /// This override is useful for fixed point measurements with known
        /// speed of sound and for some simulations.
        /// </para>
        /// </remarks>
        /// <param name="meters_per_second">For example, set to 1500 to ignore temperate and base speed of sound on 1500 m/s</param>
        public void SetSoundSpeedOverride(int meters_per_second)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // Passing SOUND_SPEED_OVERRIDE_OFF (0) turns the override off. Any other value is sent
            // as meters per second. For example, 1500 makes range conversion use 1500 m/s instead
            // of the speed the head computes. No range check is done here.
            int retval = NativeMethods.OBNOROImageGenerator_SetSoundSpeedOverride(_handle, meters_per_second);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Value of sound speed override that disables the override.
        /// </summary>
        public const int SOUND_SPEED_OVERRIDE_OFF = 0;

        /// <summary>
        /// Gets the speed of sound override in meters per second.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The native transducer computes speed of sound from temperature and salinity.
        /// This override is useful for fixed point measurements with known
        /// speed of sound and for some simulations.
        /// </para>
        /// </remarks>
        public int SoundSpeedOverride
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                int meters_per_second;
                int retval = NativeMethods.OBNOROImageGenerator_GetSoundSpeedOverride(_handle, out meters_per_second);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                // A result equal to SOUND_SPEED_OVERRIDE_OFF means no override is in force.
                return meters_per_second;
            }
        }

        /// <summary>
        /// Sets the Image Building algorithm.
        /// </summary>
        /// <remarks>
        /// <para>
        /// High definition 1024x1024 mode for Multibeam Sonars (e.g. 720P and Gemini)
        /// can be achieved using the INTERPOLATION or BEST_SELECTION MapAlgorithm options.
        /// This mode using these two methods creates dynamic cone regions on each side of
        /// the image's centerline to avoid strange high-noise transient artifacts that occur
        /// in the outer beam positions. Standard images (e.g. 512x512) always use the AVERAGE
        /// method. INTERPOLATION provides a higher quality, but slightly slower method than
        /// the BEST_SELECTION.
        /// </para>
        /// </remarks>
        /// <param name="algorithm">OBNORO_AVERAGE (default), OBNORO_INTERPOLATION, OBNORO_BEST_SELECTION</param>
        public void SetMapAlgorithm(int algorithm)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The algorithm is a plain int, not an enum. Nothing on the managed side limits it to
            // the three values named in the remarks, so an unknown value can only be rejected
            // through the return code.
            int retval = NativeMethods.OBNOROImageGenerator_SetMapAlgorithm(_handle, algorithm);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Gets the Image Building algorithm.
        /// </summary>
        /// <remarks>
        /// <para>
        /// High definition 1024x1024 mode for Multibeam Sonars (e.g. 720P and Gemini)
        /// can be achieved using the INTERPOLATION or BEST_SELECTION MapAlgorithm options.
        /// This mode using these two methods creates dynamic cone regions on each side of
        /// the image's centerline to avoid strange high-noise transient artifacts that occur
        /// in the outer beam positions. Standard images (e.g. 512x512) always use the AVERAGE
        /// method. INTERPOLATION provides a higher quality, but slightly slower method than
        /// the BEST_SELECTION.
        /// </para>
        /// </remarks>
        /// <value>OBNORO_AVERAGE (default), OBNORO_INTERPOLATION, OBNORO_BEST_SELECTION</value>
        public int MapAlgorithm
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException("OBNOROImageGenerator");

                int algorithm;
                int retval = NativeMethods.OBNOROImageGenerator_GetMapAlgorithm(_handle, out algorithm);
                GC.KeepAlive(this);
                if (retval != 0)
                    throw new SdkException(retval);
                return algorithm;
            }
        }

        /// <summary>
        /// Create a storedRangeProfile for this given ping, and replaces the given ping's stored range profile.
        /// </summary>
        /// <remarks>
        /// This method is useful for when a ping, if saved to sonar.dat, must have this exact ping's storedRangeProfile.
        /// </remarks>
        /// <param name="ping"></param>
        public void CreateStoredRangeProfileAndReplaceSignal(Ping ping)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // This changes the ping itself by replacing the profile stored with it. A later
            // GetStoredRangeProfile on the same ping returns the new profile rather than the one
            // stored before.
            int retval = NativeMethods.OBNOROImageGenerator_CreateStoredRangeProfileAndReplaceSignal(_handle, ping.Handle);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Retrieves the sector overlap blending parameters used for image construction.
        /// </summary>
        /// <remarks>
        /// <para>
        /// By default, when sectors are overlapped to generate the full rtheta sweep image, some knowledge 
        /// of the likely quality of certain returns can be used to improve image quality.  For example, 
        /// setting "nearRangeBeamToFavor" to 40 will give the 40th beam in each sector a greater weighting 
        /// (by weighting each return with (radiusOfBeam - BEAM_NUMBER)^beamWeightExponent).  The default is 
        /// zero, which ignores beam number due to the assumption that all beams are equal.  Counting 
        /// from the start of the image, setting farRangeBeamToFavor will give the nth targets higher 
        /// weight as well.  The range of each return is used to "skew" the beamweighting, as originally 
        /// beams further from the center are not of as high quality as near range returns.  The lower 
        /// the rangeSkewExponent, the higher the weight for near range returns (a higher exponent will 
        /// give preference to far range targets).
        /// </para>
        /// <para>
        /// Returns the default overlap blending if overlap blending is not set.
        /// </para>
        /// </remarks>
        /// <param name="nearRangeBeamToFavor">parameter used to favor beams near the image center.</param>
        /// <param name="farRangeBeamToFavor">parameter used to favor beams near the far ranges.</param>
        /// <param name="rangeSkewExponent">exponential weight to skew radial weighting toward center.</param>
        /// <param name="beamWeightExponent">exponential weight to skew beam weighting to prefer center of image instead of edges.</param>
        public void GetSectorOverlapBlendingParams(out uint nearRangeBeamToFavor, out uint farRangeBeamToFavor, out float rangeSkewExponent, out float beamWeightExponent)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // On a nonzero return the method throws, so callers never see the out values of a
            // failed call. The marshalled call still assigns all four out arguments, which is what
            // lets this method compile without assigning them itself.
            int retval = NativeMethods.OBNOROImageGenerator_GetSectorOverlapBlendingParams(_handle, out nearRangeBeamToFavor, out farRangeBeamToFavor, out rangeSkewExponent, out beamWeightExponent);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Sets the sector overlap blending parameters used for image construction.
        /// </summary>
        /// <remarks>
        /// <para>
        /// By default, when sectors are overlapped to generate the full rtheta sweep image, some knowledge 
        /// of the likely quality of certain returns can be used to improve image quality.  For example, 
        /// setting "nearRangeBeamToFavor" to 40 will give the 40th beam in each sector a greater weighting 
        /// (by weighting each return with (radiusOfBeam - BEAM_NUMBER)^beamWeightExponent).  The default is 
        /// zero, which ignores beam number due to the assumption that all beams are equal.  Counting 
        /// from the start of the image, setting farRangeBeamToFavor will give the nth targets higher 
        /// weight as well.  The range of each return is used to "skew" the beamweighting, as originally 
        /// beams further from the center are not of as high quality as near range returns.  The lower 
        /// the rangeSkewExponent, the higher the weight for near range returns (a higher exponent will 
        /// give preference to far range targets).
        /// </para>
        /// <para>
        /// Be very careful with these weighting terms as most are quite imporant for high image quality! 
        /// We have noticed that weighting "inner beams" and "far range beams" favorably seems to produce 
        /// nice regular patterns near the image center, but will also reduce overall target strength as well.
        /// </para>
        /// </remarks>
        /// <param name="nearRangeBeamToFavor">parameter used to favor beams near the image center.</param>
        /// <param name="farRangeBeamToFavor">parameter used to favor beams near the far ranges.</param>
        /// <param name="rangeSkewExponent">exponential weight to skew radial weighting toward center.</param>
        /// <param name="beamWeightExponent">exponential weight to skew beam weighting to prefer center of image instead of edges.</param>
        public void SetSectorOverlapBlendingParams(uint nearRangeBeamToFavor, uint farRangeBeamToFavor, float rangeSkewExponent, float beamWeightExponent)
        {
            if (_disposed)
                throw new ObjectDisposedException("OBNOROImageGenerator");

            // The exponents are applied as in the remarks' formula. For example, a return 10 beams
            // away from the favored beam, with beamWeightExponent 2, gets weight 10^2 = 100. An
            // exponent of 0 gives every beam weight 1, so the beam number has no effect.
            int retval = NativeMethods.OBNOROImageGenerator_SetSectorOverlapBlendingParams(_handle, nearRangeBeamToFavor, farRangeBeamToFavor, rangeSkewExponent, beamWeightExponent);
            GC.KeepAlive(this);
            if (retval != 0)
                throw new SdkException(retval);
        }

        /// <summary>
        /// Handle to the underlying native ImageGenerator object.
        /// </summary>
        internal HandleRef Handle
        {
            get
            {
                // This returns the handle without a disposed check. It must not be used after
                // Dispose, because the native object it points to has been destroyed by then.
                return _handle;
            }
        }

        /// <summary>
        /// NativeMethods
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Each import is resolved by library name the first time it is called. If the library
            /// cannot be loaded, that first call throws DllNotFoundException. Cdecl must match how
            /// the native functions are exported, or the stack is left unbalanced after each call.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROImageGenerator_Create();

            /// <summary>
            /// This is declared to return a pointer, which Dispose ignores.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OBNOROImageGenerator_Destroy(HandleRef obj);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetHead(HandleRef obj, HandleRef head);

            /// <summary>
            /// The validity result comes back as an int written through a pointer, and the wrapper
            /// converts it to bool.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_IsValidForHead(HandleRef obj, HandleRef head, out int is_valid);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetImageResolutionPolicy(HandleRef obj, int resolutionPolicy);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetImageResolutionPolicy(HandleRef obj, out int resolutionPolicy);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetImageFilterFlags(HandleRef obj, out int flags);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetImageFilterFlags(HandleRef obj, int flags);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetRangeResolution(HandleRef obj, out float resolution_in_meters);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetRangeResolution(HandleRef obj, float resolution_in_meters);

            /// <summary>
            /// An out ushort is marshalled as a pointer to a 16-bit unsigned value, which the
            /// native side fills in.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetRangeProfileIntensityThreshold(HandleRef obj, out ushort threshold);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetRangeProfileIntensityThreshold(HandleRef obj, ushort threshold);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetRangeProfileStartRange(HandleRef obj, out float start_range);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetRangeProfileStartRange(HandleRef obj, float start_range);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetXYImageSize(HandleRef obj, int width, int height);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetRThetaImageWidth(HandleRef obj, int width);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetRThetaImageWidth(HandleRef obj, out int width);

            /// <summary>
            /// A ref IntPtr passes the address of img, so the native function can write the image
            /// pointer back to the caller.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetImageXY(HandleRef obj, HandleRef ping, ref IntPtr img);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetImageRTheta(HandleRef obj, HandleRef ping, ref IntPtr img);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetRangeProfile(HandleRef obj, HandleRef ping, ref IntPtr ranges);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetStoredRangeProfile(HandleRef obj, HandleRef ping, ref IntPtr ranges);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetClippingThreshold(HandleRef obj, float threshold);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetClippingThreshold(HandleRef obj, out float threshold);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetNoiseThreshold(HandleRef obj, float threshold);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetNoiseThreshold(HandleRef obj, out float threshold);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetSoundSpeedOverride(HandleRef obj, int meters_per_second);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetSoundSpeedOverride(HandleRef obj, out int meters_per_second);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetMapAlgorithm(HandleRef obj, int algorithm);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetMapAlgorithm(HandleRef obj, out int algorithm);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_CreateStoredRangeProfileAndReplaceSignal(HandleRef obj, HandleRef ping);

            /// <summary>
            /// All four out values are blittable, so the marshaller passes pointers straight into
            /// the caller's variables.
            /// </summary>
            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_GetSectorOverlapBlendingParams(HandleRef obj, out uint nearRangeBeamToFavor, out uint farRangeBeamToFavor, out float rangeSkewExponent, out float beamWeightExponent);

            [DllImport("zalvenor4", CallingConvention = CallingConvention.Cdecl)]
            public static extern int OBNOROImageGenerator_SetSectorOverlapBlendingParams(HandleRef obj, uint nearRangeBeamToFavor, uint farRangeBeamToFavor, float rangeSkewExponent, float beamWeightExponent);
        }
    }
}
