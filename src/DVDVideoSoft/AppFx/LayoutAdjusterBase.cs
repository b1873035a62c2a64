using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;

namespace DVDVideoSoft.AppFx
{
	/// <summary>
	/// Records the form's original sizes and places, from which a derived adjuster lays it out.
	/// </summary>
	public abstract class LayoutAdjusterBase
	{
		protected Form form;
		protected readonly Dictionary<string, int> initialDimensions = new Dictionary<string, int>();
		protected readonly Dictionary<string, Point> initialLocations = new Dictionary<string, Point>();

		public bool Initialized { get; private set; }

		public virtual void Init(Form mainForm)
		{
			form = mainForm;
			Initialized = true;
		}

		public abstract void Adjust(bool isBorderless, bool full);
	}

	/// <summary>
	/// Stands in when the product configures no extender: every action does nothing.
	/// </summary>
	public class EmptyExtender : IAppExtender
	{
		public void Init(Logger log, Form mainForm, LocalizationManager locMgr, PropsProvider props, string regKey)
		{
		}

		public object DoAction(string action, object sender, object param, object param2)
		{
			return null;
		}
	}

	public class InitException : Exception
	{
		public InitException(string message) : base(message)
		{
		}
	}

	public class ModuleMissingException : Exception
	{
		public ModuleMissingException(string module) : base(string.Format(@"The module ""{0}"" is missing.", module))
		{
		}
	}
}
