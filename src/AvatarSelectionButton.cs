/*
 * Wraps one avatar button: it sets the button's sprite and routes clicks to a callback that
 * receives the button's own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarSelectionButton : MonoBehaviour
{
    Button _btn;
    Button Btn
    {
        get
        {
            if (_btn == null)
            {
                _btn = GetComponent<Button>();
            }
            return _btn;
        }
    }

    public void SetImage(Sprite avatarSprite)
    {
        Image image = GetComponent<Image>();
        image.sprite = avatarSprite;
    }

    public void SetupOnClick(System.Action<GameObject> onButtonClicked)
    {
        // Clearing the listeners first means repeated setup leaves exactly one click handler.
        Btn.onClick.RemoveAllListeners();
        Btn.onClick.AddListener(() => {
            onButtonClicked(gameObject);
        });
    }
}
