/*
 * Runs a vertical slot reel of reward icons that slows down and stops on a chosen entry, then
 * tells the popup to show the reward. Start builds the reel from the item possibilities of
 * state_rewards[6] in the profile's SevenDayData, one icon per entry, spaced 200 units apart.
 * ActivateSlot supplies the winning index and popup and lets Update start. Each frame, Update
 * moves the icons down, wraps low icons back to the top, titles the icon nearest the centre, and
 * eases the speed from 10000 down to a floor of 200.
 */
using System.Collections.Generic;
using BaseClasses;
using CoreManagers;
using UnityEngine;
using UnityEngine.UI;

public class PotSlotPanel : BaseMonoBehaviour
{

    public List<RectTransform> SlotItems;
    public float speed;

    public int WonPot;

    private Vector2 top;
    private Vector2 middle;
    private Vector2 bottom;

    public SevenDayPopup Popup;
    public int curPot;

    bool lastMove = false;
    bool isDecided = false;

    public int TurnCount;
    public int CurrentTurn;

    public RectTransform Area;
    public GameObject SlotItem;
    public Text TitleText;

    private List<ItemPossibilites> _allItems;

    public Sprite CoinSprite;
    public Sprite GemSprite;
    bool _active = false;

    public void ActivateSlot(int index, SevenDayPopup popup)
    {
        Popup = popup;  
        // Index into SlotItems and _allItems of the entry the reel must stop on.
        WonPot = index;
        _active = true;
    }
    private void Start()
    {
        base.Start();
        speed = 10000;
        top = new Vector2(0, 200);
        bottom = new Vector2(0,-200);
        middle = new Vector2(0,0);
        TurnCount = 1;
        SlotItems = new List<RectTransform>();
        SetLayout();
    }

    void SetLayout()
    {
        _allItems = Singleton<ProfileViewModel>.instance.myProfile.SevenDayData.states_data.state_rewards[6].item_possibilities;
        // Height grows by 200 before each placement, so the icons sit at -200, 0, 200 and so on.
        float height = -400;
        for (int i = 0; i < _allItems.Count; i++)
        {
            ItemPossibilites item = _allItems[i];
            height+=200.0f;

            GameObject newPanel = Instantiate(SlotItem, Area.transform);
            newPanel.GetComponent<RectTransform>().localPosition = new Vector3(0, height);
            // A screen-based square size; for coin, gem and item entries, SetNativeSize replaces
            // it with the sprite's own size.
            newPanel.GetComponent<RectTransform>().sizeDelta = new Vector3(Screen.height/5.0f,Screen.height/5.0f);
            if (item.type == "coin")
            {
                newPanel.GetComponent<Image>().sprite = CoinSprite;
                newPanel.GetComponent<Image>().SetNativeSize();
            }
            else if (item.type == "gem")
            {
                newPanel.GetComponent<Image>().sprite = GemSprite;
                newPanel.GetComponent<Image>().SetNativeSize();
            }
            else if (item.type == "item")
            {
                newPanel.GetComponent<Image>().sprite = Singleton<AssetBundleManager>.instance.GetSprite("item_" + item.item.id); 
                newPanel.GetComponent<Image>().SetNativeSize();
            }
            SlotItems.Add(newPanel.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Moves the value toward the target by a fraction scaled by frame time. For example, 10000
    /// toward 0 at rate 0.5 with a 0.02 s frame gives 9900.
    /// </summary>
    public static float FloatUpdate(float currentValue, float targetValue, float speed)
    {
        float diff = targetValue - currentValue;
        currentValue += diff * speed * Time.deltaTime;
        return currentValue;
    }
        
    // Update is called once per frame
    private void Update()
    {
        if(!_active)return;
        if (!lastMove)
        {
            for (int i = 0; i < SlotItems.Count; i++)
            {
                //Make sure the final item is exactly in middle
                if (speed == 200 && !lastMove)
                {
                    // At floor speed, the reel stops once the winning icon is within 20 units of
                    // the centre and the required number of turns is reached. The break leaves the
                    // remaining icons unmoved this frame.
                    if (SlotItems[WonPot].anchoredPosition.y < 20)
                    {
                        if (SlotItems[WonPot].anchoredPosition.y > -20 && CurrentTurn == TurnCount)
                        {
                            lastMove = true;
                            break;
                        }
                    }
                }
                
                SlotItems[i].Translate(Vector3.down * Time.deltaTime * speed);

                //Update Winning Text
                if (SlotItems[i].anchoredPosition.y < 20)
                {
                if(SlotItems[i].anchoredPosition.y > -20)
                    if (_allItems[i].type == "coin")
                    {
                        TitleText.text = LocalizationManager.instance.GetLocalizedValue("kXCoins", _allItems[i].amount);
                    }
                    else if (_allItems[i].type == "gem")
                    {
                        TitleText.text = LocalizationManager.instance.GetLocalizedValue("kXGems", _allItems[i].amount);
                    }
                    else if (_allItems[i].type == "item")
                    {
                        TitleText.text = LocalizationManager.instance.GetLocalizedValue("kItem" + _allItems[i].item.id) + " x " + _allItems[i].count;
                    }
                }

                //Cycle the items
                if (SlotItems[i].localPosition.y <= -250)
                {
                int backId = 0;
                // Each icon re-enters 200 above the one before it in the list, and the first icon
                // follows the last, so the spacing stays intact.
                if (i == 0)
                {
                    backId = SlotItems.Count-1;
                }
                else
                {
                    backId = i-1;
                }
                 SlotItems[i].localPosition = new Vector2(SlotItems[i].localPosition.x, SlotItems[backId].localPosition.y+200);
                 curPot = i;
                 // CurrentTurn counts only the wraps of the winning icon made at floor speed,
                 // which the stop check compares with TurnCount.
                 if (curPot == WonPot && speed == 200)
                 {
                     CurrentTurn++;
                 }
                }
            }
                 
            // The speed is clamped at exactly 200, which the equality checks above depend on.
            speed = Mathf.Max(FloatUpdate(speed, 0, 0.5f), 200);
        }

        // isDecided makes ShowReward run only once after the reel stops.
        if (!isDecided && lastMove)
        {
            lastMove = true;
            isDecided = true;
            Popup.ShowReward();
        }
    }

    
}
