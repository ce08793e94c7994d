using System;
using System.Linq.Expressions;
using System.Reflection;
using GalveTia.Unit.Attributes;
using GalveTia.Wpf.Helpers;

namespace GalveTia.Unit
{
    public static class UnitExtensions
    {
        /// <summary>
        /// The value as a Unit of the configuration that the property's UnitFactory attribute
        /// names; 'property' is the property being read, as () => Property.
        /// </summary>
        public static Unit assignPropertyUnit(this object owner, Checked<double> value, Expression<Func<Unit>> property)
        {
            return Factory(property.ExtractPropertyAttribute<Unit, UnitFactoryAttribute>()).Create(value);
        }

        public static Unit assignFloatPropertyUnit(this object owner, Checked<float> value, Expression<Func<Unit>> property)
        {
            return assignPropertyUnit(owner, value.IsValid ? new Checked<double>((float)value) : new Checked<double>(), property);
        }

        /// <summary>
        /// The value as a Unit of the configuration that the method's UnitFactory attribute names.
        /// </summary>
        public static Unit createUnit(double value, MethodBase method)
        {
            return Factory(method.ExtractMethodAttribute<UnitFactoryAttribute>()).Create(value);
        }

        public static double ToRad(this double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static UnitFactory Factory(UnitFactoryAttribute attribute)
        {
            return UnitViewModel.ViewModel[attribute.Name];
        }
    }
}
