using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The results of a player's last games, the latest at the end of the bar: won, lost, or not played yet.
public class WonLostBar : MonoBehaviour {
    public List<Image> wonLostIcons;
    public Sprite wonSprite;
    public Sprite lostSprite;
    public Sprite emptySprite;

    public void SetData(MStat stat) {
        for (int i = 0; i < wonLostIcons.Count; i++) {
            wonLostIcons[i].overrideSprite = emptySprite;
        }
        if (stat != null && stat.lastGames != null) {
            for (int i = 0; i < stat.lastGames.Count && i < wonLostIcons.Count; i++) {
                wonLostIcons[wonLostIcons.Count - 1 - i].overrideSprite = (int) stat.lastGames[i] == 0 ? lostSprite : wonSprite;
            }
        }
        gameObject.SetActive(true);
    }
}
