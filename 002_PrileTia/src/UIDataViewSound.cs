using UnityEngine;

public class UIDataViewSound : UIDataView
{
	public string Key = "id"; //SetValue key: value is the sound id, which is the lookup to the resource table.
	public float Probability = 1.0f; //The probability to play sound.
	public bool StopSoundOnDestroy = true; //Stop the sound if this node is destroyed.
	public int MaxCount = 0; //If set to larger than 0, then it means only if the same type of sound has less than MaxCount would be allowed to play, smaller than=-0 to play infinitly
	
	private AudioObject _audioObj;
	
	protected override void _setEmpty()
	{
		// Fading rather than stopping; the reference is dropped so a later empty does not touch
		// the same object.
		if (_audioObj != null && _audioObj.isActiveAndEnabled)
		{
			_audioObj.FadeOut(0.5f);
			_audioObj = null;
		}
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		// Zero or negative probability never plays.
		if (Probability <= 0.0f) { return false; }
		
		bool tempProb = false;
		
		if (Probability < 1.0f)
		{
			// Probability in thousandths, e.g. 0.25 becomes 250 and plays when a roll from 0 to
			// 1000 is at most 250, about 25% of the time.
			int tempProbInt = Mathf.RoundToInt(Probability * 1000.0f);
			
			if (tempProbInt >= UnityEngine.Random.Range(0, 1001))
			{
				tempProb = true;
			}
		}
		else
		{
			tempProb = true;
		}
		
		if (tempProb)
		{
			string tempKey = string.Empty;

			if (dict.ContainsKey(Key))
			{
				if (dict[Key] != null)
				{
					tempKey = dict[Key].ToString();
				}
			}

			if (MaxCount > 0)
			{
				// MaxCount is checked against sounds already playing with the same id; at the
				// limit the new one is skipped.
				if (MaxCount <= AudioController.GetPlayingAudioObjectsCount(tempKey))
				{
					return false;
				}
			}
		
			_audioObj = UIActionSoundCommand.PlaySoundByAudioIDWithTrans(tempKey, _transform);
		}
		
		return false;
	}

	protected override void _onDestroy()
	{
		if (StopSoundOnDestroy) { _setEmpty(); }
	}
}
