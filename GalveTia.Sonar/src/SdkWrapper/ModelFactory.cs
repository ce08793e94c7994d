/*
 * A concrete IModelFactory that builds the SDK-backed models. Sonar and navigation controller
 * models wrap freshly created ZALVENOR objects. Colour mapper, nav data and orientation models are
 * built with no arguments. Each call returns a new, independent instance.
 */
using GalveTia.Sonar.Interfaces;
using ZALVENOR;


namespace GalveTia.Sonar.SdkWrapper
{
    public class ModelFactory:IModelFactory
    {
        #region Interface IModelFactory Members

        public ISonar CreateSonar ()
        {
            return new SonarModel (new ZALVENOR.Sonar ());
        }
        public INavController CreateNavigationController ()
        {
            return new NavControllerModel (new ZALVENOR.NavController ());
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
