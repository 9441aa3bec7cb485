/*
 * Pooled UI image item: SetImage assigns a sprite and shows it, and returning to the factory hides
 * the image and clears its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class IconFactoryItemBehaviour : FactoryItemBehaviour
{
    private Image _image;

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    public void SetImage(Sprite sprite)
    {
        _image.sprite = sprite;
        ActivateImage(true);
    }

    protected override void OnReturnToFactory()
    {
        ActivateImage(false);
        _image.sprite = null;
    }

    public void ActivateImage(bool value)
    {
        _image.enabled = value;
    }

}
