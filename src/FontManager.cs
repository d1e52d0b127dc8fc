/*
 * Exposes the app's main fonts through static properties backed by the last instance to awaken or
 * be enabled. MainTMPFont returns the localized TextMeshPro font found by UpdateMainFont and
 * otherwise falls back to tmpObj's font. UpdateMainFont takes the translation of the Font_Main
 * term and resolves it to a TMP_FontAsset through the Localize component.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class FontManager : MonoBehaviour
{
    public Font         mainFont   = null;
    public TextMeshProUGUI    tmpObj = null;

    private static FontManager instance;
    private Localize        localize;

    private static TMP_FontAsset localizedTMPFont;

    public static Font MainFont
    {
        get
        {
            // Needs a FontManager to have run Awake or OnEnable; until then instance is null.
            return instance.mainFont;
        }
    }

    public static TMP_FontAsset MainTMPFont
    {
        get
        {
            if (localizedTMPFont != null)
            {
                return localizedTMPFont;
            }
            return instance.tmpObj.font;
        }
    }

    void Awake()
    {
        instance = this;
        localize = GetComponent<Localize>();
    }

    void OnEnable()
    {
        instance = this;
    }

    public void UpdateMainFont()
    {
        string fontKey  = I2.Loc.LocalizationManager.GetTermTranslation("Font_Main");
        localize        = GetComponent<Localize>();

        localizedTMPFont = localize.FindTranslatedObject<TMP_FontAsset>(fontKey);     
    }
}
