/*
 * One row of the gift list: SetData shows the item's localized title, its price with a coin or gem
 * icon chosen by cost type, and its sprite, and SendGift forwards the item id to SendGiftHandler,
 * which the owning panel assigns.
 */
using BaseClasses;
using CoreManagers;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GiftItem : BaseMonoBehaviour {

    public Text titleText;
    public Text priceText;
    public Image coinImage;
    public Image gemImage;
    public Image itemImage;
    public Image seperatorImage;
    public CanvasGroup cg;

    public GameObject sendGiftButton;
    public UnityAction<int> SendGiftHandler;

    MItem _data;

    // Update is called once per frame
    void Update () {
		base.Update();
        
    }

    public void SetData(MItem data)
    {

        _data = data;

        // The title and the sprite are both looked up by item id; id 7 uses the keys kItem7 and
        // item_7.
        titleText.text = Singleton<LocalizationManager>.instance.GetLocalizedValue("kItem" + _data.id);

        priceText.text = data.cost.FormatTR();
        coinImage.gameObject.SetActive(data.costType == SPConstants.Currency.Coin);
        gemImage.gameObject.SetActive(data.costType == SPConstants.Currency.Gem);


        SetSprite(Singleton<AssetBundleManager>.instance.GetSprite("item_" + _data.id));

        gameObject.SetActive(true);
        sendGiftButton.SetActive(true);


    }

    void SetSprite(Sprite sprite)
    {
        // Skips the update if the row or its image has already been destroyed.
        if (this == null || gameObject == null || itemImage == null)
        {
            return;
        }
    
    
        itemImage.sprite = sprite;
        itemImage.SetNativeSize();
        // Fades the row's canvas group to full opacity over one second.
        LeanTween.alphaCanvas(cg, 1f, 1f);
    }

    public void HideSeperator()
    {
        seperatorImage.gameObject.SetActive(false);
    }
    public void SendGift()
    {
        SendGiftHandler(_data.id);

    }
}
