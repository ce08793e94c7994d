using System;

namespace GalveTia.Unit.Attributes
{
    /// <summary>
    /// Names the unit configuration ("Distance", "Angle" ...) of the Unit a member gives.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Method)]
    public class UnitFactoryAttribute : Attribute
    {
        public UnitFactoryAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Marks a class whose members give Unit values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UnitContainerAttribute : Attribute
    {
    }
}
