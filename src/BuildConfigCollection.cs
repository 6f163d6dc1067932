/*
 * Stores every build configuration of the project in one ScriptableObject asset, along with
 * purchases, key/value settings and prefabs shared by all of them. The collection and each
 * BuildConfiguration keep the same small string store over a List<Settings>, where Get, Put,
 * Contains, Delete and the indexer all match keys exactly. CurrentConfigIndex picks the active
 * entry of BuildConfigs, and BuildConfigLoader copies it from UserSettings before it calls
 * GetCurrentConfiguration.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;


public class BuildConfigCollection : ScriptableObject
{
    
    [Serializable]
    public enum PurchaseType
    {
        Free,
        InApp,
        Subscribe,
        Locked,
        Advert,
    }

    [Serializable]
    public class PurchaseInfo
    {
        public string Name;
        public PurchaseType Type;

        public string Sku;

        public string SamsungSku;

        public string Link;

        public int AdvertTime;

        public bool Dynamic;

        /// <summary>
        /// Copy constructor that delegates to Update, so every field of other is copied; all of
        /// them are strings or value types, so later edits to either object stay separate.
        /// </summary>
        public PurchaseInfo(PurchaseInfo other)
        {
            Update(other);
        }

        /// <summary>
        /// Only the name is set here: Type starts as Free, the enum's zero value, and Sku,
        /// SamsungSku and Link stay null.
        /// </summary>
        public PurchaseInfo(string name)
        {
            Name = name; 
        }

        public void Update(PurchaseInfo other)
        {
            Name = other.Name;
            Type = other.Type;
            Sku = other.Sku;
            SamsungSku = other.SamsungSku;
            Link = other.Link;
            AdvertTime = other.AdvertTime;
            Dynamic = other.Dynamic;
        }
    }
        
    [Serializable]
    public class SceneInfo
    {
        public string Path;
        public bool Enabled;

        public SceneInfo()
        {
        }
    }

    [Serializable]
    public class Settings
    {
        public string Key;
        public string Value;
    }

    [Serializable]
    public class BuildConfiguration
    {
        public string Name;

        /// <summary>
        /// The class has no setter for this field, so the platform can only be chosen through
        /// serialization, and Platform exposes it read-only.
        /// </summary>
        [SerializeField]
        private CustomBuildTarget _platform = CustomBuildTarget.iPhone;

        public StoreType Store = StoreType.iOS;

        public string BundleIndetifier;

        public string Version;
        public int VersionCode;
        public string ProductName;
        public string BannerID;

        public string StorePublicKey;

        public string SamsungGroupId;

        public bool FreePurchases;

        public bool SamsungTestPurchase;

        public bool WithoutRetina;

        public bool WithoutRetinaX2;

        public Texture2D SourceIcon;
        public List<Texture2D> IconSet = new List<Texture2D>();

        public List<PurchaseInfo> Purchases = new List<PurchaseInfo>();
        public List<SceneInfo> Scenes = new List<SceneInfo>();

        public string MainScene;

        public string KeystoreAlias;
        public string KeystoreAliasPass;

        public bool SplitApk;

        public List<Settings> Other = new List<Settings>();

        public List<string> InactiveExtension;

        public CustomBuildTarget Platform
        {
            get { return _platform; }
        }

        public string this[string key]
        {
            get { return Get(key); }
            set { Put(key, value); }
        }

        public bool Contains(string key)
        {
            return Other.Exists(it => it.Key == key);
        }

        /// <summary>
        /// Find returns the first matching entry, so with duplicate keys only the earliest value is
        /// read; defValue is returned when no entry matches.
        /// </summary>
        public string Get(string key, string defValue = "")
        {
            var setting = Other.Find(it => it.Key == key);

            return setting == null ? defValue : setting.Value;
        }

        /// <summary>
        /// Overwrites the first entry with this key or appends a new one, so it never adds a
        /// duplicate, but duplicates already in the list stay.
        /// </summary>
        public void Put(string key, string value)
        {
            var setting = Other.Find(it => it.Key == key);

            if (setting != null)
            {
                setting.Value = value;
            }
            else
            {
                Other.Add(new Settings {Key = key, Value = value});
            }
        }

        public void Delete(string key)
        {
            // FindAll builds a separate list, so removing from Other while walking it is allowed;
            // every entry with the key is removed, duplicates included.
            Other.FindAll(it => it.Key == key).ForEach(it => Other.Remove(it));
        }

        public PurchaseInfo GetPurchase(string id)
        {
            // Matches on Name, not Sku, and returns null when no purchase has that name.
            return Purchases.FirstOrDefault(purchase => purchase.Name == id);
        }
    }

    // path to default build settings asset
    public static string BuildSettingsAssetPath = "Assets/Resources/BuildConfig.asset";

    // path to user settings asset
    public static string UserSettingsAssetPath = "Assets/Resources/UserConfig.asset";

    public bool GlobalObjects;

    public List<BuildConfiguration> BuildConfigs = new List<BuildConfiguration>();

    public int CurrentConfigIndex = -1;

    public string Keystore = "AndroidKeystore.keystore";

    public string KeystorePass = "<KEYSTORE_PASSWORD>";

    /// <summary>
    /// These lists are collection-wide and separate from the per-configuration lists of the same
    /// names; BuildConfigUtil.Global reads Other here, while BuildConfigUtil.Get reads the selected
    /// configuration's.
    /// </summary>
    public List<PurchaseInfo> Purchases = new List<PurchaseInfo>();
    public List<Settings> Other = new List<Settings>();

    public List<GameObject> DontDestroyObjects = new List<GameObject>();

    public string this[string key]
    {
        get { return Get(key); }
        set { Put(key, value); }
    }

    public bool Contains(string key)
    {
        return Other.Exists(it => it.Key == key);
    }

    public string Get(string key, string defValue = "")
    {
        var setting = Other.Find(it => it.Key == key);

        return setting == null ? defValue : setting.Value;
    }

    public void Put(string key, string value)
    {
        var setting = Other.Find(it => it.Key == key);

        if (setting != null)
        {
            setting.Value = value;
        }
        else
        {
            Other.Add(new Settings {Key = key, Value = value});
        }
    }

    public void Delete(string key)
    {
        Other.FindAll(it => it.Key == key).ForEach(it => Other.Remove(it));
    }

    /// <summary>
    /// Only -1 is handled, by logging an error and returning null; any other value outside
    /// 0..BuildConfigs.Count-1 makes the list indexer throw. With two configs, index 1 returns the
    /// second and index 2 throws.
    /// </summary>
    public BuildConfiguration GetCurrentConfiguration()
    {
        if (CurrentConfigIndex == -1)
        {
            Debug.LogError("Configuration is not selected");
            return null;
        }

        return BuildConfigs[CurrentConfigIndex];
    }
}
