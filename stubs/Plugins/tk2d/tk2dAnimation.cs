// Stand-in for the 2D Toolkit plug-in's sprite animation: clips of sprite ids played at a frame rate, looping or once,
// by tk2dSpriteAnimator (AnimationCompleted when a once-clip ends) and by the legacy tk2dAnimatedSprite.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationClip
{
	/// <summary>
	/// This stub has only Loop and Once, while 2D Toolkit also has modes such as PingPong and
	/// Single.
	/// </summary>
	public enum WrapMode { Loop, Once }

	public string name;
	/// <summary>
	/// Frames here are plain sprite ids, whereas in 2D Toolkit each frame is a
	/// tk2dSpriteAnimationFrame with its own collection and sprite id.
	/// </summary>
	public int[] frames = new int[0];
	public float fps = 30;
	public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name)
	{
		return Array.Find(clips, c => c.name == name);
	}

}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	public int DefaultClipId;
	public bool playAutomatically;
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	private tk2dSpriteAnimationClip _clip;
	private bool _playing;
	private float _clipTime;

	public tk2dBaseSprite Sprite
	{
		get { return GetComponent<tk2dBaseSprite>(); }
	}

	public tk2dSpriteAnimationClip CurrentClip
	{
		get { return _clip; }
	}

	public bool Playing
	{
		get { return _playing; }
	}

	public int CurrentFrame
	{
		get { return _clip == null || _clip.frames.Length == 0 ? 0 : Mathf.Min((int)(_clipTime * _clip.fps), _clip.frames.Length - 1); }
	}

	void Start()
	{
		if (playAutomatically) Play();
	}

	public void Play()
	{
		if (Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length) Play(Library.clips[DefaultClipId]);
	}

	public void Play(string name)
	{
		var clip = Library != null ? Library.GetClipByName(name) : null;
		if (clip == null)
		{
			Debug.LogError("Unable to find clip named '" + name + "' in library");
			return;
		}
		Play(clip);
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		_clip = clip;
		_clipTime = 0;
		_playing = true;
		ShowFrame();
	}

	public void Stop()
	{
		_playing = false;
	}

	public bool IsPlaying(string name)
	{
		return _playing && _clip != null && _clip.name == name;
	}

	public void SetFrame(int frame)
	{
		if (_clip == null) return;
		_clipTime = frame / _clip.fps;
		ShowFrame();
	}

	public virtual void LateUpdate()
	{
		UpdateAnimation(Time.deltaTime);
	}

	public void UpdateAnimation(float deltaTime)
	{
		if (!_playing || _clip == null || _clip.frames.Length == 0) return;
		_clipTime += deltaTime;
		float length = _clip.frames.Length / _clip.fps;
		if (_clipTime >= length)
		{
			if (_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
			{
				_clipTime %= length;
			}
			else
			{
				_clipTime = length;
				_playing = false;
				ShowFrame();
				if (AnimationCompleted != null) AnimationCompleted(this, _clip);
				return;
			}
		}
		ShowFrame();
	}

	private void ShowFrame()
	{
		var sprite = Sprite;
		if (sprite != null && _clip != null && _clip.frames.Length > 0) sprite.spriteId = _clip.frames[CurrentFrame];
	}
}

public class tk2dAnimatedSprite : tk2dSprite
{
	public delegate void AnimationCompleteDelegate(tk2dAnimatedSprite sprite, int clipId);

	public tk2dSpriteAnimation anim;
	public int clipId;
	public AnimationCompleteDelegate animationCompleteDelegate;

	private bool _playing;
	private float _clipTime;

	public bool Playing
	{
		get { return _playing; }
	}

	public void Play()
	{
		_playing = true;
		_clipTime = 0;
	}

	public void Stop()
	{
		_playing = false;
	}

	void LateUpdate()
	{
		if (!_playing || anim == null || clipId < 0 || clipId >= anim.clips.Length) return;
		var clip = anim.clips[clipId];
		if (clip.frames.Length == 0) return;
		_clipTime += Time.deltaTime;
		float length = clip.frames.Length / clip.fps;
		if (_clipTime >= length && clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
		{
			_playing = false;
			spriteId = clip.frames[clip.frames.Length - 1];
			if (animationCompleteDelegate != null) animationCompleteDelegate(this, clipId);
			return;
		}
		spriteId = clip.frames[(int)((_clipTime % length) * clip.fps) % clip.frames.Length];
	}
}
