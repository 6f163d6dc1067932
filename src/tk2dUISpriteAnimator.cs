using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/Core/tk2dUISpriteAnimator")]
public class tk2dUISpriteAnimator: tk2dSpriteAnimator {
    /// <summary>
    /// Uses unscaled UI time so animations keep playing while timeScale is zero.
    /// </summary>
    public override void LateUpdate() {
		// spriteAnimator is updated at end of frame
		UpdateAnimation(tk2dUITime.deltaTime);
	}
}
