/*
 * Static helpers that forward share and mail requests to AN_SocialSharingProxy. Images are passed
 * on as PNG bytes encoded to a Base64 string.
 */
using System;
using UnityEngine;

public class AndroidSocialGate
{
    public static void StartShareIntent (string caption, string message, string packageNamePattern = "")
    {
        // With no subject given, an empty string is passed on.
        StartShareIntentWithSubject (caption, message, string.Empty, packageNamePattern);
    }

    public static void StartShareIntent (string caption, string message, Texture2D texture, string packageNamePattern = "")
    {
        StartShareIntentWithSubject (caption, message, string.Empty, texture, packageNamePattern);
    }
	
	public static void StartShareIntentWithSubject (string caption, string message, string subject, string packageNamePattern = "")
    {
        AN_SocialSharingProxy.StartShareIntent (caption, message, subject, packageNamePattern);
    }
	
	public static void StartShareIntentWithSubject (string caption, string message, string subject, Texture2D texture, string packageNamePattern = "")
    {

        // texture must not be null here; unlike SendMail, this overload has no text-only fallback.
        var bytes = texture.EncodeToPNG();
        var _encodedTexture = Convert.ToBase64String (bytes);
        AN_SocialSharingProxy.StartShareIntent (caption, message, subject, _encodedTexture, packageNamePattern);

    }

    public static void SendMail (string caption, string message, string subject, string recipients, Texture2D texture = null)
    {

        // A null texture selects the plain mail call; otherwise the image is sent as a Base64 PNG.
        if (texture != null) {
            var bytes = texture.EncodeToPNG ();
            var _encodedTexture = Convert.ToBase64String (bytes);
            AN_SocialSharingProxy.SendMailWithImage (caption, message, subject, recipients, _encodedTexture);
        } else {
            AN_SocialSharingProxy.SendMail (caption, message, subject, recipients);
        }
    }
}
