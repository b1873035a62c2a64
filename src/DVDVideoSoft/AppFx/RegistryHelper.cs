using Microsoft.Win32;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// Values under the program's key in HKEY_CURRENT_USER.
	/// </summary>
	public class RegistryHelper
	{
		readonly string keyPath;

		public RegistryHelper(string keyPath)
		{
			this.keyPath = keyPath;
		}

		public string GetValue(string name, string defaultValue)
		{
			using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
			{
				var value = key == null ? null : key.GetValue(name);
				return value == null ? defaultValue : value.ToString();
			}
		}

		public bool IsValueExists(string name)
		{
			using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
				return key != null && key.GetValue(name) != null;
		}

		public void SetValueSafe(string name, object value)
		{
			try
			{
				using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
					key.SetValue(name, value);
			}
			catch (System.Exception)
			{
			}
		}
	}
}
