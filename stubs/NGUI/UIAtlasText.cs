// Stand-in for NGUI atlases, fonts and text helpers (not the real library): UIAtlas holds its sprite list and material,
// UIFont its size, NGUIText prints plain fixed-width glyph quads, NGUITools/NGUIMath do the small sums the client calls.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();

	Material mMaterial;

	public Material spriteMaterial
	{
		get { return mMaterial; }
		set { mMaterial = value; }
	}

	public Texture texture
	{
		get { return mMaterial != null ? mMaterial.mainTexture : null; }
	}

	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		for (int i = 0; i < spriteList.Count; ++i)
			if (spriteList[i] != null && spriteList[i].name == name) return spriteList[i];
		return null;
	}

	public BetterList<string> GetListOfSprites()
	{
		BetterList<string> list = new BetterList<string>();
		for (int i = 0; i < spriteList.Count; ++i)
			if (spriteList[i] != null && !string.IsNullOrEmpty(spriteList[i].name)) list.Add(spriteList[i].name);
		return list;
	}
}

public class UIFont : MonoBehaviour
{
	int mSize = 16;
	bool mPremultiplied = false;

	public int defaultSize
	{
		get { return mSize; }
		set { mSize = value; }
	}

	public bool premultipliedAlphaShader
	{
		get { return mPremultiplied; }
		set { mPremultiplied = value; }
	}
}

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	public static UIFont bitmapFont;
	public static int fontSize = 16;
	public static int rectWidth = 1000000;
	public static int rectHeight = 1000000;
	public static int regionWidth = 1000000;
	public static int regionHeight = 1000000;
	public static Color tint = Color.white;
	public static Alignment alignment = Alignment.Left;

	static float mGlyphHeight = 16f;
	static float mGlyphWidth = 8f;

	/// <summary>Takes the glyph size from fontSize (or the font's size when fontSize is unset).</summary>
	public static void Update()
	{
		int size = fontSize > 0 ? fontSize : (bitmapFont != null ? bitmapFont.defaultSize : 16);
		mGlyphHeight = size;
		mGlyphWidth = size * 0.5f;
	}

	/// <summary>
	/// Adds one quad (4 vertices, UVs and tint colours) per visible character, lines going down from y = 0,
	/// each line placed in rectWidth by the alignment.
	/// </summary>
	public static void Print(string text, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (string.IsNullOrEmpty(text)) return;

		Color32 c = tint;
		string[] lines = text.Split('\n');
		for (int l = 0; l < lines.Length; ++l)
		{
			string line = lines[l];
			float lineWidth = line.Length * mGlyphWidth;
			float x0 = 0f;
			if (alignment == Alignment.Center) x0 = (rectWidth - lineWidth) * 0.5f;
			else if (alignment == Alignment.Right) x0 = rectWidth - lineWidth;
			float top = -l * mGlyphHeight;
			float bottom = top - mGlyphHeight;

			for (int i = 0; i < line.Length; ++i)
			{
				if (char.IsWhiteSpace(line[i])) continue;
				float left = x0 + i * mGlyphWidth;
				float right = left + mGlyphWidth;

				verts.Add(new Vector3(left, bottom));
				verts.Add(new Vector3(left, top));
				verts.Add(new Vector3(right, top));
				verts.Add(new Vector3(right, bottom));

				uvs.Add(new Vector2(0f, 0f));
				uvs.Add(new Vector2(0f, 1f));
				uvs.Add(new Vector2(1f, 1f));
				uvs.Add(new Vector2(1f, 0f));

				cols.Add(c);
				cols.Add(c);
				cols.Add(c);
				cols.Add(c);
			}
		}
	}
}

public static class NGUITools
{
	/// <summary>Colour with its RGB multiplied by its alpha.</summary>
	public static Color ApplyPMA(Color c)
	{
		if (c.a != 1f)
		{
			c.r *= c.a;
			c.g *= c.a;
			c.b *= c.a;
		}
		return c;
	}
}

public static class NGUIMath
{
	/// <summary>Pixel rectangle (y from the top of the texture) to UV rectangle (0-1, y from the bottom).</summary>
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return rect;
		float w = width;
		float h = height;
		return new Rect(rect.x / w, 1f - (rect.y + rect.height) / h, rect.width / w, rect.height / h);
	}
}
