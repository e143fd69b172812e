// Stands in for 2D Toolkit's sprites and text mesh: holders that keep what is set on them (nothing is drawn).
using System;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int SortingOrder;
	public string spriteName;

	public BoxCollider boxCollider { get { return GetComponent<BoxCollider>(); } }

	public void SetSprite(string name) { spriteName = name; }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50, 50);
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions = new Vector2(50, 50);
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;

	// Rebuilds the text's mesh in 2D Toolkit; nothing is drawn here.
	public void Commit() { }
}

[Serializable]
public class tk2dSpriteAnimationFrame { }

[Serializable]
public class tk2dSpriteAnimationClip
{
	public tk2dSpriteAnimationFrame[] frames = { new tk2dSpriteAnimationFrame() };
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimationClip CurrentClip = new tk2dSpriteAnimationClip();
	public bool Playing = true;

	public int CurrentFrame { get; private set; }

	public void SetFrame(int frame) { CurrentFrame = Mathf.Clamp(frame, 0, CurrentClip.frames.Length - 1); }

	public void Stop() { Playing = false; }
}

// Copies the colour an Animation drives onto the sprite or text beside it.
public class tk2dAnimationAdapter : MonoBehaviour
{
	public Color color = Color.white;
	tk2dBaseSprite _sprite;
	tk2dTextMesh _text;
	Color _last;

	public void Setup()
	{
		var sprites = GetComponents<tk2dBaseSprite>();
		var texts = GetComponents<tk2dTextMesh>();
		_sprite = sprites.Length > 0 ? sprites[0] : null;
		_text = texts.Length > 0 ? texts[0] : null;
	}

	protected void Update() { DoUpdate(false); }

	public void DoUpdate(bool force)
	{
		if (!force && color == _last) return;
		if (_sprite == null && _text == null) Setup();
		_last = color;
		if (_sprite != null) _sprite.color = color;
		if (_text != null) { _text.color = color; _text.Commit(); }
	}
}
