/*
 * Holds the asset bundle manifest and runtime bundle records. AssetVariantData turns a variant
 * extension into a QualityAssetVariant. AssetBundleDefinitions registers itself by name in a
 * static registry shared by all definitions. AssetBundleList groups a platform's definitions.
 * AssetBundleRef carries a bundle with its name, url and hash, plus a one-way dead flag.
 * AssetBundlePrefabNames pairs a bundle type with its prefab names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Highest abstraction of an AssetBundle that Resource Manager uses,
/// specifying two types of variations in quality for providing best visual experience
/// with fewer performance bottlenecks.
/// </summary>
public enum QualityAssetVariant
{
    None,
    SD,
    HD,
}

public class AssetVariantData
{
    private string _extension;
    public string extension
    {
        get
        {
            return _extension;
        }
        set
        {
            _extension = value;
            // Matching is case-sensitive: only "hd" and "sd" are recognised. Any other value is
            // still stored as the extension, but it only logs an error and leaves variant as it
            // was, which is None on a fresh object.
            switch (value)
            {
                case "hd":
                    variant = QualityAssetVariant.HD;
                    break;
                case "sd":
                    variant = QualityAssetVariant.SD;
                    break;
                default:
                    ULogger.Error().Invoke("Unknown variant extension sent for asset! = " + value);
                    break;
            }
        }
    }

    public string crc;
    public string hash;
    public QualityAssetVariant variant;

    private static Dictionary<string, int> vn;
}

public class AssetBundleDefinitions
{
    private string _name;
    public string name
    {
        get
        {
            return _name;
        }
        set
        {
            // An empty or null name is logged and dropped, so _name keeps its previous value and
            // the registry is not touched.
            if (string.IsNullOrEmpty(value))
            {
                ULogger.Error().Invoke("Empty name for asset is not allowed. Check 'name' field in 'tablesAssets' in the bundle manifest found" +
                                " in the resource server for this platform!");
                return;
            }
            _name = value;

            AssetBundleDefinitions bd;
            // A second definition with the same name replaces the first in the registry. The first
            // object keeps its own name.
            if (availableAssets.TryGetValue(_name, out bd))
                availableAssets[_name] = this;
            else availableAssets.Add(_name, this);
        }
    }

    /// <summary>
    /// Created by the first constructor call, so it exists before any name setter can use it.
    /// </summary>
    public static Dictionary<string, AssetBundleDefinitions> availableAssets;

    public AssetVariantData[] variantData;

    public AssetBundleDefinitions()
    {
        if (availableAssets == null)
            availableAssets = new Dictionary<string, AssetBundleDefinitions>();
    }
}

public class AssetBundleList : IsPrintable
{
    public string platformName;
    public AssetBundleDefinitions[] bundleDefinitions;
}

public class AssetBundleRef
{
    public AssetBundle assetBundle;
    public string assetBundleName;
    public string bundleTypeName;
    public System.Object data;
    public Hash128 hash;
    public string url;
    private bool isDeadRef = false;

    public AssetBundleRef(string assetBundleName, string strUrlIn, Hash128 hashIn)
    {
        this.assetBundleName = assetBundleName;
        url = strUrlIn;
        hash = hashIn;
        isDeadRef = false;
    }

    /// <summary>
    /// Reads the isDeadRef flag, which only KillRef sets.
    /// </summary>
    public bool IsDeadRef
    {
        get { return isDeadRef; }
    }

    /// <summary>
    /// Nothing shown here clears the flag again, so a killed ref stays dead.
    /// </summary>
    public void KillRef()
    {
        isDeadRef = true;
    }
}

[System.Serializable]
public class AssetBundlePrefabNames 
{
    public string bundleTypeName;
    public string[] names;
}
