/*
 * Provides two extension helpers. SetProperty parses a string into an existing settings entry and
 * reports success as a bool instead of throwing. SetAsDefaultCulture writes a culture into
 * CultureInfo's private static default-culture fields by reflection.
 */
namespace GalveTia.Wpf.Helpers
{
	using System;
	using System.Configuration;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;


	public static class AppSettingsExtensions
	{
		public static bool SetProperty(this SettingsBase settings, string property, string value)
		{
			try
			{
				// The converter is chosen from the runtime type of the value the setting already
				// holds, so the text is parsed into that type; for example, an int setting given
				// "42" stores the integer 42.
				TypeConverter converter = TypeDescriptor.GetConverter(settings[property]);
				settings[property] = converter.ConvertFromString(value);
			}
			catch (IndexOutOfRangeException)
			{
				// Failures are traced and turned into false; any other exception, such as a parse
				// failure from the converter, falls to the next catch.
				Trace.TraceError("Invalid config setting {0}", property);
				return false;
			}
			catch (Exception ex)
			{
				Trace.TraceError("Invalid value for config setting {0}: {1}", property, ex.Message);
				return false;
			}
			return true;
		}

		public static void SetAsDefaultCulture(this CultureInfo culture)
		{
			System.Type typeCulture = typeof(System.Globalization.CultureInfo);
			try
			{
				// Two naming variants of the private fields are tried in separate blocks, and
				// every failure is swallowed, so the method never throws. A failure on the culture
				// field also skips the UI-culture field in the same block.
				typeCulture.InvokeMember("s_userDefaultCulture",
					System.Reflection.BindingFlags.SetField |
					System.Reflection.BindingFlags.NonPublic |
					System.Reflection.BindingFlags.Static,
					null, culture, new object[] { culture });

				typeCulture.InvokeMember("s_userDefaultUICulture",
					System.Reflection.BindingFlags.SetField |
					System.Reflection.BindingFlags.NonPublic |
					System.Reflection.BindingFlags.Static,
					null, culture, new object[] { culture });
			}
			catch { }
			// This block runs whether or not the first block succeeded.
			try
			{
				typeCulture.InvokeMember("m_userDefaultCulture",
					System.Reflection.BindingFlags.SetField |
					System.Reflection.BindingFlags.NonPublic |
					System.Reflection.BindingFlags.Static,
					null, culture, new object[] { culture });

				typeCulture.InvokeMember("m_userDefaultUICulture",
					System.Reflection.BindingFlags.SetField |
					System.Reflection.BindingFlags.NonPublic |
					System.Reflection.BindingFlags.Static,
					null, culture, new object[] { culture });
			}
			catch { }
		}
	}
}
