// Stand-in for NGUI widgets (not the real library): UIRect, UIWidget, UIBasicSprite, UISprite, UILabel, UITexture,
// UIPanel and UIRoot keep the values set on them (text, sprite, colour, alpha, depth, size...); nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	protected Color mColor = Color.white;
	protected int mWidth = 100;
	protected int mHeight = 100;
	protected int mDepth = 0;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = value; }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}
}

public abstract class UIBasicSprite : UIWidget
{
	protected float mFillAmount = 1f;

	/// <summary>Filled part of the sprite, 0 to 1.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UISprite : UIBasicSprite
{
	UIAtlas mAtlas;
	string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}
}

public class UITexture : UIBasicSprite
{
	Texture mTexture;

	public Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}

public class UILabel : UIWidget
{
	/// <summary>Glyph height in local units; glyphs are taken as half as wide as high.</summary>
	public int fontSize = 16;

	string mText = string.Empty;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	/// <summary>Size the text takes when printed: its longest line by its number of lines.</summary>
	public Vector2 printedSize
	{
		get
		{
			if (string.IsNullOrEmpty(mText)) return new Vector2(0f, 0f);
			string[] lines = mText.Split('\n');
			int longest = 0;
			for (int i = 0; i < lines.Length; ++i)
				if (lines[i].Length > longest) longest = lines[i].Length;
			return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
		}
	}
}

public class UIPanel : UIRect
{
	/// <summary>Clip region: centre x, y, then width, height. No clipping when width or height is 0.</summary>
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 0f, 0f);

	float mAlpha = 1f;
	int mDepth = 0;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>Size of the clip region, or of the screen when the panel does not clip.</summary>
	public Vector2 GetViewSize()
	{
		if (baseClipRegion.z > 0f && baseClipRegion.w > 0f)
			return new Vector2(baseClipRegion.z, baseClipRegion.w);
		return new Vector2(Screen.width, Screen.height);
	}
}

public class UIRoot : MonoBehaviour
{
}
