/*
 * Drives the main menu scene. On first launch it grants the starting hints; on later launches it
 * decides whether the daily button is open today. It then loads the category list from Resources
 * and restores the shared music object and the sound and music icons. A progress ring fills frame
 * by frame up to the share of categories the game scene has marked done. Picking a category or the
 * daily round writes the keys that GameManager reads and loads the game scene, while the rewarded
 * video adds hints the same way it does in the game.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// 0 : Mainmenu
    /// 1 : Categories
    /// 2 : Shop
    /// </summary>
    [System.Serializable]
    public class Category
    {
        /// <summary>
        /// Text shown on the category button.
        /// </summary>
        public string name;
        /// <summary>
        /// Resource name of the category's word list, and also the PlayerPrefs key that holds 1
        /// once the category is finished.
        /// </summary>
        public string file;
        /// <summary>
        /// Sprite name looked up under CategoryIcons in Resources.
        /// </summary>
        public string icon;
    }
    /// <summary>
    /// Root of the categories JSON, holding a "categories" array.
    /// </summary>
    [System.Serializable]
    public class CategoryList
    {
        public List<Category> categories;
    }
    //Lists
    public List<Category> categories;
    //GameObjects
    public GameObject[] screens;
    public Image soundImg;
    public Image musicImg;
    public Image percentImg;
    public Sprite soundOn;
    public Sprite soundOff;
    public Sprite musicOn;
    public Sprite musicOff;
    public GameObject categoryPrefab;
    public GameObject bgMusicPrefab;
    public RectTransform contentCategories;
    public Text percentText;
    public Text hintText;
    /// <summary>
    /// Target percent of finished categories, set once by CheckPercent.
    /// </summary>
    float percentForImg;
    /// <summary>
    /// Percent shown so far; it starts at 0 and Update raises it toward the target.
    /// </summary>
    float percentFill;
    RewardBasedVideoAd rewardAd;
    bool requestReward;
    public GameObject bgMusic;
    /// <summary>
    /// DayCheck opens this button only on a new calendar day.
    /// </summary>
    public Button dailyBtn;
    //Statics
    private static OneSignal.NotificationOpened bg;

    //********************* START METHODS *************************//
    void Start()
    {
        // A missing firstTime key reads as 0, so the first launch grants START_HINT and skips
        // DayCheck, leaving the daily button as it is set in the scene.
        if (PlayerPrefs.GetInt("firstTime") == 0)
        {
            PlayerPrefs.SetInt("hint", Constants.START_HINT);
            PlayerPrefs.SetInt("firstTime", 1);
            PlayerPrefs.Save();
        } else
        {
            DayCheck();
        }

        TextAsset jsons = Resources.Load<TextAsset>("categories");

        CategoryList data = JsonUtility.FromJson<CategoryList>(jsons.text);

        categories = data.categories;
        hintText.text = "Hint : " + PlayerPrefs.GetInt("hint");
        // Reuses the music object kept from an earlier scene or creates one, then keeps it across
        // loads so music plays on into the game scene, which finds it by this name.
        bgMusic = GameObject.Find("BgMusic");
        if (bgMusic == null)
        {
            bgMusic = Instantiate(bgMusicPrefab, Vector3.zero, Quaternion.identity);
            bgMusic.name = "BgMusic";
        }
        DontDestroyOnLoad(bgMusic);
        OpenScreen(0);
        CheckPercent();
        CheckSound();
        CheckMusic();
        OneSignal.StartInit(Constants.ONESIGNAL_ID).HandleNotificationOpened(HandleNotificationOpened).EndInit();
        // With this display option, push notifications still appear while the app is in the
        // foreground.
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        RequestRewardAd();
    }

    private void DayCheck()
    {
        var st = PlayerPrefs.GetString("PlayDate");
        //No date, or one that can't be read, counts as no daily play yet
        DateTime.TryParse(st, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime oldDate);


        // Only calendar dates are compared: last played at 23:50 and now 00:10 the next day gives
        // one day, so the button opens.
        TimeSpan difference = DateTime.Now.Date.Subtract(oldDate.Date);

        //If it's a new day
        if (difference.Days >= 1)
        {
            dailyBtn.interactable = true;
            dailyBtn.transform.GetChild(0).GetComponent<Text>().text = "DAILY";
        }
        else
        {
            dailyBtn.interactable = false;
            dailyBtn.transform.GetChild(0).GetComponent<Text>().text = "DAILY - NEXT DAY";
        }
    }

    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
    }

    private void RequestRewardAd()
    {
        if (!requestReward)
        {
            // The reward video object is shared with the game scene, so the handler is added once
            // and removed in OnDestroy.
            rewardAd = RewardBasedVideoAd.Instance;
            AdRequest request = new AdRequest.Builder().Build();
            rewardAd.LoadAd(request, Constants.ADMOB_REWARDAD_ID);
            rewardAd.OnAdRewarded += HandleRewardBasedVideoRewarded;
            requestReward = true;
        }
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        PlayerPrefs.SetInt("hint", PlayerPrefs.GetInt("hint") + Constants.REWARD_HINT);
        PlayerPrefs.Save();
        hintText.text = "Hint : " + PlayerPrefs.GetInt("hint");
    }

    void OnDestroy()
    {
        RewardBasedVideoAd.Instance.OnAdRewarded -= HandleRewardBasedVideoRewarded;
    }

    //********************* UPDATE METHODS *************************//
    void Update()
    {
        // Escape quits from the main screen; from the shop it plays the hide animation and returns
        // to the main screen afterwards; from any other screen it goes straight back to the main
        // screen.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (screens[0].activeInHierarchy)
            {
                Application.Quit();
            }
            else if (screens[2].activeInHierarchy)
            {

                StartCoroutine(WaitForShopHideAnim());
                screens[2].GetComponent<Animator>().Play("ShopHide");
            }
            else
            {
                OpenScreen(0);
            }
        }
        //FILLING
        if (percentFill < percentForImg)
        {
            // Fill speed depends on frame rate: 0.5 percent per frame, so 37 percent takes 74
            // frames. The label shows a rounded value, and fillAmount expects 0 to 1.
            percentFill += 0.5f;
            percentText.text = "%" + Mathf.RoundToInt(percentFill);
            percentImg.fillAmount = percentFill / 100;
        }

    }

    //********************* OTHERS METHODS *************************//
    void OpenScreen(int screenID)
    {
        // Exactly one screen stays active; an id outside the array hides them all.
        for (int i = 0; i < screens.Length; i++)
        {
            if (i == screenID) { screens[i].SetActive(true); }
            else { screens[i].SetActive(false); }
        }
    }

    void CheckPercent()
    {
        var totalCategories = categories.Count;
        var completeCategories = 0;
        for (int i = 0; i < categories.Count; i++)
        {
            if (PlayerPrefs.GetInt(categories[i].file) == 1)
            {
                completeCategories++;
            }
        }
        // Integer division truncates: 3 of 8 finished gives 300/8 = 37.
        percentForImg = (completeCategories * 100) / totalCategories;
    }

    void CheckSound()
    {
        // Only the icon changes here; effect sounds are muted in the game scene.
        if (PlayerPrefs.GetInt("sound") == 0)
        {
            soundImg.sprite = soundOn;
        } else
        {
            soundImg.sprite = soundOff;
        }
    }

    private void CheckMusic()
    {
        if (PlayerPrefs.GetInt("music") == 0)
        {
            musicImg.sprite = musicOn;
            if (bgMusic != null) {
                bgMusic.GetComponent<AudioSource>().mute = false;
            }
        }
        else
        {
            musicImg.sprite = musicOff;
            if (bgMusic != null)
            {
                bgMusic.GetComponent<AudioSource>().mute = true;
            }
        }
    }

    //********************* ONCLICK METHODS *************************//
    public void SoundBtn()
    {
        if (PlayerPrefs.GetInt("sound") == 0)
        {
            PlayerPrefs.SetInt("sound", 1);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetInt("sound", 0);
            PlayerPrefs.Save();
        }
        CheckSound();
    }
    public void MusicBtn()
    {
        if (PlayerPrefs.GetInt("music") == 0)
        {
            PlayerPrefs.SetInt("music", 1);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetInt("music", 0);
            PlayerPrefs.Save();
        }
        CheckMusic();
    }

    public void CategoriesBtn()
    {
        OpenScreen(1);
        // Buttons are built only on the first visit; later visits reuse them.
        if (contentCategories.transform.childCount == 0)
        {
            for (int i = 0; i < categories.Count; i++)
            {
                GameObject categoryObj = Instantiate(categoryPrefab, Vector3.zero, Quaternion.identity);
                categoryObj.transform.SetParent(contentCategories, false);
                categoryObj.transform.localScale = Vector3.one;
                categoryObj.transform.GetChild(0).GetComponent<Text>().text = string.Empty + categories[i].name;
                categoryObj.transform.GetChild(1).GetComponent<Image>().sprite = Resources.Load<Sprite>("CategoryIcons/" + categories[i].icon);
                // The completed mark is shown only for categories whose key holds 1.
                if(PlayerPrefs.GetInt(categories[i].file) == 1)
                {
                    categoryObj.transform.GetChild(2).GetComponent<Image>().enabled = true;
                    categoryObj.transform.GetChild(2).GetComponent<Image>().color = Constants.COMPLETED_COLOR;
                }
                // Copies the index so each listener keeps its own value; a lambda capturing i
                // would see the loop's final value.
                int j = i;
                categoryObj.GetComponent<Button>().onClick.AddListener(() => OpenCategory(j));
                if (i == categories.Count - 1)
                {
                    // After the last button, the content height is set to one cell height plus
                    // spacing per category, so the scroll area fits them as a single column.
                    contentCategories.sizeDelta = new Vector2(contentCategories.sizeDelta.x,(contentCategories.GetComponent<GridLayoutGroup>().cellSize.y + 
                        contentCategories.GetComponent<GridLayoutGroup>().spacing.y) * categories.Count);
                }
            }
        }
    }
    //For daily challange we used -1 instead of id.
    public void OpenCategory(int id)
    {
        if(id == -1)
        {
            // The current time is stored in invariant culture so DayCheck parses it back the same
            // way; that date then locks the button until the next day.
            DateTime localDate = DateTime.Now;
            String newDate = System.Convert.ToString(localDate, CultureInfo.InvariantCulture);
            
            PlayerPrefs.SetString("currentCategory", "daily");
            PlayerPrefs.SetString("currentCategoryName", "Daily");
            PlayerPrefs.SetString("PlayDate", newDate);
            PlayerPrefs.Save();
        }
        else
        {
            // The file name becomes the category key that GameManager loads.
            PlayerPrefs.SetString("currentCategory", categories[id].file);
            PlayerPrefs.SetString("currentCategoryName", categories[id].name);
            PlayerPrefs.Save();
        }
        SceneManager.LoadScene("Game");
    }

    public void ShopBtn()
    {
        OpenScreen(2);
        screens[2].GetComponent<Animator>().Play("ShopShow");
    }

    public void ShopBuyBtn(int id)
    {
        Debug.Log(id);
    }

    public void ShopExitBtn()
    {
        // The hide animation starts now, and the switch to the main screen waits 0.5 seconds so
        // the animation can finish.
        StartCoroutine(WaitForShopHideAnim());
        screens[2].GetComponent<Animator>().Play("ShopHide");
    }

    IEnumerator WaitForShopHideAnim()
    {
        yield return new WaitForSeconds(0.5f);
        OpenScreen(0);
    }

    public void WatchBtn()
    {
        if (rewardAd != null && rewardAd.IsLoaded())
        {
            // The next video is requested right after showing one, so the button works again once
            // it has loaded.
            rewardAd.Show();
            rewardAd.LoadAd(new AdRequest.Builder().Build(), Constants.ADMOB_REWARDAD_ID);
        }
    }

    public void MoreGamesBtn()
    {
        Application.OpenURL(Constants.MORE_GAMES_URL);
    }

    public void FacebookBtn()
    {
        Application.OpenURL(Constants.FACEBOOK_URL);
    }

}
