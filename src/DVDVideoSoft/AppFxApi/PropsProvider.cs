/*
 * Serves named settings from values set in memory, falling back to the registry reader, and writes
 * the values marked storable back through a registry writer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace DVDVideoSoft.AppFxApi
{
	public interface IPropsSaveToHelper
	{
		void AddStorableValue(string name, object defaultValue);
		void SaveTo(RegistryPropsWriter writer);
	}

	/// <summary>
	/// Named values: set ones first, then those the reader holds. Storable values are written
	/// back by SaveTo.
	/// </summary>
	public class PropsProvider : IPropsSaveToHelper
	{
		readonly RegistryPropsReader reader;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly List<string> storable = new List<string>();

		public PropsProvider(RegistryPropsReader reader)
		{
			this.reader = reader;
		}

		public bool ContainsKey(string name)
		{
			return values.ContainsKey(name) || (reader != null && reader.Read(name) != null);
		}

		public object Get(string name)
		{
			object value;
			// A set value wins over the registry, even when it is null.
			if (values.TryGetValue(name, out value))
				return value;
			return reader == null ? null : reader.Read(name);
		}

		public int Get(string name, int defaultValue)
		{
			var value = Get(name);
			// A bool becomes 1 or 0; otherwise the value's text is parsed, so "12" gives 12, while
			// "abc" or a missing value gives defaultValue.
			if (value is bool)
				return (bool)value ? 1 : 0;
			int result;
			return value != null && int.TryParse(value.ToString(), out result) ? result : defaultValue;
		}

		public int GetInt(string name)
		{
			// Convert.ToInt32 turns null into 0 and throws on text that is not a number.
			return Convert.ToInt32(Get(name));
		}

		public string GetString(string name)
		{
			var value = Get(name);
			return value == null ? null : value.ToString();
		}

		public void Set(string name, object value)
		{
			values[name] = value;
		}

		void IPropsSaveToHelper.AddStorableValue(string name, object defaultValue)
		{
			if (!storable.Contains(name))
				storable.Add(name);
			// The default is used only when neither a set value nor the registry has one.
			if (Get(name) == null)
				values[name] = defaultValue;
		}

		void IPropsSaveToHelper.SaveTo(RegistryPropsWriter writer)
		{
			// Names are written in the order in which they were first marked.
			foreach (var name in storable)
				writer.Write(name, Get(name));
		}
	}

	public class RegistryPropsReader
	{
		readonly AppFx.RegistryHelper registry;

		public RegistryPropsReader(string keyPath)
		{
			registry = new AppFx.RegistryHelper(keyPath);
		}

		public object Read(string name)
		{
			return registry.Read(name);
		}
	}

	public class RegistryPropsWriter
	{
		readonly string keyPath;

		public RegistryPropsWriter(string keyPath)
		{
			this.keyPath = keyPath;
		}

		public void Write(string name, object value)
		{
			// Null values are skipped, so nothing already in the registry is erased.
			if (value == null)
				return;
			using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
			{
				// Ints and bools go in as DWORD, a bool as 1 or 0; anything else goes in as its
				// text.
				if (value is int || value is bool)
					key.SetValue(name, value is bool ? ((bool)value ? 1 : 0) : (int)value, RegistryValueKind.DWord);
				else
					key.SetValue(name, value.ToString());
			}
		}
	}
}
