/*
 * Copies public color and scale fields onto a tk2d sprite or text mesh on the same object each
 * frame. Start seeds the fields from the component, so nothing changes until the fields are
 * edited. Update writes them back only when they differ.
 */
using UnityEngine;

[AddComponentMenu("Core scripts/tk2d Animation Adapter")]
public class tk2dAnimationAdapter : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    private tk2dBaseSprite sprite;
    private tk2dTextMesh textMesh;
    private Renderer _renderer;

    private void Start()
    {
        sprite = GetComponent<tk2dBaseSprite>();
        textMesh = GetComponent<tk2dTextMesh>();

        _renderer = renderer;

        if (sprite != null)
        {
            // When both components exist, the text mesh values are read second and win.
            color = sprite.color;
            scale = sprite.scale;
        }
        if(textMesh != null)
        {
            color = textMesh.color;
            scale = textMesh.scale;
        }
    }

    private void Update()
    {
        if (sprite != null)
        {
            if (sprite.color != color || sprite.scale != scale)
            {
                // The renderer is hidden while alpha is zero and shown again once it rises.
                _renderer.enabled = color.a > float.Epsilon;
                sprite.color = color;
                sprite.scale = scale;
                // When the sprite changed, the text mesh is not updated in the same frame.
                return;
            }
        }
        if(textMesh != null)
        {
            if (textMesh.color != color || textMesh.scale != scale)
            {
                if(textMesh.color != color)
                {
                    textMesh.color = color;
                }
                if(textMesh.scale != scale)
                {
                    textMesh.scale = scale;
                }
                // Commit applies the new color or scale to the text mesh.
                textMesh.Commit();
            }
        }
    }
}
