/*
 * Reads and writes named values under one key path in HKEY_CURRENT_USER, opening the key anew for
 * each call.
 */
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

		public object Read(string name)
		{
			// A missing key and a missing value both give null.
			using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
				return key == null ? null : key.GetValue(name);
		}

		public string GetValue(string name, string defaultValue)
		{
			var value = Read(name);
			return value == null ? defaultValue : value.ToString();
		}

		public bool IsValueExists(string name)
		{
			return Read(name) != null;
		}

		public void SetValueSafe(string name, object value)
		{
			// Creates the key if needed; every exception is swallowed, so a failed write leaves no
			// trace.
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
