/*
 * Picks the UI language, sets it on the current thread and on CommonData, then walks each
 * registered item through the before, set and after calls. Keeping the choice in the registry is a
 * separate call to WriteCurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DVDVideoSoft.AppFxApi;
using DVDVideoSoft.Resources;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// Sets the UI culture, hands it to every registered ILocalizable and keeps the choice.
	/// </summary>
	public class LocalizationManager
	{
		const string Culture_RN = @"Culture";
		const string NeutralCulture = @"en";

		readonly RegistryHelper registry;
		readonly List<ILocalizable> items = new List<ILocalizable>();

		public LocalizationManager(RegistryHelper registry)
		{
			this.registry = registry;
		}

		public string CurrentCulture { get; private set; }

		/// <summary>
		/// The neutral language and each one whose satellite assembly ships beside the program.
		/// </summary>
		public static string[] AvailableCultures
		{
			get
			{
				var asm = typeof(CommonData).Assembly;
				var satellite = Path.GetFileNameWithoutExtension(asm.Location) + @".resources.dll";
				var dir = Path.GetDirectoryName(asm.Location);
				// Subfolders "de" and "fr" holding the satellite assembly give en, de, fr; "en"
				// always comes first and the rest are sorted by name.
				return new[] { NeutralCulture }.Concat(Directory.GetDirectories(dir)
					.Where(d => File.Exists(Path.Combine(d, satellite)))
					.Select(Path.GetFileName).OrderBy(n => n)).ToArray();
			}
		}

		public void Add(ILocalizable item)
		{
			if (item != null && !items.Contains(item))
				items.Add(item);
		}

		public void ApplyCultureForAll(string name)
		{
			if (name == null)
				name = registry.GetValue(Culture_RN, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
			if (!AvailableCultures.Contains(name))
				name = NeutralCulture;

			CurrentCulture = name;
			var culture = new CultureInfo(name);
			Thread.CurrentThread.CurrentUICulture = culture;
			CommonData.Culture = culture;

			// A copy is walked, so an item may register another during the calls.
			foreach (var item in items.ToArray())
			{
				item.BeforeSetCulture();
				item.SetCulture(name);
				item.AfterSetCulture();
			}
		}

		public void WriteCurrentCulture()
		{
			registry.SetValueSafe(Culture_RN, CurrentCulture);
		}
	}
}
