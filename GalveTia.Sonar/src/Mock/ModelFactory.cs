/*
 * Creates a new instance for each call, one method per interface. Data from CreateNavData is
 * therefore separate from the shared static instance that the navigation controller returns.
 */
using GalveTia.Sonar.Interfaces;

namespace GalveTia.Sonar.Mock
{
    public class ModelFactory : IModelFactory
    {
        #region IModelFactory Members

        public ISonar CreateSonar()
        {
            return new SonarModel();
        }

        public INavController CreateNavigationController()
        {
            return new NavControllerModel();
        }

        public IColorMapper CreateColorMapper()
        {
            return new ColorMapperModel();
        }

        public INavData CreateNavData()
        {
            return new NavDataModel();
        }

        public IOrientation CreateOrientation()
        {
            return new OrientationModel();
        }
        #endregion
    }
}
