/*
 * Decides whether ads may be shown, and shows them. Awake initialises Unity Ads, copies the
 * inspector settings into statics, and registers a marketplace callback that may override the day
 * period and the locale list. Check sets ShowAds once the install is older than the period or the
 * current locale is listed. Show plays an ad only when ShowAds is set and an ad is ready.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System;
using System.Xml;
using System.Collections.Generic;

public class AdsService : MonoBehaviour
{
	public string AdsId;
	public List<string> Locales;
    public int DayPeriod;

	public static string Id;
	public static List<string> LocaleList;
    public static int Days;
	internal static bool ShowAds;

	void Awake()
	{
        UnityEngine.Advertisements.Advertisement.Initialize(AdsId);

        AssetsCore.Marketplace.CheckLoad(() => {
			XmlElement node = (XmlElement)AssetsCore.Marketplace.Document.GetElementsByTagName("marketplace")[0];

            if (node.HasAttribute("dayPeriod"))
            {
                DayPeriod = int.Parse(node.GetAttribute("dayPeriod"));
                Days = DayPeriod;
            }

			if (node.HasAttribute("ads"))
            {
                // LocaleList refers to this same list, so clearing it here also changes what Check
                // reads.
                Locales.Clear();

				if (bool.Parse(node.GetAttribute("ads")))
					Locales.Add(Localization.Current);
			}
		});
			
        Id = AdsId;
		LocaleList = Locales;
        Days = DayPeriod;
    }

	public static void Check()
    {
        if (!PlayerPrefs.HasKey("ads_days"))
        {
            int days = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalDays;
            PlayerPrefs.SetInt("ads_days", days);
            PlayerPrefs.Save();
        }

        int period = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalDays - PlayerPrefs.GetInt("ads_days");

        // Days are counted from the first recorded run: with Days 7, first day 19000 and today
        // 19008, period 8 exceeds 7. A Days value of 0 disables this rule.
        if (period > Days && Days > 0)
        {
            ShowAds = true;
        } 
        else
        {
            foreach (string code in LocaleList)
            {
                if (Localization.Current == code)
                {
                    ShowAds = true;
                    break;
                }
            }
        }
    }

    public static void Show()
    {
		if (UnityEngine.Advertisements.Advertisement.IsReady() && ShowAds)
			UnityEngine.Advertisements.Advertisement.Show();
    }
}
