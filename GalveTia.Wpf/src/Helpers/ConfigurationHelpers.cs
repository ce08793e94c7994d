using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace GalveTia.Wpf.Helpers
{
    public static class ConfigurationHelpers
    {
        /// <summary>
        /// Puts the saved user settings of every settings class of the loaded assemblies (their
        /// static Default instances) back to the defaults.
        /// </summary>
        public static void ResetConfig()
        {
            var settings = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(ApplicationSettingsBase).IsAssignableFrom(t))
                .Select(t => t.GetProperty("Default", BindingFlags.Public | BindingFlags.Static))
                .Where(p => p != null)
                .Select(p => p.GetValue(null) as ApplicationSettingsBase);
            foreach (var s in settings.Where(s => s != null))
            {
                s.Reset();
            }
        }
    }
}
