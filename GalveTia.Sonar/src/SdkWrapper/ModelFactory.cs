using GalveTia.Sonar.Interfaces;
using ZALVENOR;


namespace GalveTia.Sonar.SdkWrapper
{
    /// <summary>
    /// Every call returns a new wrapper. Sonar and navigation controller wrap freshly made SDK
    /// objects, and the other models create their own.
    /// </summary>
    public class ModelFactory:IModelFactory
    {
        #region Interface IModelFactory Members

        public ISonar CreateSonar ()
        {
            var sdk = new ZALVENOR.Sonar ();
            return new SonarModel (sdk);
        }
        public INavController CreateNavigationController ()
        {
            var sdk = new ZALVENOR.NavController (); 
            return new NavControllerModel (sdk);
        }
        public IColorMapper CreateColorMapper ()
        {            
            return new ColorMapperModel ();
        }

        public INavData CreateNavData ()
        {
            return new NavDataModel ();
        }

        public IOrientation CreateOrientation ()
        {
            return new OrientationModel ();
        }

        #endregion
    }
}
