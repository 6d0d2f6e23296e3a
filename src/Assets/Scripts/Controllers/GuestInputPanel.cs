/*
 * A panel that asks a guest for a name: Show slides it from above the screen to the center, and
 * close slides it below the screen, then hides it and resets it to the spot above the screen.
 */
using System;
using BaseClasses;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GuestInputPanel : BaseMonoBehaviour {

    public InputFieldExtension inputField;
    public UnityAction<string> delegateAction;

    public void close()
    {
        LeanTween.move(gameObject, new Vector3(Screen.width / 2, -Screen.height / 2), 0.3f).setEaseInBack().setOnComplete(() => { 

            if (this == null || gameObject == null)
            {
                return;
            }

            Hide();
        });
    }

    void Hide()
    {
        transform.position = new Vector3(Screen.width / 2, Screen.height * 1.5f);
        gameObject.SetActive(false);
    }

    public void didTapToContinue()
    {
        // The trimmed name goes to delegateAction only if it is non-empty, so "  abc " sends "abc"
        // and spaces alone send nothing; the panel stays open either way.
        string name = inputField.text;
        name = name.Trim();
        if (!string.IsNullOrEmpty(name))
        {
            delegateAction(name);
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        transform.position = new Vector3(Screen.width / 2, Screen.height * 1.5f);
        LeanTween.move(gameObject, new Vector3(Screen.width / 2, Screen.height / 2), 0.5f).setEaseOutBack();


    }



}
