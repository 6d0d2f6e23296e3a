/*
 * A slide-in panel that lists gifts which can be sent to one user. Awake hides the panel and
 * requests the item catalogue once, creating a GiftItem per item and wiring each one to
 * SendGiftHandler. Show stores the recipient and slides the panel in. Only after that tween ends
 * does Update close the panel on a mouse release outside its rect. Sending a gift, or such a
 * click, slides the panel back up and into Hide.
 */
using BaseClasses;
using APIs;
using UnityEngine;
using UnityEngine.UI;

public class GiftPanel : BaseMonoBehaviour {

    public GiftItem giftItem;

    public Transform content;
    MGiftsCategory _data;

    RectTransform _rt;
    string _toId;

    /// <summary>
    /// Blocks closing while a slide is in progress; it is set only when the opening tween
    /// completes.
    /// </summary>
    bool _canClose;


    // Update is called once per frame
    void Update () {

		base.Update();

        if (_rt != null && _canClose)
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(_rt, Input.mousePosition))
                {
                    _canClose = false;
                    LeanTween.move(gameObject, new Vector3(0, Screen.height + _rt.sizeDelta.y, 0), 0.5f).setEaseInQuad().setOnComplete(() => {

                        if (this == null || gameObject == null)
                        {
                            return;
                        }
                        Hide();
                    });

                }

            }
        }
    }

    void Awake()
    {
        base.Awake();

        // Hide runs first so that _rt is cached before Update or SendGiftHandler read its size.
        Hide();

        Singleton<HTTPAPI>.instance.GetItems((MGiftsCategory data) => {
            if (this == null || gameObject == null)
            {
                return;
            }
            _data = data;
            for (int i = 0; i < _data.Data.Length; i++)
            {
                MItemCategory itemCategory = _data.Data[i];
                for (int j = 0; j < itemCategory.Items.Length; j++)
                {
                    GiftItem gi = Instantiate(giftItem, content);
                    gi.SetData(itemCategory.Items[j]);
                    gi.SendGiftHandler = SendGiftHandler;

                    // Hides the separator on the last item of the last category: with categories
                    // of 3 and 2 items, it is hidden on the fifth row.
                    if (i == _data.Data.Length - 1 && j == itemCategory.Items.Length - 1)
                    {
                        gi.HideSeperator();
                    }
                }
            }
        }, (obj) => {
            if (this == null || gameObject == null)
            {
                return;
            }
            Hide();
        });
    }


    public void Show(string toId)
    {
        _toId = toId;

        gameObject.SetActive(true);



        LeanTween.move(gameObject, new Vector3(0, Screen.height, 0), 0.5f).setEaseOutQuad().setOnComplete(() => {

            if (this == null || gameObject == null)
            {
                return;
            }
            _canClose = true;
        });
    }

    public void SendGiftHandler(int itemId)
    {
        Singleton<WSAPI>.instance.SendGift(_toId, itemId);

        _canClose = false;
        LeanTween.move(gameObject, new Vector3(0, Screen.height + _rt.sizeDelta.y, 0), 0.5f).setEaseInQuad().setOnComplete(() => {

            if (this == null || gameObject == null)
            {
                return;
            }
            Hide();
        });
    }

    void Hide()
    {
        if (_rt == null)
        {
            _rt = GetComponent<RectTransform>();
        }
        // Parks the panel above the top edge of the screen, offset by its own height.
        transform.position = new Vector3(0, Screen.height + _rt.sizeDelta.y);
        gameObject.SetActive(false);

    }
}
