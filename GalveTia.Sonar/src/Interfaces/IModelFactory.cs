namespace GalveTia.Sonar.Interfaces
{
    /// <summary>
    /// Makes the sonar objects of one implementation (the SDK or the mock).
    /// </summary>
    public interface IModelFactory
    {
        ISonar CreateSonar();
        INavController CreateNavigationController();
        IColorMapper CreateColorMapper();
        INavData CreateNavData();
        IOrientation CreateOrientation();
    }
}
