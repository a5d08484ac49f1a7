/*
 * Music variant of the folder combo box: it lists folders under Audio/Music/, sends an
 * Audio.SetMusicAlbum cue naming the chosen folder and follows MusicAlbumChangedSignal.
 */
using VALVATOR.Audio;
using VALVATOR.CoreTypes.Messaging;
using VALVATOR.Scripting.Cues;
using deVoid.Utils;

namespace VALVATOR.FlightDirector.UI.Dashboard
{
    public class FdMusicUi : FdMusicAndSkyboxUiBase
    {
        protected override string ResourcesSubdirectory => "Audio/Music/";
        protected override string ClassName => nameof(FdMusicUi);
        protected override string TargetCueType => "Audio.SetMusicAlbum";
        protected override ASignal<int, string> TargetSignal => Signals.Get<MusicAlbumChangedSignal>();
        /// <summary>
        /// A new payload is built on every read, from SelectedItem as it is at that moment.
        /// </summary>
        protected override object DataObject => new SetMusicAlbumCue { Album = SelectedItem };
    }
}
