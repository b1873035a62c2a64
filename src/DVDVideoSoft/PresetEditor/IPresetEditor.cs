using System.Drawing;
using System.Windows.Forms;
using DVDVideoSoft.AppFxApi;

namespace DVDVideoSoft.PresetEditor
{
	public interface IPresetEditor
	{
		// names of the values the editor reads from the provider handed to ShowModal
		string FormatList_PN { get; }
		string CodecList_PN { get; }
		string AppExtender_PN { get; }
		string VideoExtensioList_PN { get; }

		void SetIcon(Icon icon);
		void Init(PresetCollection presets);
		bool ShowModal(IWin32Window owner, PropsProvider props, Preset selected, out Preset selectedPreset);
		PresetCollection GetPresetCollection();
	}
}
