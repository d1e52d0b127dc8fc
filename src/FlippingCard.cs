/*
 * Card image that shows a front or back sprite and can toggle between them, with an optional
 * overlay image for a back that has transparency. Showing the back mirrors the main image
 * horizontally, and showing the front restores it. isOnBack records the shown side; ChangeImage
 * sets a side directly, and FlipImage toggles from the recorded side.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlippingCard : MonoBehaviour
{
    public Image myImage;
    public Image topImage;

    /// <summary>
    /// Auto-properties are not serialized by Unity, so these sprites must be set from code.
    /// </summary>
    public Sprite             front { get; set; }
    public Sprite              back { get; set; }
    public Sprite     backWithAlpha { get; set; }

    bool isOnBack;


    public void ChangeImage(bool toBack)
    {

        // Without an alpha back, the overlay stays hidden. FlipImage turns it back on for an alpha back.
        if (backWithAlpha == null)
        {
            topImage.gameObject.SetActive(false);
        }
  
        if (toBack)
        {
            isOnBack                   = true;
            myImage.sprite             = back;
            topImage.sprite            = backWithAlpha;
            MirrorImages();
        }
        else
        {
            isOnBack                   = false;
            myImage.sprite             = front;
            topImage.sprite            = null;
            MirrorImages(1);
        }
    }

    public void FlipImage()
    {
        isOnBack = !isOnBack;

        if (isOnBack)
        {
            myImage.sprite = back;
            topImage.sprite = backWithAlpha;
            topImage.gameObject.SetActive(backWithAlpha != null);
            MirrorImages();
        }
        else
        {
            myImage.sprite = front;
            topImage.gameObject.SetActive(false);
            topImage.sprite = null;
            MirrorImages(1);
        }

        
    }

    private void MirrorImages(int direction = -1)
    {
        Vector3 theScale = myImage.transform.localScale;

        // Abs keeps the magnitude and sets only the sign, so repeated calls never double-flip: 1.2
        // becomes -1.2 for the back and 1.2 for the front.
        theScale.x = Mathf.Abs(theScale.x) * direction;

        myImage.transform.localScale = theScale;
    }
}
