/*
 * An abstract IModelFactory whose every create method returns null, so it yields no usable
 * objects.
 */
namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// With no access modifier it is internal, and being abstract it cannot be instantiated
    /// directly.
    /// </summary>
    abstract class ContractForIModelFactory : IModelFactory
    {
        #region IModelFactory Members

        public ISonar CreateSonar ()
        {
            return null;
        }

        public INavController CreateNavigationController ()
        {
            return null;
        }

        public IColorMapper CreateColorMapper ()
        {
            return null;
        }

        public INavData CreateNavData ()
        {
            return null;
        }

        public IOrientation CreateOrientation ()
        {
            return null;
        }

        #endregion
    }
}
