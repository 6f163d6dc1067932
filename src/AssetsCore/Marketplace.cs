using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace AssetsCore {

/// <summary>
/// One promoted app: its Id and every attribute of its element as Params (title, link, image,
/// scene as a comma-separated list of scene names).
/// </summary>
public class Banner
{
    public string                       Id;
    public Dictionary<string, string>   Params = new Dictionary<string, string>();
}

/// <summary>
/// A group of banners shown under one title.
/// </summary>
public class MarketCategory
{
    public string                       Id;
    public Dictionary<string, string>   Params = new Dictionary<string, string>();
    public List<Banner>                 Banners = new List<Banner>();
}

/// <summary>
/// The studio's catalogue of apps, read from the marketplace XML shipped in Resources: the root
/// element's options (dayPeriod, ads, banner-show-period), its categories and their banners.
/// </summary>
public static class Marketplace
{
    private const string        XmlPath = "Xml/Marketplace";
    private const string        ImagePath = "Marketplace/";

    public static bool                  IsLoad { get; private set; }
    public static XmlDocument           Document { get; private set; }
    public static List<MarketCategory>  Categories { get; private set; }
    public static List<Banner>          Banners { get; private set; }
    public static int                   BannerShowPeriod { get; private set; }

    /// <summary>
    /// Runs the action once the marketplace is loaded, loading it first when needed.
    /// </summary>
    public static void          CheckLoad(Action action)
    {
        if (!IsLoad) {
            Load();
        }
        if (IsLoad) {
            action();
        }
    }

    private static void         Load()
    {
        var     asset = Resources.Load(XmlPath) as TextAsset;
        if (asset == null) {
            Debug.LogError("Marketplace not found: " + XmlPath);
            return;
        }

        Document = new XmlDocument();
        Document.LoadXml(asset.text);
        var     root = Document.DocumentElement;
        BannerShowPeriod = root.HasAttribute("banner-show-period") ? int.Parse(root.GetAttribute("banner-show-period")) : 1;
        Categories = new List<MarketCategory>();
        Banners = new List<Banner>();

        foreach (XmlElement categoryNode in root.GetElementsByTagName("category")) {
            var     category = new MarketCategory { Id = categoryNode.GetAttribute("Id"), Params = ReadParams(categoryNode) };
            foreach (XmlElement bannerNode in categoryNode.GetElementsByTagName("banner")) {
                var     banner = new Banner { Id = bannerNode.GetAttribute("Id"), Params = ReadParams(bannerNode) };
                category.Banners.Add(banner);
                Banners.Add(banner);
            }
            Categories.Add(category);
        }
        IsLoad = true;
    }

    private static Dictionary<string, string> ReadParams(XmlElement node)
    {
        var     result = new Dictionary<string, string>();
        foreach (XmlAttribute attribute in node.Attributes) {
            result[attribute.Name] = attribute.Value;
        }
        return result;
    }

    public static string        Title(MarketCategory category)
    {
        return category.Params.ContainsKey("title") ? category.Params["title"] : category.Id;
    }

    public static string        Title(Banner banner)
    {
        return banner.Params.ContainsKey("title") ? banner.Params["title"] : banner.Id;
    }

    /// <summary>
    /// The banner's image from Resources, by its image param or else its Id.
    /// </summary>
    public static Texture2D     Texture(Banner banner)
    {
        return Resources.Load<Texture2D>(ImagePath + (banner.Params.ContainsKey("image") ? banner.Params["image"] : banner.Id));
    }

    /// <summary>
    /// The banner's store link.
    /// </summary>
    public static string        Link(Banner banner)
    {
        return banner.Params.ContainsKey("link") ? banner.Params["link"] : string.Empty;
    }
}

} // namespace AssetsCore
