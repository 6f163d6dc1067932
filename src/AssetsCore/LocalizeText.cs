/*
 * Fills a UI Text and/or TextMesh on the same object with the localized string for Key, then
 * refreshes whenever the language changes until destroyed.
 */
using UnityEngine;

namespace AssetsCore {
public class LocalizeText: MonoBehaviour
{
	public string 	Key;
	
	void 			Start()
	{		
		UpdateText();
		Localization.OnChanged += UpdateText; // Listen for changes
	}

	void 			OnDestroy()
	{
		Localization.OnChanged -= UpdateText; // Don't forget to stop listening!
	}
	
	private void 	UpdateText()
	{
	    var     textUI = GetComponent<UnityEngine.UI.Text>();
    	// Both components are updated if both are present.
    	if (textUI)
    		textUI.text = Localization.Get(Key);
    	
        var     text3d = GetComponent<TextMesh>();
    	if (text3d)
    		text3d.text = Localization.Get(Key);
	}
}

} // namespace AssetsCore
