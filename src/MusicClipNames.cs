/// <summary>
/// Music clips, played by name with ZalnoviaAudioEventCode.PlayMusic.
/// </summary>
public enum MusicClipNames
{
	FrontendMusic
}
