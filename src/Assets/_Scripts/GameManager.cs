/*
 * Runs one round of the word-unscramble game for the category the menu stored in PlayerPrefs.
 * Start loads that category's word list from Resources, restores the saved position and calls
 * GetNewWord, which spawns shuffled letter tiles and a matching row of empty answer slots. Entered
 * letters build createdWord through UpdateCreatedWord, and CheckCreatedWord compares it with
 * currentWord. WaitForAnimation then moves statu between Anim and Ready and either advances to the
 * next word or opens the completed screen. Hints, sound and music flags, the daily counter, saved
 * positions and completion marks all live in PlayerPrefs and are shared with the menu scene.
 */
using GoogleMobileAds.Api;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Matches one entry of the JSON word list; JsonUtility fills it only because the class is
    /// Serializable and its field is public.
    /// </summary>
    [System.Serializable]
    public class Word
    {
        public string word;
    }
    /// <summary>
    /// Root object of a category's JSON, which must hold a "words" array of Word entries.
    /// </summary>
    [System.Serializable]
    public class WordList
    {
        public List<Word> words;
    }

    /// <summary>
    /// Anim blocks hints while a tile animation plays, Ready allows them, and Completed is set once
    /// the last word is solved; None only lasts until the first spawn animation ends.
    /// </summary>
    public enum Statu
    {
        None,
        Anim,
        Ready,
        Completed
    }
    /// <summary>
    /// GameState
    /// Anim states
    /// Ready states
    /// Win states
    /// </summary>
    public Statu statu;
    /// <summary>
    /// The category's words in play; in daily mode Start cuts this down to a single entry.
    /// </summary>
    public List<Word> words;
    public List<GameObject> allLetters;
    /// <summary>
    /// Answer slots, one per letter, in word order; HintBtn and UpdateCreatedWord address them by a
    /// letter's index in currentWord, not by tile order.
    /// </summary>
    public List<GameObject> allSelectedLetters;
    public string currentWord;
    /// <summary>
    /// Letters entered so far; CheckCreatedWord needs an exact, order-sensitive match with
    /// currentWord.
    /// </summary>
    public string createdWord;
    //Transforms
    public Transform letterPlace;
    public Transform createdWordPlace;
    //GameObjects
    public GameObject letterPrefab;
    public GameObject selectedLetterPrefab;
    /// <summary>
    /// Index 0 is the pause screen and index 1 the completed screen, as OpenScreen uses them.
    /// </summary>
    public GameObject[] screens;
    public Text totalWordText;
    public Text hintText;
    public Text completedText;
    public bool paused;
    public bool completed;

    public Image soundImg;
    public Image musicImg;
    public Sprite soundOn;
    public Sprite soundOff;
    public Sprite musicOn;
    public Sprite musicOff;
    public GameObject bgMusic;
    //Ints
    int wordCount;
    /// <summary>
    /// Last index of the full list, taken before daily filtering, and later used to cap the stored
    /// daily counter.
    /// </summary>
    int tempWordCount;
    //Sounds
    public AudioClip completedSound;
    public AudioClip wrongSound;
    //Booleans
    bool requestReward;
    private bool waitForHint;
    //AdRequests
    InterstitialAd interstitialAd;
    RewardBasedVideoAd rewardAd;

    //********************* START METHODS *************************//
    void Start()
    {
        // The key written by the menu names both the Resources text asset and the PlayerPrefs keys
        // for progress and completion.
        string currentCategory = PlayerPrefs.GetString("currentCategory");
        TextAsset jsons = Resources.Load<TextAsset>(currentCategory);

        WordList data = JsonUtility.FromJson<WordList>(jsons.text);
        // Read here because the daily filter below shrinks the list.
        tempWordCount = data.words.Count - 1;

        words = data.words;
        
        if(currentCategory == "daily")
        {
            wordCount = -1;
            // Keeps only the entry at the stored daily index, so the round has one word, and
            // wordCount -1 leads straight to it.
            words.RemoveAll(x => x != words[PlayerPrefs.GetInt("dailyCount")]);
        }
        else
        {
            // A stored 0, or a value at or past the last index, starts from the beginning.
            // Otherwise the stored value is the index of the word the player left on, and
            // subtracting one lets GetNewWord's increment land on it: stored 3 gives wordCount 2,
            // then word index 3 shown as "4/N".
            if (PlayerPrefs.GetInt(currentCategory + "lastWord") == 0 || PlayerPrefs.GetInt(currentCategory + "lastWord") >= words.Count - 1)
            {
                wordCount = -1;
            }
            else
            {
                wordCount = PlayerPrefs.GetInt(currentCategory + "lastWord") - 1;
            }
        }
        allLetters = new List<GameObject>();
        allSelectedLetters = new List<GameObject>();
        statu = Statu.None;
        hintText.text = "Hint (" + PlayerPrefs.GetInt("hint") + ")";
        requestReward = false;

        // The music object is created in the menu scene; when found, it is kept across the next
        // scene load. It can be null here, which CheckMusic allows for.
        bgMusic = GameObject.Find("BgMusic");
        if (bgMusic != null)
        {
            bgMusic.name = "BgMusic";
            DontDestroyOnLoad(bgMusic);
        }
        // GetNewWord depends on the lists created above and on the restored wordCount.
        GetNewWord();
        CheckSound();
        CheckMusic();
        RequestInterstitialAd();
        RequestRewardAd();
    }

    private void RequestInterstitialAd()
    {
        interstitialAd = new InterstitialAd(Constants.ADMOB_INTERSTITIAL_ID);
        AdRequest request = new AdRequest.Builder().Build();
        interstitialAd.LoadAd(request);
        StartCoroutine(ShowInterstitialAd());
    }

    private IEnumerator ShowInterstitialAd()
    {
        // After the delay the ad is shown only if it finished loading, and showing it starts a new
        // load and a new timer. Ads therefore repeat once per delay as long as each load completes
        // in time; if one isn't ready, the chain stops.
        yield return new WaitForSeconds(Constants.INTERSTITIAL_SHOW_DELAY);
        if (interstitialAd != null && interstitialAd.IsLoaded())
        {
            interstitialAd.Show();
            RequestInterstitialAd();
        }
    }

    private void RequestRewardAd()
    {
        if (!requestReward)
        {
            // The reward video object is one shared instance, so the handler is added once here
            // and removed in OnDestroy; without that, a destroyed scene object's handler would
            // still be called.
            rewardAd = RewardBasedVideoAd.Instance;
            AdRequest request = new AdRequest.Builder().Build();
            rewardAd.LoadAd(request, Constants.ADMOB_REWARDAD_ID);
            rewardAd.OnAdRewarded += HandleRewardBasedVideoRewarded;
            requestReward = true;
        }
    }

    public void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        // Adds REWARD_HINT to the stored hint count, saves right away and refreshes the label.
        PlayerPrefs.SetInt("hint", PlayerPrefs.GetInt("hint") + Constants.REWARD_HINT);
        PlayerPrefs.Save();
        hintText.text = "Hint (" + PlayerPrefs.GetInt("hint") + ")";
    }

    void OnDestroy()
    {
        RewardBasedVideoAd.Instance.OnAdRewarded -= HandleRewardBasedVideoRewarded;
    }


    //********************* UPDATE METHODS *************************//
    void Update()
    {
        // Escape opens the pause screen only during play; while paused or after completion it does
        // nothing.
        if (Input.GetKeyDown(KeyCode.Escape) && paused == false && completed == false)
        {
            paused = true;
            OpenScreen(0);
        }
    }
    //********************* CHECKER METHODS *************************//
    void CheckSound()
    {
        // A stored 0, which is also what a missing key reads as, means sound on; the flag mutes or
        // unmutes this object's AudioSource, which plays the effect clips.
        if (PlayerPrefs.GetInt("sound") == 0)
        {
            soundImg.sprite = soundOn;
            gameObject.GetComponent<AudioSource>().mute = false;
        }
        else
        {
            soundImg.sprite = soundOff;
            gameObject.GetComponent<AudioSource>().mute = true;
        }
    }
    private void CheckMusic()
    {
        // The same 0-means-on rule applies to music; the icon changes even when there is no music
        // object to mute.
        if (PlayerPrefs.GetInt("music") == 0)
        {
            musicImg.sprite = musicOn;
            if(bgMusic != null) { 
                bgMusic.GetComponent<AudioSource>().mute = false;
            }
        }
        else
        {
            musicImg.sprite = musicOff;
            if(bgMusic != null) {
                bgMusic.GetComponent<AudioSource>().mute = true;
            }
        }
    }

    /// <summary>
    /// Fisher–Yates shuffle: n walks down from the end and each position is swapped with a random
    /// index in 0..n. For "CAT", n=2 swaps index 2 with one of 0–2, then n=1 swaps index 1 with 0
    /// or 1. A new System.Random is created on each call, and strings of length 0 or 1 come back
    /// unchanged.
    /// </summary>
    public string Shuffle(string str)
    {
        char[] array = str.ToCharArray();
        System.Random rng = new System.Random();
        int n = array.Length;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            char value = array[k];
            array[k] = array[n];
            array[n] = value;
        }
        return new string(array);
    }

    /// <summary>
    /// getLetterID -1 means "redraw every slot" after appending getLetter, which is empty in every
    /// call in this class; any other value writes getLetter into that slot index and appends it to
    /// createdWord.
    /// </summary>
    public void UpdateCreatedWord(string getLetter, int getLetterID)
    {
        if (getLetterID == -1)
        {
            createdWord = createdWord + getLetter;
            for (int i = 0; i < allSelectedLetters.Count; i++)
            {
                // A slot keeps its prefab-derived name until HintBtn renames it to its revealed
                // letter, so renamed slots show their hint again while all others are blanked.
                if (!allSelectedLetters[i].name.StartsWith("SelectedLetter"))
                {
                    allSelectedLetters[i].transform.GetChild(1).GetComponent<Text>().text = allSelectedLetters[i].name;

                }
                else
                {
                    allSelectedLetters[i].transform.GetChild(1).GetComponent<Text>().text = string.Empty;
                }
            }
        }
        else
        {
            createdWord = createdWord + getLetter;
            allSelectedLetters[getLetterID].transform.GetChild(1).GetComponent<Text>().text = getLetter;

        }
    }

    //********************* OTHERS METHODS *************************// 

    public void GetNewWord()
    {
        // The counter is 1-based: wordCount 0 of 10 words reads "1/10".
        wordCount++;
        totalWordText.text = (wordCount + 1) + "/" + words.Count;
        if (letterPlace.childCount > 0)
        {
            // Destroy takes effect at the end of the frame, so childCount and the indexes stay
            // stable while this loop runs.
            for (int i = 0; i < letterPlace.childCount; i++)
            {
                Destroy(letterPlace.GetChild(i).gameObject);
            }
        }

        if (createdWordPlace.childCount > 0)
        {
            for (int i = 0; i < createdWordPlace.childCount; i++)
            {
                Destroy(createdWordPlace.GetChild(i).gameObject);
            }
        }

        // An index past the end would throw; WaitForAnimation calls this only while more words
        // remain.
        currentWord = words[wordCount].word;
        var letter = Shuffle(currentWord);
        char[] newLetter = letter.ToCharArray();
        // Words of five or more letters set the grid's constraint count to 3; shorter words use 2.
        if(newLetter.Length >= 5)
        {
            letterPlace.GetComponent<GridLayoutGroup>().constraintCount = 3;
        }
        else
        {
            letterPlace.GetComponent<GridLayoutGroup>().constraintCount = 2;
        }
        for (int i = 0; i < newLetter.Length; i++)
        {
            //LetterSpawner
            GameObject letterObj = Instantiate(letterPrefab, Vector2.zero, Quaternion.identity);
            letterObj.name = newLetter[i].ToString();
            letterObj.transform.SetParent(letterPlace, false);
            letterObj.transform.localScale = Vector3.one;
            letterObj.transform.GetChild(0).GetComponent<Text>().text = string.Empty + newLetter[i];
            letterObj.GetComponent<Image>().color = Constants.LETTER_NORMAL_COLOR;
            letterObj.GetComponent<Animator>().Play("LetterSpawn");
            // Tiles are added in shuffled order, each labelled with its letter, given the normal
            // color and started on the spawn animation.
            allLetters.Add(letterObj);

            //SelectedSpawner
            GameObject selectedLetterObj = Instantiate(selectedLetterPrefab, Vector2.zero, Quaternion.identity);
            selectedLetterObj.transform.SetParent(createdWordPlace, false);
            selectedLetterObj.transform.localScale = Vector3.one;
            // Slots are created in the same loop, so there is exactly one per letter, and each
            // starts blank.
            allSelectedLetters.Add(selectedLetterObj);
        }
        // Keeps statu at Anim while the spawn animation plays, then sets it to Ready.
        StartCoroutine(WaitForAnimation("Spawn"));
    }

    public void CheckCreatedWord()
    {
        if(createdWord == currentWord)
        {
            for (int i = 0; i < allLetters.Count; i++)
            {
                allLetters[i].GetComponent<Animator>().Play("LetterCorrect");
            }
            StartCoroutine(WaitForAnimation("Correct"));
        }
        else
        {
            // On a miss the entry is cleared and the slots are redrawn, keeping only hinted
            // letters; the tiles go back to the normal color and play the wrong animation.
            createdWord = string.Empty;
            UpdateCreatedWord(string.Empty, -1);
            for (int i = 0; i < allLetters.Count; i++)
            {
                allLetters[i].GetComponent<Image>().color = Constants.LETTER_NORMAL_COLOR;
                allLetters[i].GetComponent<Animator>().Play("LetterWrong");
            }
            StartCoroutine(WaitForAnimation("Wrong"));
        }
    }

    IEnumerator WaitForAnimation(string animName)
    {
        // For 0.4 seconds statu is Anim, which blocks HintBtn; after that, animName selects what
        // to do next.
        statu = Statu.Anim;
        yield return new WaitForSeconds(0.4f);
        if (animName == "Spawn")
        {
            statu = Statu.Ready;
        }
        else if (animName == "Correct")
        {
            // More words remain. The lists are cleared here because GetNewWord only destroys the
            // old objects and appends new ones.
            if(wordCount < words.Count - 1)
            {
                allLetters.Clear();
                allSelectedLetters.Clear();
                createdWord = string.Empty;
                UpdateCreatedWord(createdWord, -1);
                GetNewWord();
            }
            else
            {

                GetComponent<AudioSource>().PlayOneShot(completedSound);
                createdWord = string.Empty;
                UpdateCreatedWord(createdWord, -1);
                statu = Statu.Completed;
                completed = true;
                OpenScreen(1);
                completedText.text = "Congrats!\n you earn " + Constants.DAILY_HINT + " hint";
                // A daily win raises the stored daily index and grants DAILY_HINT only while the
                // index is below the last one, so the counter stops at the final word. Any other
                // category stores 1 under its key, which the menu reads as finished.
                if(PlayerPrefs.GetString("currentCategory") == "daily")
                {
                    if(PlayerPrefs.GetInt("dailyCount") < tempWordCount) { 
                        PlayerPrefs.SetInt("dailyCount", PlayerPrefs.GetInt("dailyCount") + 1);
                        PlayerPrefs.SetInt("hint", PlayerPrefs.GetInt("hint") + Constants.DAILY_HINT);
                        PlayerPrefs.Save();
                        hintText.text = "Hint (" + PlayerPrefs.GetInt("hint") + ")";
                    }
                }
                else
                {
                    PlayerPrefs.SetInt(PlayerPrefs.GetString("currentCategory"), 1);
                    PlayerPrefs.Save();
                }
            }
        }
        else if (animName == "Wrong")
        {
            GetComponent<AudioSource>().PlayOneShot(wrongSound);
            statu = Statu.Ready;
            createdWord = string.Empty;
            UpdateCreatedWord(createdWord, -1);
        }
    }

    void OpenScreen(int id)
    {
        // -1 hides the pause screen, 0 shows it and 1 shows the completed screen; any other value
        // does nothing.
        if(id == -1)
        {
            screens[0].GetComponent<Animator>().Play("PausedHide");
        }
        if (id == 0)
        {
            screens[0].GetComponent<Animator>().Play("PausedShow");
        }
        else if (id == 1)
        {
            screens[1].GetComponent<Animator>().Play("CompletedShow");
        }
    }
    //********************* ONCLICK METHODS *************************// 
    public void SoundBtn()
    {
        // Switches the stored flag between 0 and 1, saves it, then applies it.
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

    public void HintBtn()
    {
        // A hint needs play to be Ready, unpaused and not completed, at least one stored hint and
        // at least one blank slot; waitForHint blocks a second entry while one is being placed.
        if(statu == Statu.Ready && PlayerPrefs.GetInt("hint") > 0 && paused == false && completed == false && checkLettersEmpty() && !waitForHint)
        {
            waitForHint = true;
            PlayerPrefs.SetInt("hint", PlayerPrefs.GetInt("hint") - 1);
            PlayerPrefs.Save();
            hintText.text = "Hint (" + PlayerPrefs.GetInt("hint") + ")";
            char[] lettersForHint = currentWord.ToCharArray();
            // Random positions are drawn until one slot isn't already showing its correct letter.
            // A blank slot always qualifies, and the check above ensures one exists, so the loop
            // ends. Renaming the slot to its letter makes later redraws keep it.
            int randomLetter = Random.Range(0, lettersForHint.Length);
            while (!checkLettersForHint(lettersForHint[randomLetter].ToString(), randomLetter))
            {
                randomLetter = Random.Range(0, lettersForHint.Length);
            }
            allSelectedLetters[randomLetter].transform.name = lettersForHint[randomLetter].ToString();
            allSelectedLetters[randomLetter].transform.GetChild(1).GetComponent<Text>().text = lettersForHint[randomLetter].ToString();
            waitForHint = false;
        }     
    }

    private bool checkLettersForHint(string getChar, int getRandomLetter)
    {
        // Returns false when the slot already shows the given letter, so the hint loop draws
        // again.
        if(allSelectedLetters[getRandomLetter].transform.GetChild(1).GetComponent<Text>().text == getChar)
        {
            return false;
        }
        return true;
    }

    private bool checkLettersEmpty()
    {
        // True as soon as any answer slot is blank; false when every slot is filled or there are
        // no slots.
        for (int i = 0; i < allSelectedLetters.Count; i++)
        {
            if(allSelectedLetters[i].transform.GetChild(1).GetComponent<Text>().text == string.Empty)
            {
                return true;
            }
        }
        return false;
    }

    public void PauseBtn()
    {
        if(paused == false && completed == false)
        {
            paused = true;
            OpenScreen(0);
            // Child 2 of the pause screen tells how many hints one video gives.
            screens[0].transform.GetChild(2).GetComponent<Text>().text = "Watch a video " + Constants.REWARD_HINT + " hint";
        }
    }
    public void WatchBtn()
    {
        if(rewardAd != null && rewardAd.IsLoaded())
        {
            rewardAd.Show();
            // The next video is requested right after showing one, so the button works again once
            // it has loaded.
            rewardAd.LoadAd(new AdRequest.Builder().Build(), Constants.ADMOB_REWARDAD_ID);
        }
    }
    public void ContinueBtn()
    {
        paused = false;
        OpenScreen(-1);
    }
    public void MenuBtn()
    {
        // Progress is saved only when leaving from the pause screen and not on the last word. The
        // stored value is the current index, which Start turns back into that same word; leaving
        // after completion saves nothing.
        if (paused == true)
        {
            if(wordCount < words.Count - 1)
            {
                var currentCategory = PlayerPrefs.GetString("currentCategory");
                PlayerPrefs.SetInt(currentCategory + "lastWord", wordCount);
                PlayerPrefs.Save();
            }
        }
        SceneManager.LoadScene("Menu");
    }
}
