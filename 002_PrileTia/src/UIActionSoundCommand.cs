using UnityEngine;

/// <summary>
/// Sound commands for the UI and the battle views, played through the audio controller by audio
/// ID.
/// </summary>
public static class UIActionSoundCommand
{
	/// <summary>
	/// Plays the default click sound from the config; buttons with their own audio ID play that
	/// instead.
	/// </summary>
	public static void PlayButtonClick()
	{
		AudioController.Play(ConfigManager.DEFAULT_BUTTON_CLICK_SOUND);
	}

	/// <summary>
	/// The sound is parented to trans, so it follows that object. Returns the playing object, or
	/// null when the audio controller does not know the ID.
	/// </summary>
	public static AudioObject PlaySoundByAudioIDWithTrans(string audioID, Transform trans)
	{
		return AudioController.Play(audioID, trans);
	}
}
