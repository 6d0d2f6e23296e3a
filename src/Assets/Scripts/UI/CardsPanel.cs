/*
 * Shows the played cards and the last trick in a panel that slides in with LeanTween and is parked
 * at the (Screen.width, Screen.height) point while inactive. Show resets and fills both views,
 * opens on the last-trick page, then slides the panel in; a mouse press outside its rect slides it
 * out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardsPanel : BaseClasses.BaseMonoBehaviour {
    public PlayedCards playedCards;
    public LastTrick lastTrick;
    public GameObject leftButton;
    public GameObject rightButton;
    public ScrollRect scrollRect;

    private RectTransform _rt;
    /// <summary>
    /// The slide-out id goes in _tweenId1 and the slide-in id in _tweenId2, so CancelTweens stops
    /// whichever slide is running before a new one starts.
    /// </summary>
    private int _tweenId1, _tweenId2;
    public Text header;

    private void Start() {
        base.Start();

        _rt = GetComponent<RectTransform>();
        Hide();
    }

    private void OnDestroy() {
        base.OnDestroy();
        Destroy(playedCards);
    }

    private void Update() {
        base.Update();
        if (gameObject.activeInHierarchy && Input.GetMouseButtonDown(0) &&
            !RectTransformUtility.RectangleContainsScreenPoint(_rt, Input.mousePosition)) {
            SlideOut();
        }
    }

    public void NextPage() {
        scrollRect.horizontalNormalizedPosition = 1;
        rightButton.SetActive(false);
        leftButton.SetActive(true);
        header.text = BaseClasses.Singleton<LocalizationManager>.instance.GetLocalizedValue("kRemainingCards");
    }

    public void PrevPage() {
        header.text = BaseClasses.Singleton<LocalizationManager>.instance.GetLocalizedValue("kLastTrick");
        scrollRect.horizontalNormalizedPosition = 0;
        rightButton.SetActive(true);
        leftButton.SetActive(false);
    }

    public void Show(List<MCard> usedCards, List<MCard> lastTrickCards) {
        // This always opens on the last-trick page, at scroll position 0.
        PrevPage();
        playedCards.Reset();
        playedCards.MarkCardsAsPlayed(usedCards);
        lastTrick.SetData(lastTrickCards);
        SlideIn();
    }

    void CancelTweens() {
        LeanTween.cancel(_tweenId1);
        LeanTween.cancel(_tweenId2);
    }

    void Hide() {
        transform.position = new Vector3(Screen.width, Screen.height);
        gameObject.SetActive(false);
    }

    void SlideIn() {
        CancelTweens();
        gameObject.SetActive(true);
        // The panel width is scaled to the screen by Screen.width / 1920. For example, a width of
        // 600 on a 960-pixel screen gives x = 960 - 300 = 660.
        _tweenId2 = LeanTween
            .move(gameObject,
                new Vector2(Screen.width - (_rt.sizeDelta.x * (Screen.width / 1920f)), Screen.height), 0.3f)
            .setEaseInQuad().id;
    }

    public void SlideOut() {
        CancelTweens();
        _tweenId1 = LeanTween.move(gameObject, new Vector2(Screen.width, Screen.height), 0.3f).setEaseOutQuad()
            .setOnComplete(() => {
                // The tween can finish after the panel is destroyed. Unity's null check skips Hide
                // in that case.
                if (this == null || null == gameObject) return;
                Hide();
            }).id;
    }
}
