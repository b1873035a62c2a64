using System;
using System.Collections.Generic;
using System.IO;
using DVDVideoSoft.Utils;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// Holds the product properties read from the file shipped beside the program.
	/// </summary>
	public class Controller
	{
		public const string ui_EN = @"UI";

		public Controller(string propertiesFile, string baseDir)
		{
			PropMan = new PropertyManager(File.Exists(propertiesFile) ? FileUtils.ReadProperties(propertiesFile) : new Dictionary<string, string>(), baseDir);
		}

		public PropertyManager PropMan { get; private set; }
	}

	/// <summary>
	/// Product properties by key. "CodeObject.&lt;key&gt;" names the type that GetCodeObject creates.
	/// </summary>
	public class PropertyManager
	{
		public const string ResourceDir_PN = @"ResourceDir";
		const string CodeObjectPrefix = @"CodeObject.";

		readonly Dictionary<string, string> props;

		public PropertyManager(Dictionary<string, string> props, string baseDir)
		{
			this.props = props;
			// The resource folder is given relative to the program's folder.
			string dir;
			if (props.TryGetValue(ResourceDir_PN, out dir))
				props[ResourceDir_PN] = Path.Combine(baseDir, dir.TrimEnd('\\', '/')) + Path.DirectorySeparatorChar;
		}

		public string this[string key]
		{
			get
			{
				string value;
				return props.TryGetValue(key, out value) ? value : null;
			}
		}

		public bool ContainsKey(string key)
		{
			return props.ContainsKey(key);
		}

		public bool ContainsCodeObject(string key)
		{
			return ContainsKey(CodeObjectPrefix + key);
		}

		public object GetCodeObject(string key)
		{
			var typeName = this[CodeObjectPrefix + key];
			var type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
			return type == null ? null : Activator.CreateInstance(type);
		}
	}
}
