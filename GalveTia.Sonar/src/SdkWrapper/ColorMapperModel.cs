/*
 * Exposes a ZALVENOR ColorMapper through IColorMapper by forwarding each member to one SDK
 * instance created in the constructor. Property setters go through the SDK's Set methods. The two
 * thresholds are read-only here and change together only through SetThresholds. An implicit
 * conversion hands out the inner ColorMapper, and the internal MapImage lets this assembly turn a
 * raw MagImage into a ColorImage.
 */
using System;
using GalveTia.Sonar.Interfaces;
using ZALVENOR;

namespace GalveTia.Sonar.SdkWrapper
{
    public sealed class ColorMapperModel: IColorMapper,IDisposable
    {
        public ColorMapperModel ()
        {
            this._Sdk = new ColorMapper ();
        }
        public static implicit operator ColorMapper (ColorMapperModel model)
        {
            return model._Sdk;
        }

        private ColorMapper _Sdk;
        public bool AutoMode { get { return _Sdk.AutoMode; } set { _Sdk.SetAutoMode(value); } }
        public int BottomThreshold {get{return _Sdk.BottomThreshold;} }
        public float Gamma {get{return _Sdk.Gamma;} set{_Sdk.SetGamma(value);}}
        public int AutoModeTopThresholdMinimum { get { return _Sdk.AutoModeTopThresholdMinimum; } set { _Sdk.SetAutoModeTopThresholdMinimum(value); } }
        public void GetBottomColor (out uint r, out uint g, out uint b)
        {
            _Sdk.GetBottomColor(out r, out g, out b);
        }
        public void GetTopColor (out uint r, out uint g, out uint b)
        {
            _Sdk.GetTopColor(out r, out g, out b);
        }
        public void Load (string file)
        {
            _Sdk.Load(file);
        }
        public void SetThresholds (int top, int bottom)
        {
            _Sdk.SetThresholds(top, bottom);
        }
        public int TopThreshold {get{return _Sdk.TopThreshold;} }
        internal ColorImage MapImage (MagImage input)
        {
            return _Sdk.MapImage(input);
        }

        /// <summary>
        /// This disposes the inner ColorMapper. Any ColorMapper obtained through the implicit
        /// conversion is that same object, so it is disposed too.
        /// </summary>
        public void Dispose ()
        {
            _Sdk.Dispose();
        }
    }
}
