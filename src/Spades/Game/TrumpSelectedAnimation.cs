/*
 * Plays the trump-selected overlay. Show resets the visuals, picks the sprite and localized text
 * for the trump index, then chains a fade-in, a pop of the light and a pop of the trump image.
 * Hide shows the text, shrinks everything after 2 s, and fades out and deactivates at 2.3 s.
 * Update keeps the object last among its siblings every frame so it stays drawn on top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;

public class TrumpSelectedAnimation : BaseMonoBehaviour
{
    public Image pointLight;
    public Image trumpImage;
    public CanvasGroup cg;
    public Text animationText;
    public List<Sprite> trumpSprites;

    // Start is called before the first frame update
    void Start()
    {
        base.Start();
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();

        transform.SetAsLastSibling();
    }

    public void Show(int trump)
    {
        // trump must be a valid index into trumpSprites, and it is appended to the
        // "kTrumpSelected_" key.
        trumpImage.overrideSprite = trumpSprites[trump];
        cg.alpha = 0;
        trumpImage.transform.localScale = Vector3.zero;
        pointLight.transform.localScale = Vector3.zero;
        // The text starts at ten times its size, so the scale to one in Hide reads as a drop into
        // place.
        animationText.transform.localScale = Vector3.one * 10;
        animationText.gameObject.SetActive(false);
        animationText.text = LocalizationManager.instance.GetLocalizedValue("kTrumpSelected_" + trump);

        LTSeq seq = LeanTween.sequence();
        seq.append(LeanTween.alphaCanvas(cg, 1, 0.3f)); //fade in
        seq.append(LeanTween.scale(pointLight.gameObject, Vector3.one, 0.3f).setEaseOutBack());
        // This step is appended as a tween, so Hide runs only after the 0.5 s scale completes.
        seq.append(LeanTween.scale(trumpImage.gameObject, Vector3.one, 0.5f).setEaseOutBack());
        seq.append(() => {
            Hide();
        });

        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }

    void Hide()
    {
        //display text 
        LeanTween.scale(animationText.gameObject, Vector3.one, 0.3f).setEaseOutBack();
        animationText.gameObject.SetActive(true);

        // The shrink waits 2 s, leaving the 0.3 s text pop-in finished and the text readable.
        LeanTween.scale(animationText.gameObject, Vector3.zero, 0.3f).setDelay(2).setEaseInBack();
        LeanTween.scale(pointLight.gameObject, Vector3.zero, 0.3f).setDelay(2).setEaseInBack();
        LeanTween.scale(trumpImage.gameObject, Vector3.zero, 0.3f).setDelay(2).setEaseInBack();
        LeanTween.scale(animationText.gameObject, Vector3.zero, 0.3f).setDelay(2).setEaseInBack();

        // The fade at 2.3 s starts when the 0.3 s shrinks finish.
        LeanTween.alphaCanvas(cg, 0, 0.3f).setDelay(2.3f).setOnComplete(() => {
            // The object may be destroyed before the fade completes; this skips deactivating it in
            // that case.
            if (this == null || this.gameObject == null)
            {
                return;
            }
            gameObject.SetActive(false);
        });
    }
}
