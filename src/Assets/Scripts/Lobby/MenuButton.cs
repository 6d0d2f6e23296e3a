using UnityEngine;

// The table's menu button: a tap opens or closes the menu (stand up, leave the table, shop...).
public class MenuButton : MonoBehaviour
{
    public GameObject menu;

    private void Awake () {
        // The menu always starts closed, whatever its state in the scene.
        menu.SetActive (false);
    }

    public void ToggleMenu () {
        menu.SetActive (!menu.activeSelf);
    }

    public void CloseMenu () {
        menu.SetActive (false);
    }
}
