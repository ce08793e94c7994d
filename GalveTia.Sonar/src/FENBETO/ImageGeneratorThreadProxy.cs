using System;

using GalveTia.Unit;
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.FENBETO
{
    /// This class implements the IImageGenerator interface and manages
    /// native ImageGenerator handles on a per thread basis so that callers
    /// can use this reliably from any thread.
    /// 
    /// All operations retain state so that when asked for an IImageGenerator
    /// that does not exist for the current thread we can create the an 
    /// ImageGenerator in the current thread with the previously specified 
    /// attributes. Likewise, operations such as SetXYImageSize retain
    /// the image size for when it is time to create an ImageGenerator 
    /// for the thread in which it is being used. in short, the thread proxy
    /// maintains settings and applies them to the thread specific ImageGenerators.
    /// 
    public sealed class ImageGeneratorThreadProxy: IImageGenerator
    {
        public IImage GetImageRTheta(IPing ping, IColorMapper ColorMapper)
        {
            CheckPreconditionsRTheta(ping);

            return _ImageGenerator.GetImageRTheta(ping, ColorMapper);
        }

        public IImage GetImageXY(IPing ping, IColorMapper ColorMapper)
        {
            bool firstInThread = false;

            // A generator is made only for a new thread, a different head, or the same head with a
            // new incarnation, so a generator is never reused after its head changes.
            if (_ImageGenerator == null ||
                ping.Head != _ImageGenerator.Head ||
                ping.Head.Incarnation != _HeadIncarnation)
            {
                _ImageGenerator = ping.Head.CreateImageGenerator();
                _HeadIncarnation = ping.Head.Incarnation;
                firstInThread = true;
            }

            // Size is resent only when it changed or the generator is new; a new generator always
            // needs every setting applied.
            if (_Width != _ThreadWidth ||
                _Height != _ThreadHeight ||
                firstInThread)
            {
                _ThreadWidth = _Width;
                _ThreadHeight = _Height;
                _ImageGenerator.SetXYImageSize(_ThreadWidth, _ThreadHeight);
            }
            
            // A null or invalid checked value means this thread has not applied an algorithm yet,
            // so it is sent again.
            if (_ThreadMapAlgorithm == null ||
                !_ThreadMapAlgorithm.IsValid ||
                (int)_ThreadMapAlgorithm != _MapAlgorithm ||
                firstInThread)
            {
                _ThreadMapAlgorithm = new Checked<int>(_MapAlgorithm);
                _ImageGenerator.MapAlgorithm = (int)_ThreadMapAlgorithm;
            }
            
            if (_ImageFilter != _ThreadImageFilter ||
                firstInThread)
            {
                _ThreadImageFilter = _ImageFilter;
                _ImageGenerator.SetImageFilterFlags(_ThreadImageFilter);
            }
            
            return _ImageGenerator.GetImageXY(ping, ColorMapper);
        }
        
        /// <summary>
        /// Brings this thread's generator up to date with the stored settings before any range and
        /// bearing work; the XY path applies fewer settings than this one.
        /// </summary>
        private void CheckPreconditionsRTheta (IPing ping)
        {
            bool firstInThread = false;

            if (_ImageGenerator == null ||
                ping.Head != _ImageGenerator.Head ||
                ping.Head.Incarnation != _HeadIncarnation)
            {
                _ImageGenerator = ping.Head.CreateImageGenerator();
                _HeadIncarnation = ping.Head.Incarnation;
                firstInThread = true;
            }
            
            if (_ThreadRangeResolution != _RangeResolution || firstInThread)
            {
                _ThreadRangeResolution = _RangeResolution;

                // The value -1 is the marker stored by SetAutoRangeResolution, so it selects
                // automatic resolution instead of a fixed one.
                if (_ThreadRangeResolution == -1.0f)
                {
                    _ImageGenerator.SetAutoRangeResolution();
                }
                else
                {
                    _ImageGenerator.SetRangeResolution(_ThreadRangeResolution);
                }
            }

            if (_ThreadRThetaWidth != _RThetaWidth ||
                firstInThread)
            {
                _ThreadRThetaWidth = _RThetaWidth;
                _ImageGenerator.SetRThetaImageWidth(_ThreadRThetaWidth);
            }

            if (_ThreadMapAlgorithm == null ||
                !_ThreadMapAlgorithm.IsValid ||
                (int)_ThreadMapAlgorithm != _MapAlgorithm ||
                firstInThread)
            {
                _ThreadMapAlgorithm = new Checked<int>(_MapAlgorithm);
                _ImageGenerator.MapAlgorithm = (int)_ThreadMapAlgorithm;
            }

            if (_ImageFilter != _ThreadImageFilter || firstInThread)
            {
                _ThreadImageFilter = _ImageFilter;
                _ImageGenerator.SetImageFilterFlags(_ThreadImageFilter);
            }

            if (_RangeDataThreshold != _ThreadRangeDataThreshold || firstInThread)
            {
                _ThreadRangeDataThreshold = _RangeDataThreshold;
                _ImageGenerator.SetRangeDataThreshold(_ThreadRangeDataThreshold);
            }
        }

        public IRangeData GetRangeData(IPing ping)
        {
            CheckPreconditionsRTheta(ping);
            
            return _ImageGenerator.GetRangeData(ping);
        }

        public IHead Head 
        { 
            get 
            { 
                return _ImageGenerator != null ? _ImageGenerator.Head : null; 
            } 
        }

        /// <summary>
        /// Setters only store values; they reach a thread's generator the next time an image or
        /// range data is requested on that thread.
        /// </summary>
        public void SetXYImageSize(int width, int height)
        {
            _Width = width;
            _Height = height;
        }

        public void SetRThetaImageWidth(int width)
        {
            _RThetaWidth = width;
        }
        
        private int _MapAlgorithm = 1;
        public int MapAlgorithm
        {
            get
            {
                // Reads back the generator's value when one exists on this thread and holds the
                // value last set, so the getter can differ between threads and a value set since
                // is kept until the next image request applies it.
                if (_ImageGenerator != null && _ThreadMapAlgorithm != null && _ThreadMapAlgorithm.IsValid &&
                    (int)_ThreadMapAlgorithm == _MapAlgorithm)
                {
                    _MapAlgorithm = _ImageGenerator.MapAlgorithm;
                }
                return _MapAlgorithm;
            }
            set
            {
                _MapAlgorithm = value;
            }
        }


        public void SetRangeResolution(float resolution)
        {
            _RangeResolution = resolution;
        }

        public void SetAutoRangeResolution()
        {
            _RangeResolution = -1.0f;
        }

        public void SetImageFilterFlags(ImageFilter filter)
        {
            _ImageFilter = filter;
        }

        public void SetRangeDataThreshold(ushort threshold)
        {
            _RangeDataThreshold = threshold;
        }

        /// <summary>
        /// The generators are created from heads and kept per thread, so nothing is released here.
        /// </summary>
        public void Dispose()
        {
            // don't delete the head native handles
        }

        /// <summary>
        /// Per-thread generator and applied settings; every proxy instance on a thread shares
        /// these, while the wanted settings below are per instance.
        /// </summary>
        [ThreadStatic]
        static IImageGenerator _ImageGenerator;
        
        [ThreadStatic]
        static int _HeadIncarnation;
        
        /// <summary>
        /// Settings last requested through this instance, compared against the per-thread values to
        /// decide what to resend.
        /// </summary>
        int _Height;
        int _Width;
        int _RThetaWidth;
        float _RangeResolution;
        ImageFilter _ImageFilter;
        ushort _RangeDataThreshold;
        
        [ThreadStatic]
        static int _ThreadHeight;
        
        [ThreadStatic]
        static int _ThreadWidth;
        
        [ThreadStatic]
        static private int _ThreadRThetaWidth;
        
        [ThreadStatic]
        static private float _ThreadRangeResolution;
        
        [ThreadStatic]
        static private Checked<int> _ThreadMapAlgorithm = null;
        
        [ThreadStatic]
        static private ImageFilter _ThreadImageFilter;
                
        [ThreadStatic]
        static private ushort _ThreadRangeDataThreshold;
    }
}
