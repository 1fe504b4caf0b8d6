using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using XAMLUtilities.Properties;

namespace XAMLUtilities.GeneralHelpers
{
public static class SettingsPool
{
	private static Dictionary<Type, ApplicationSettingsBase> settings = new Dictionary<Type, ApplicationSettingsBase>();
	
	/**
	 * <summary>Retrieves the static ApplicationSettingsBase.Default instance from the type given.</summary>
	 * 
	 * <param name="settingsType">The type of the *Settings class to fetch</param>
	 * 
	 * <returns>The static Default instance</returns>
	 */ 
	public static ApplicationSettingsBase GetSettings (Type settingsType)
	{
		// Null falls back to this library's own Settings class.
		if (settingsType == null)
		{
			settingsType = typeof (Settings);
		}
		
		ApplicationSettingsBase values;
		
		if (!settings.TryGetValue (settingsType, out values))
		{
			// The type must expose a static Default property, public or not; the result is cached
			// per type.
			PropertyInfo defaultProperty = settingsType.GetProperty("Default", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			
			values = defaultProperty.GetValue (null, null) as ApplicationSettingsBase;
			
			settings[settingsType] = values;
		}
		
		return values;
	}
}
}
