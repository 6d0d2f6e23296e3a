/*
 * Plays the spades-broken overlay. Show resets every visual, picks the sprite and localized text
 * for the trump index, then chains a fade-in, a pop of the light, and a scale-and-rotate of the
 * trump image before starting the crack. DoCrackAnimation fills the crack image step by step, then
 * calls Hide. Hide pops the text in, shrinks everything after 1.5 s, and fades out and deactivates
 * at 1.8 s. Update re-raises the object to last sibling every frame so it draws over its siblings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BaseClasses;

public class SpadesBrokenAnimation : BaseMonoBehaviour
{
    public Image pointLight;
    public Image trumpImage;
    public Image crackImage;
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
        // trump must be a valid index into trumpSprites; it also selects the localization key
        // suffix.
        trumpImage.overrideSprite = trumpSprites[trump];
        cg.alpha = 0;
        crackImage.fillAmount = 0;
        trumpImage.transform.localScale = Vector3.zero;
        // The trump image starts tilted -25° and the text +15°. Both rotate to 0 on entry, then
        // out to 25° and -15° in Hide.
        trumpImage.transform.eulerAngles = new Vector3(0, 0, -25);
        pointLight.transform.localScale = Vector3.zero;
        animationText.transform.localScale = Vector3.one * 10;
        animationText.transform.eulerAngles = new Vector3(0, 0, 15);
        animationText.gameObject.SetActive(false);
        animationText.text = LocalizationManager.instance.GetLocalizedValue("kSpadesBroken_" + trump);

        LTSeq seq = LeanTween.sequence();
        seq.append(LeanTween.alphaCanvas(cg, 1, 0.3f)); //fade in
        seq.append(LeanTween.scale(pointLight.gameObject, Vector3.one, 0.3f).setEaseOutBack());
        // These tweens start inside a callback rather than being appended, so the crack step that
        // follows does not wait out their 0.5 s.
        seq.append(() => {
            LeanTween.scale(trumpImage.gameObject, Vector3.one, 0.5f).setEaseOutBack();
            LeanTween.rotateZ(trumpImage.gameObject, 0, 0.5f).setEaseOutBack();
        });
        seq.append(() => {
            DoCrackAnimation();
        });

        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }

    void Hide()
    {
        //display text 
        LeanTween.scale(animationText.gameObject, Vector3.one, 0.3f).setEaseOutBack();
        // The rotation begins at 0.31 s, just after the 0.3 s text scale-in finishes.
        LeanTween.rotateZ(animationText.gameObject, 0, 0.2f).setDelay(0.31f).setEaseOutBack();

        animationText.gameObject.SetActive(true);
        LeanTween.scale(animationText.gameObject, Vector3.zero, 0.3f).setDelay(1.5f).setEaseInBack();
        LeanTween.scale(pointLight.gameObject, Vector3.zero, 0.3f).setDelay(1.5f).setEaseInBack();
        LeanTween.scale(trumpImage.gameObject, Vector3.zero, 0.3f).setDelay(1.5f).setEaseInBack();
        LeanTween.rotateZ(trumpImage.gameObject, 25, 0.3f).setDelay(1.5f).setEaseInBack();
        LeanTween.rotateZ(animationText.gameObject, -15, 0.3f).setDelay(1.5f).setEaseInBack();
        LeanTween.scale(animationText.gameObject, Vector3.zero, 0.3f).setDelay(1.5f).setEaseInBack();

        // The fade starts at 1.8 s, once the 0.3 s shrinks that begin at 1.5 s have finished.
        LeanTween.alphaCanvas(cg, 0, 0.3f).setDelay(1.8f).setOnComplete(()=> {
            if (this == null || this.gameObject == null)
            {
                return;
            }
            gameObject.SetActive(false);
        });
    }

    void DoCrackAnimation()
    {
        // About 25 steps of 0.04 reach full. Each step waits at least 0.01 s and longer when a
        // frame takes longer. Image clamps fillAmount at 1, so the else branch is reached.
        crackImage.fillAmount += 0.04f;
        if (crackImage.fillAmount < 1)
        {
            LeanTween.delayedCall(0.01f, () =>{
                // The object may be destroyed while the delayed call waits. This stops the chain
                // instead of touching a dead component.
                if (this == null || this.gameObject == null)
                {
                    return;
                }
                DoCrackAnimation();
            });
        }
        else
        {
            Hide();
        }
    }
}
