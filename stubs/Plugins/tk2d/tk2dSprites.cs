// Stand-in for the 2D Toolkit plug-in's sprites: sprite collections (names and ids, platform data), sprites, tiled sprites,
// sprites made from a texture, and the text mesh. A sprite's renderer is one unit square per sprite scale; a text mesh's
// renderer is as wide as its text.
using System;
using UnityEngine;

public static class tk2dSystem
{
	public static string CurrentPlatform = "";
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public const string internalResourcePrefix = "tk2dInternal$.";
	/// <summary>Sprite names; a sprite's id is its index.</summary>
	public string[] spriteNames = new string[0];
	public bool hasPlatformData;
	public bool needMaterialInstance;
	public Texture2D[] textureInsts;
	public Material[] materialInsts;
	/// <summary>The platform this collection's data was last reset for.</summary>
	public string loadedPlatform;

	public int GetSpriteIdByName(string name)
	{
		int id = Array.IndexOf(spriteNames, name);
		if (id < 0) Debug.LogError("SpriteId not found: " + name);
		return Math.Max(id, 0);
	}

	public void ResetPlatformData()
	{
		loadedPlatform = tk2dSystem.CurrentPlatform;
	}
}

public class tk2dFontData : MonoBehaviour
{
	public bool hasPlatformData;
	public string loadedPlatform;

	public void ResetPlatformData()
	{
		loadedPlatform = tk2dSystem.CurrentPlatform;
	}
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	public tk2dSpriteCollectionData Collection;
	[SerializeField] private int _spriteId;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _scale = Vector3.one;
	/// <summary>How many times the sprite's mesh was built.</summary>
	public int BuildCount;

	public int spriteId
	{
		get { return _spriteId; }
		set { _spriteId = value; Build(); }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; Build(); }
	}

	public string CurrentSpriteName
	{
		get { return Collection != null && _spriteId < Collection.spriteNames.Length ? Collection.spriteNames[_spriteId] : null; }
	}

	public int GetSpriteIdByName(string name)
	{
		return Collection.GetSpriteIdByName(name);
	}

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}

	public void SetSprite(string spriteName)
	{
		spriteId = GetSpriteIdByName(spriteName);
	}

	public void ForceBuild()
	{
		Build();
	}

	protected virtual Vector2 LocalSize
	{
		get { return Vector2.one; }
	}

	protected void Build()
	{
		BuildCount++;
		var r = GetComponent<Renderer>();
		if (r != null) r.meshSize = new Vector3(LocalSize.x * _scale.x, LocalSize.y * _scale.y, 0);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	/// <summary>Pixels per world unit.</summary>
	public const float PixelsPerUnit = 100f;
	[SerializeField] private Vector2 _dimensions = new Vector2(100, 100);

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set { _dimensions = value; Build(); }
	}

	protected override Vector2 LocalSize
	{
		get { return _dimensions / PixelsPerUnit; }
	}
}

public class tk2dSpriteCollectionSize
{
	public float orthoSize;
	public float width;
	public float height;

	public static tk2dSpriteCollectionSize ForResolution(float orthoSize, float width, float height)
	{
		return new tk2dSpriteCollectionSize { orthoSize = orthoSize, width = width, height = height };
	}
}

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public Texture texture;
	public tk2dSpriteCollectionSize spriteCollectionSize;
	public tk2dBaseSprite.Anchor anchor;

	/// <summary>Shows the texture as a sprite whose height is twice the size's ortho size.</summary>
	public void Create(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		this.texture = texture;
		spriteCollectionSize = size;
		this.anchor = anchor;
		var r = GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
		r.material.mainTexture = texture;
		float h = size.orthoSize * 2;
		r.meshSize = new Vector3(texture.height > 0 ? h * texture.width / texture.height : h, h, 0);
	}
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	[SerializeField] private string _text = "";
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _scale = Vector3.one;

	public string text
	{
		get { return _text; }
		set { _text = value ?? ""; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	/// <summary>Builds the mesh: the renderer becomes as wide as the text, at TextMesh's character width.</summary>
	public void Commit()
	{
		GetComponent<Renderer>().meshSize = new Vector3(_text.Length * TextMesh.CharacterWidth * _scale.x, TextMesh.CharacterWidth * 2 * _scale.y, 0);
	}

	void Awake()
	{
		Commit();
	}
}
