/*
 * On enable, refreshes the ad decision and, when ads are off, whitens this object's sprite or
 * image and disables its collider, animator and button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdsPlayButtonFix : MonoBehaviour
{
    private void OnEnable()
    {
        // Must run first so that ShowAds reflects the current locale and elapsed days before it is
        // read.
        AdsService.Check();

        if (AdsService.ShowAds)
            return;

        var sprite = GetComponent<SpriteRenderer>();
        var image = GetComponent<Image>();
        var button = GetComponent<Button>();
        var collider = GetComponent<BoxCollider>();
        var animator = GetComponent<Animator>();

        if (sprite != null)
            sprite.color = Color.white;

        if (image != null)
            image.color = Color.white;

        if (collider != null)
            collider.enabled = false;

        if (animator != null)
            animator.enabled = false;

        if (button != null)
            button.enabled = false;
    }
}
