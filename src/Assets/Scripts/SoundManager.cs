/*
 * Plays short sound effects through one shared instance. Each public Play method passes a fixed
 * resource name and volume to PlaySound, which does nothing while sound is disabled in settings.
 * Click sounds are also rate-limited by a flag that a delayed call turns back on.
 */
using BaseClasses;
using Managers;
using UnityEngine;

public class SoundManager : Singleton<SoundManager>
{
    private bool _canPlayClickSound = true;
	// Singleton

	public SoundManager() 
	{
	}

	// Sound handling


	private void PlaySound(string assetName, float vol)
	{
		if (!SettingsManager.instance.IsSoundEnabled)
		{
			return;
		}

		// The clip is loaded from Resources by name on every call, then played once at the world
		// origin.
		AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>(assetName), Vector3.zero, vol);
	}
	

    /// <summary>
    // Play sounds.
    /// </summary>

	public void PlayTicTac()
	{
        PlaySound("tictac", 1);
	}
    
    public void PlayCardThrowSound()
    {
        PlaySound("CardThrow-1", 1);
    }
    
    public void PlayNewMessageSound()
    {
        PlaySound("new_message", 0.3f);
    }
   
    public void PlayCardDeliverSound()
    {
        PlaySound("CardDeliver", 1);
    }

    public void PlayYourTurnSound()
    {
        PlaySound("your_turn", 0.1f);
    }

    public void PlaySpadesBrokenSound()
    {
        PlaySound("spades_broken", 1);
    }

	public void PlayPurchaseSuccessSound()
	{
        PlaySound("purchase_success", 1);
	}

    public void PlayClaimSound()
    {
        PlaySound("claim", 1);
    }

    public void PlayDailyBonusPopupSound()
    {
        PlaySound("daily_bonus_popup", 1);
    }

    public void PlayNextRoundSound()
    {
        PlaySound("next_round", 0.5f);
    }

    public void PlayGameWinSound()
    {
        PlaySound("game_win", 0.6f);
    }

    public void PlayGameLoseSound()
    {
        PlaySound("game_lose", 0.6f);
    }

    public void PlaySlideInSound()
    {
        PlaySound("slide_in", 0.5f);
    }

    public void PlaySlideOutSound()
    {
        PlaySound("slide_out", 0.5f);
    }

    public void PlayClickSound() 
    {
        // Throttle: a click at 0 s plays and closes the gate, a click at 0.2 s is dropped, and a
        // click at 0.5 s plays because the gate reopened at 0.4 s.
        if (_canPlayClickSound) 
        {
            _canPlayClickSound = false;
			PlaySound("ui_button_click_1", 0.3f);
            LeanTween.delayedCall(0.4f, () => {
                // Unity's overloaded equality treats a destroyed object as null, so the callback
                // stops if the manager was destroyed during the delay.
                if(this == null || this.gameObject == null)
                {
                    return;
                }
                
				_canPlayClickSound = true;
            });
        }
	}
}
