/*
 * Waits for the marketplace to load, then lays out a scrolling column: a header for each category
 * whose id contains "general" or "other", followed by a grid of textured, titled banner tiles. The
 * running value length is the downward offset used to place each element. Its final value becomes
 * the scroll area's content length.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace AssetsCore {

public class MarketCategories : MonoBehaviour
{
	[SerializeField]
    private GameObject       	_bannerPrefab;
	[SerializeField]
    private GameObject       	_categoryPrefab;

	[SerializeField]
	protected GameObject		_root;
	[SerializeField]
	protected tk2dUIScrollableArea		_scrollArea;

    [SerializeField]
    protected float             _spacing = 0.1f;
    [SerializeField]
    protected float             _categorySpacing = 0.1f;
    [SerializeField]
    protected float             _txSize = 1.5f;
    [SerializeField]
    protected float             _txVerticalSpacing = 0.04f;

    private void         Start()
    {
    	if (_root == null) {
    		_root = gameObject;
    	}
    	StartCoroutine(Load());
    }
    
    private IEnumerator  Load()
    {
    	// Polls every 0.1 s until the marketplace is loaded.
    	while (!Marketplace.IsLoad) {
    		yield return new WaitForSeconds(0.1f);
    	}
    	UpdateApps();
    }

	protected virtual void		UpdateApps()
	{
		var     cam = Camera.main.GetComponent<tk2dCamera>();
        // Columns that fit the screen width, rounded. Example: width 10 / (1.5 + 0.2) = 5.88 gives
        // 6.
        var     banColumn = Mathf.RoundToInt(cam.ScreenExtents.width / (_txSize + _spacing * 2));
        var     length = 0f;

		foreach (var categoryData in Marketplace.Categories) {
		    // Categories whose id contains neither word are skipped.
		    if (!categoryData.Id.Contains("general") && !categoryData.Id.Contains("other"))
		        continue;
		        	
			var     category = (GameObject)Instantiate(_categoryPrefab);
			category.GetComponentInChildren<TextMesh>().text = Marketplace.Title(categoryData);
			category.transform.parent = _root.transform;
			// Half the header height below length, so its top sits at the running offset.
			category.transform.localPosition = new Vector3(0, -(length + category.renderer.bounds.extents.y), 0);
			length += category.renderer.bounds.extents.y;
			length += _categorySpacing / 2;
			
	        var     banners = categoryData.Banners;
	        for (var i = 0; i < banners.Count; ++i)
	        {
	            var     banData = banners[i];
	            var     texture = Marketplace.Texture(banData);

	            var     obj = (GameObject)Instantiate(_bannerPrefab);
	            var     txMesh = obj.GetComponentInChildren<TextMesh>();
	            txMesh.text = Marketplace.Title(banData);
	            // Places the title under the tile center by half the tile, half the text height
	            // and the spacing.
	            txMesh.transform.localPosition = Vector3.zero - new Vector3(0, txMesh.renderer.bounds.extents.y + _txSize / 2 + _txVerticalSpacing, 0);
	            obj.name = "Banner_" + categoryData.Id + "_" + banData.Id;
	            obj.transform.parent = _root.transform;
	            var     coll = obj.GetComponent<BoxCollider>();
	            coll.size = new Vector3(_txSize, _txSize, 1);
	            MeshUtil.SetTexture(obj, texture, coll.bounds.extents);

                var     maxTxWidth = 0.3f;
                // Titles wider than the tile are cut to the tile width minus 0.3 before the dots
                // are added.
                if (txMesh.renderer.bounds.size.x > coll.bounds.size.x) {
                    CutText(txMesh, coll.bounds.size.x - maxTxWidth);
                }

	            var     banControl = obj.GetComponent<BannerControl>();
	            banControl.Set(banData);
	            
	            // Example with 6 columns: i = 8 gives row 1, column 2.
	            var     row = i / banColumn;
	            var     column = i - banColumn * row;

	            // Each row after the first pushes this and later tiles down by the title's height.
	            if (column == 0) {
                if (!(row == 0 && column == 0))
                    length += txMesh.renderer.bounds.size.y;
	            }

	            // Column 2 with the defaults: 0.75 + 0.1 + 2 * 1.6 = 4.05.
	            var     x = _txSize / 2f + _spacing + column * (_txSize + _spacing);
	            // Row 1 with the defaults: -0.75 - 1.5 - 0.1 - 0.1 = -2.45, before length is
	            // subtracted.
	            var     y = -1f * _txSize / 2f - row * _txSize - 0.1f - row * 0.1f;
	            
	            y -= length;
	            
	            obj.transform.localPosition = new Vector3(x, y, 0);
	        }

	        // Example: 8 banners in 6 columns use 2 rows, so length grows by 2 * 1.6 + 0.1 = 3.3.
	        var     counterRow = (int)Math.Ceiling(banners.Count / (float)banColumn);
	        length += (_txSize + _spacing) * counterRow + _spacing;
		}

		_scrollArea.ContentLength = length;
	}

    /// <summary>
    /// Drops the last character until the rendered width fits, then appends three dots; the dots
    /// are not measured, so the result is wider than bannerSize by their width.
    /// </summary>
    private void CutText(TextMesh textMesh, float bannerSize) {
        while (textMesh.renderer.bounds.size.x > bannerSize) {
            textMesh.text = textMesh.text.Remove(textMesh.text.Length - 1, 1);
        }

        for (var i = 0; i < 3; i++) {
            textMesh.text = textMesh.text.Insert(textMesh.text.Length, ".");
        }
    }
}

} // namespace AssetsCore
