/*
 * Fades the screen to a solid color, loads a preloader scene, fades back, then loads the requested
 * level. FadeAndLoadLevel builds a one-pixel texture overlay on a new object and hands it to
 * DoFade, whose object persists across loads. The static Look flag ignores further requests until
 * the sequence finishes.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("")]
public class LevelLoadFade : MonoBehaviour
{
	private static bool Look;

	public static string ForceNextLevel;

	public static void FadeAndLoadLevel(string level, Color color, float fadeLength = 0.3f)
	{
		if (!Look)
		{
			Look = true;
			Texture2D texture = new Texture2D(1, 1);
			texture.SetPixel(0, 0, color);
			texture.Apply();
			GameObject fade = new GameObject("Fade");
			LevelLoadFade levelLoadFade = fade.AddComponent<LevelLoadFade>();
			fade.AddComponent<GUITexture>();
			fade.transform.position = new Vector3(0.5f, 0.5f, 1000f);
			fade.guiTexture.texture = texture;
			DontDestroyOnLoad(texture);
			// ForceNextLevel overrides the requested level once and is then cleared; a level that
			// cannot be loaded falls back to mainMenu.
			if (!string.IsNullOrEmpty(ForceNextLevel))
			{
				level = ForceNextLevel;
				ForceNextLevel = string.Empty;
			}
			if (!Application.CanStreamedLevelBeLoaded(level))
			{
				level = "mainMenu";
			}
			levelLoadFade.StartFade(level, fadeLength);
		}
	}

	public void StartFade(string level, float fadeLength)
	{
		StartCoroutine(DoFade(level, fadeLength));
	}

	private IEnumerator FadeIn(float fadeLength)
	{
		Color col = guiTexture.color;
		col.a = 0f;
		guiTexture.color = col;
		float time = 0f;
		while (time < fadeLength)
		{
			time += Time.deltaTime;
			col = guiTexture.color;
			// Alpha rises linearly with elapsed time: with fadeLength 0.3, after 0.15 s it is 0.5,
			// and after the loop it is pinned to exactly 1.
			col.a = Mathf.InverseLerp(0f, fadeLength, time);
			guiTexture.color = col;
			yield return null;
		}
		col = guiTexture.color;
		col.a = 1f;
		guiTexture.color = col;
		yield return null;
	}

	private IEnumerator FadeOut(float fadeLength)
	{
		Color col = guiTexture.color;
		col.a = 0f;
		guiTexture.color = col;
		float time = 0f;
		while (time < fadeLength)
		{
			time += Time.deltaTime;
			col = guiTexture.color;
			// Reversed bounds make alpha fall from 1 to 0 over fadeLength.
			col.a = Mathf.InverseLerp(fadeLength, 0f, time);
			guiTexture.color = col;
			yield return null;
		}
		col = guiTexture.color;
		col.a = 0f;
		guiTexture.color = col;
		yield return null;
	}

	public IEnumerator DoFade(string level, float fadeLength)
	{
		DontDestroyOnLoad(gameObject);
		yield return StartCoroutine(FadeIn(fadeLength));
		Application.LoadLevel("preloader");
		yield return StartCoroutine(FadeOut(fadeLength));
		StartCoroutine(FadeIn(fadeLength));
		Application.LoadLevel(level);
		StartCoroutine(FadeOut(fadeLength));
		Destroy(gameObject);
		Destroy(guiTexture.texture);
		Look = false;
	}
}
