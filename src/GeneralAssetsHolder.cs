/*
 * Keeps a single persistent instance that indexes its inspector-assigned materials by name. The
 * static GetMaterial looks up a material in that index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GeneralAssetsHolder : MonoBehaviour
{
    private static GeneralAssetsHolder instance;
    public Material[] materials;
    private Dictionary<string, System.Object> assets;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        assets = new Dictionary<string, System.Object>();

        if (materials != null && materials.Length > 0)
        {
            for (int j = 0; j < materials.Length; j++)
            {
                // Dictionary.Add throws on a duplicate material name, and a null array entry also
                // throws here.
                assets.Add(materials[j].name, materials[j]);
            }
        }
    }


    public static Material GetMaterial(string materialName)
    {
        System.Object res = null;

        // This needs an instance whose Awake has already run. An unknown name logs an error and
        // returns null.
        if (instance.assets.TryGetValue(materialName, out res))
        {
            return (Material)res;
        }
        else
        {
            ULogger.Error().Invoke("Material named: '" + materialName + "'");
        }

        return null;
    }
}
