/*
 * Fills a VIP notice with a header, a coin amount and an icon, and fades it out through its own
 * CanvasGroup before destroying it. Close does nothing until SetCanClose has been called.
 */
using System.Collections.Generic;
using BaseClasses;
using UnityEngine;
using UnityEngine.UI;

public class VIPEnabledPanel : BaseMonoBehaviour
{
    public GameObject CoinPanel;
    public Text CoinText;
    public Text HeaderText;
    public Image VIPImage;
    public CanvasGroup SelfCG;
    public List<Sprite> VIPIcons = new List<Sprite>();

    bool _canClose;
    UnityEngine.Events.UnityAction _closeAction;


    public void SetData(long coins, string header, Sprite icon)
    {
        HeaderText.text = header;
        CoinText.text = coins.FormatTR();
        // The coin panel is hidden when coins are 0 or negative.
        CoinPanel.SetActive(coins > 0);

        // A null icon keeps the sprite and size the image already has.
        if (icon != null)
        {
            VIPImage.overrideSprite = icon;
            VIPImage.SetNativeSize();
        }
    }

    public void SetCloseAction(UnityEngine.Events.UnityAction closeAction)
    {
        _closeAction = closeAction;
    }

    public void SetCanClose()
    {
        _canClose = true;
    }

    public void Close()
    {
        if (!_canClose) return;

        // Cleared first so repeated Close calls during the fade start no second tween.
        _canClose = false;

        // Fades SelfCG over 0.3 s; the guard skips Destroy if the object is already gone.
        LeanTween.alphaCanvas(SelfCG, 0f, 0.3f).setOnComplete(() => { if (this == null || gameObject == null) return; Destroy(gameObject); });
    }
}
