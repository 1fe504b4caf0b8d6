/*
 * A Window that restores its placement when its source is initialized and saves it on closing,
 * under the user-scoped setting SettingsName plus "_Placement" in the settings from SettingsPool.
 * Without a SettingsName, restoring is skipped.
 */
namespace XAMLUtilities.Controls
{
	using System;
	using System.Configuration;
	using System.Linq;
	using System.Windows;
	using System.Windows.Interop;
	using XAMLUtilities.GeneralHelpers;
	using XAMLUtilities.Win32;

	public class WindowBase : Window
	{
		public string SettingsName { get; set; }

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			if (this.SettingsName != null)
			{
				ApplicationSettingsBase settings = SettingsPool.GetSettings(null);
				SettingsProperty prop = settings.Properties[this.SettingsName + "_Placement"];
				if (prop == null)
				{
					// Created on first use with an empty WINDOWPLACEMENT as the default,
					// serialized as XML by the first settings provider, so the read below finds a
					// property.
					settings.Properties.Add
						(new SettingsProperty
							(this.SettingsName + "_Placement",
							typeof(WINDOWPLACEMENT),
							settings.Providers.OfType<SettingsProvider>().First(), false,
							new WINDOWPLACEMENT(),
							SettingsSerializeAs.Xml,
							new SettingsAttributeDictionary { { typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute() } },
							false, false));
				}
				WINDOWPLACEMENT placement = (WINDOWPLACEMENT) settings[this.SettingsName + "_Placement"];
				WindowPlacement.SetWindowPlacement(this, ref placement);
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			ApplicationSettingsBase settings = SettingsPool.GetSettings(null);
			if (this.SettingsName != null)
			{
				string propName = this.SettingsName + "_Placement";
				// Saves only when the property exists, which OnSourceInitialized ensures for the
				// same SettingsName.
				if (settings.Properties[propName] != null)
				{
					settings[this.SettingsName + "_Placement"] = WindowPlacement.GetWindowPlacement(this);
					settings.Save();
				}
			}
		}
	}
}
