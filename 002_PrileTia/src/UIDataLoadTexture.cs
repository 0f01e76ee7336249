/*
 * Shows a remote image: a string URL under Key activates the texture object and starts a WWW
 * download, whose result becomes mainTexture; a missing key hides the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public class UIDataLoadTexture : UIDataView
{
public UITexture Texture;
public string Key = "url";

	protected override void _setEmpty()
	{
		if (Texture != null)
		{
			Texture.gameObject.SetActive(false);
		}
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		if (Texture == null) { return false; }
		
		if (dict.ContainsKey(Key))
		{
			string texturePath = string.Empty;
			
			if (dict[Key] is string)
			{
				texturePath = (string)dict[Key];
			}
			
			if (!string.IsNullOrEmpty(texturePath))
			{
				Texture.gameObject.SetActive(true);
				StartCoroutine(DownloadTexture(texturePath));
			}
		}
		else { SetEmpty(); }
		
		// Every path returns false, so this view never raises ValueChangeDelegateList.
		return false;
	}


    private IEnumerator DownloadTexture(string texturePath)
    {
        WWW pictureWWW = new WWW(texturePath);

        yield return pictureWWW;

        Texture.mainTexture = pictureWWW.texture;
    }
}
