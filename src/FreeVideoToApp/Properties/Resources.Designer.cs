using System.Drawing;
using System.Resources;

namespace FreeVideoToApp.Properties
{
	/// <summary>
	/// The program's own resources (Resources.resx).
	/// </summary>
	internal static class Resources
	{
		static readonly ResourceManager resourceManager = new ResourceManager(@"FreeVideoToApp.Properties.Resources", typeof(Resources).Assembly);

		internal static Icon FormIcon { get { return (Icon)resourceManager.GetObject(@"FormIcon"); } }
		internal static string LogInitNull { get { return resourceManager.GetString(@"LogInitNull"); } }
		internal static string PresetCollectionNull { get { return resourceManager.GetString(@"PresetCollectionNull"); } }
		internal static string OutputFileNameMacros { get { return resourceManager.GetString(@"OutputFileNameMacros"); } }
		internal static string Preset_Type_Static_Name { get { return resourceManager.GetString(@"Preset_Type_Static_Name"); } }
	}
}
