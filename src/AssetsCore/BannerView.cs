/*
 * Fills the view from a Banner: Init sets the title and puts the banner texture on a quad sized to
 * the banner object's collider. A tap on the banner object opens the link and logs an event, and
 * any other tap goes to AbstractView, which hides the view on the close object.
 */
using UnityEngine;

namespace AssetsCore {

/// <summary>
/// Shows one marketplace banner; a tap on the banner opens its link.
/// </summary>
public class BannerView : AbstractView
{
    [SerializeField]
    private GameObject          _bannerObject;
    [SerializeField]
    private TextMesh            _title;

    private Banner              _banner;

    public void                 Init(Banner banner)
    {
        _banner = banner;
        if (_title != null) {
            _title.text = Marketplace.Title(banner);
        }
        var     coll = _bannerObject.GetComponent<Collider>();
        // Without a collider the extents are 0.5, giving a 1 × 1 quad.
        MeshUtil.SetTexture(_bannerObject, Marketplace.Texture(banner), coll != null ? coll.bounds.extents : Vector3.one / 2);
    }

    protected override void     OnTap(Gesture gesture)
    {
        if (_banner != null && gesture.pickObject != null && gesture.pickObject == _bannerObject) {
            Application.OpenURL(Marketplace.Link(_banner));
            EventTracker.Log("Banner Opened: " + _banner.Id);
            return;
        }
        base.OnTap(gesture);
    }
}

} // namespace AssetsCore
