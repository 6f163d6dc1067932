// Stand-in for the 2D Toolkit plug-in's UI and camera: progress bar, scrollable area, toggle, text input, the UI manager
// (which drives tk2dUITime) and tk2dCamera's screen extents.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
	void Awake()
	{
		tk2dUITime.Init();
	}

	void Update()
	{
		tk2dUITime.Update();
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	[SerializeField] private float percent;

	public float Value
	{
		get { return percent; }
		set { percent = Mathf.Clamp01(value); }
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	[SerializeField] private float contentLength;

	public float ContentLength
	{
		get { return contentLength; }
		set { contentLength = value; }
	}
}

public class tk2dUIToggleControl : MonoBehaviour
{
	[SerializeField] private bool isOn;

	public bool IsOn
	{
		get { return isOn; }
		set { isOn = value; }
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	[SerializeField] private string text = "";

	public string Text
	{
		get { return text; }
		set { text = value; }
	}
}

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
	/// <summary>The visible area in world units.</summary>
	public Rect ScreenExtents
	{
		get
		{
			var cam = GetComponent<Camera>();
			var min = cam.ScreenToWorldPoint(Vector3.zero);
			var max = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth, cam.pixelHeight, 0));
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}
	}
}
