/*
 * Plays whole sessions through Player.Run with scripted commands and checks the printed
 * transcript. Each instance points PLAYER_PREFS at a new temp file, and SavePrefs can seed that
 * file before a run. Play captures everything Run prints, and Screen and Last cut single screens
 * out of it at the screen markers. Because Console output, the environment variable and Engine are
 * shared by the whole process, parallel test runs are turned off for the assembly.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//One test for each thing the game offers, through the player's scenes, tapping as a person would; each starts from empty prefs.
public class PlayTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own path; the file exists
    /// only once something writes it.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

    public PlayTests()
    {
        // Set for the whole process, which is one more reason the tests can't run in parallel.
        Environment.SetEnvironmentVariable("PLAYER_PREFS", prefs);
    }

    static string Play(params string[] commands)
    {
        StringWriter output = new StringWriter();
        // Everything Run prints goes into the writer, push and ad logs included, not just the
        // screens.
        Console.SetOut(output);
        // The commands are joined by newlines, and the reader returns null after the last one,
        // which ends Run without a quit command.
        Player.Run(new StringReader(string.Join("\n", commands)));
        return output.ToString();
    }

    //The screen printed after the given command (0: the start).
    static string Screen(string output, int command)
    {
        // Part 0 is whatever was printed before the first screen, so screen k is part k+1; cutting
        // at the next echoed command drops it along with all logs printed after it.
        return output.Split("--- screen ---")[command + 1].Split("\n> ")[0];
    }

    static string Last(string output)
    {
        // With 3 commands there are 4 screens and 5 parts, so the last screen is index 5 - 2 = 3.
        return Screen(output, output.Split("--- screen ---").Length - 2);
    }

    void SavePrefs(string json)
    {
        File.WriteAllText(prefs, json);
    }

    static string DaysAgo(int days)
    {
        // Written with the invariant culture, so the stored date has the same form whatever
        // culture the test machine uses.
        return Convert.ToString(DateTime.Now.AddDays(-days), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// "Animals" matches the category button through the Text of its Name child.
    /// </summary>
    static readonly string[] Animals = { "tap Categories", "tap Animals" };
    /// <summary>
    /// Taps the three words of the category in order: CAT, DOG, FISH.
    /// </summary>
    static readonly string[] AllAnimals = { "tap Categories", "tap Animals", "tap C", "tap A", "tap T", "tap D", "tap O", "tap G", "tap F", "tap I", "tap S", "tap H" };

    //********************* MENU SCENE *************************//
    [Fact]
    public void FirstLaunchGivesStartHintsAndLaterLaunchKeepsThem()
    {
        string first = Play("tap Categories", "tap Animals", "tap Hint", "tap Menu");
        Assert.Contains("Push: OneSignal started for " + Constants.ONESIGNAL_ID, first);
        // On the first launch the start screen shows 5 hints.
        Assert.Contains("HintText: \"Hint : 5\"", Screen(first, 0));
        // Coming back from the game must leave exactly one music object, not a second copy.
        Assert.Single(Regex.Matches(Last(first), "BgMusic"));
        // A run with no commands reads the prefs left by the first run: one hint was used, so 4
        // remain.
        Assert.Contains("HintText: \"Hint : 4\"", Last(Play()));
    }

    [Fact]
    public void DailyButtonOpensADayAfterTheLastDailyPlay()
    {
        // A daily play dated yesterday leaves the daily button pressable.
        SavePrefs("{\"firstTime\":\"1\",\"PlayDate\":\"" + DaysAgo(1) + "\"}");
        Assert.Contains("Daily: button\n    Text: \"DAILY\"", Play());
        SavePrefs("{\"firstTime\":\"1\",\"PlayDate\":\"" + DaysAgo(0) + "\"}");
        // A daily play dated today disables it, and tapping it does nothing.
        Assert.Contains("Daily: button, can't press\n    Text: \"DAILY - NEXT DAY\"", Play("tap Daily"));
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A date saved under en-US must still read as today under de-DE, so the button stays
        // disabled.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        Play("tap Daily");
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Assert.Contains("DAILY - NEXT DAY", Play());
        CultureInfo.CurrentCulture = culture;
    }

    [Fact]
    public void CompletionFillsToTheShareOfCompletedCategories()
    {
        SavePrefs("{\"firstTime\":\"1\",\"animals\":\"1\"}");
        // One completed category out of three fills the bar to 1/3, printed as 0.33 and %33.
        Assert.Contains("Percent: image #FFFFFF fill 0.33\n    PercentText: \"%33\"", Play("wait 3"));
    }

    [Fact]
    public void SoundAndMusicSwitchesAreSavedAndMuteTheMusic()
    {
        string output = Play("tap Sound", "tap Music");
        Assert.Contains("Sound: image soundOff", Last(output));
        Assert.Contains("Music: image musicOff", Last(output));
        Assert.Contains("BgMusic: audio muted", Last(output));
        // The second run starts with the saved switches: sound off and music muted on screen 0;
        // turning music back on unmutes it.
        output = Play("tap Music");
        Assert.Contains("Sound: image soundOff", Screen(output, 0));
        Assert.Contains("BgMusic: audio muted", Screen(output, 0));
        Assert.Contains("BgMusic: audio\n", Last(output));
    }

    [Fact]
    public void CategoriesScreenListsEachCategoryWithIconAndCompletedMark()
    {
        SavePrefs("{\"firstTime\":\"1\",\"colors\":\"1\"}");
        // Opening the screen twice must still list three categories, not six.
        string screen = Last(Play("tap Categories", "back", "tap Categories"));
        Assert.Equal(3, Regex.Matches(screen, "Category\\(Clone\\): button").Count);
        // Animals is not completed, so its mark stays disabled and prints bare.
        Assert.Contains("Name: \"Animals\"\n      Icon: image animals #FFFFFF\n      Mark\n", screen);
        Assert.Contains("Name: \"Colors\"\n      Icon: image colors #FFFFFF\n      Mark: image #33CC33\n", screen);
        Assert.Single(Regex.Matches(screen, "Mark: image"));
    }

    [Fact]
    public void OpeningACategoryOrTheDailyWordStartsTheGame()
    {
        // Colors starts at its first word of three, which contains an E.
        string screen = Last(Play("tap Categories", "tap Colors"));
        Assert.Contains("TotalWord: \"1/3\"", screen);
        Assert.Contains("  E: image #FFFFFF, button", screen);
        screen = Last(Play("tap Daily"));
        Assert.Contains("TotalWord: \"1/1\"", screen);
        Assert.Contains("  U: image #FFFFFF, button", screen);
        // Playing the daily word saves today's date, so the next launch disables the button.
        Assert.Contains("DAILY - NEXT DAY", Play());
    }

    [Fact]
    public void ShopOpensLogsPurchasesAndHides()
    {
        // "Buy 2" taps the second Buy button, whose id is 1, and screen 1 is the one printed right
        // after the shop opens.
        string output = Play("tap Shop", "tap Buy 2", "tap Exit");
        Assert.Contains("ShopScreen: anim ShopShow", Screen(output, 1));
        Assert.Contains("Log: 1", output);
        Assert.Contains("MainScreen", Last(output));
        Assert.DoesNotContain("ShopScreen", Last(output));
    }

    [Fact]
    public void BackKeyLeavesCategoriesAndShopAndQuitsFromTheMainScreen()
    {
        Assert.Contains("MainScreen", Last(Play("tap Categories", "back")));
        Assert.DoesNotContain("ShopScreen", Last(Play("tap Shop", "back")));
        string output = Play("back", "tap Shop");
        // Back on the main screen quits, and Run stops before it reads the next command, so that
        // command is never echoed.
        Assert.Contains("Quit", output);
        Assert.DoesNotContain("> tap Shop", output);
    }

    [Fact]
    public void WatchingAVideoInTheMenuGivesRewardHints()
    {
        string output = Play("tap Shop", "tap Watch", "tap Watch", "tap Exit");
        Assert.Equal(2, Regex.Matches(output, "Ad: reward video").Count);
        // Two videos add 3 hints each to the starting 5: 5 + 2 × 3 = 11.
        Assert.Contains("HintText: \"Hint : 11\"", Last(output));
    }

    [Fact]
    public void MoreGamesAndFacebookOpenTheirAddresses()
    {
        string output = Play("tap MoreGames", "tap Facebook");
        Assert.Contains("Open URL: " + Constants.MORE_GAMES_URL, output);
        Assert.Contains("Open URL: " + Constants.FACEBOOK_URL, output);
    }

    //********************* GAME SCENE *************************//
    [Fact]
    public void GameStartsAtTheSavedWordWithShuffledLettersAndEmptySlots()
    {
        string screen = Last(Play(Animals));
        Assert.Contains("TotalWord: \"1/3\"", screen);
        Assert.Contains("Hint: button\n    Text: \"Hint (5)\"", screen);
        // The three letters of CAT are shown as buttons, with three empty slots.
        Assert.Equal(3, Regex.Matches(screen, "  [CAT]: image #FFFFFF, button").Count);
        Assert.Equal(3, Regex.Matches(screen, "SelectedLetter\\(Clone\\)\n    Slot: image #FFFFFF\n    Text: \"\"").Count);
        SavePrefs("{\"firstTime\":\"1\",\"animalslastWord\":\"1\"}");
        // A saved index of 1 opens the second word.
        Assert.Contains("TotalWord: \"2/3\"", Last(Play(Animals)));
        SavePrefs("{\"firstTime\":\"1\",\"animalslastWord\":\"2\"}");
        // A saved index of 2 is expected to show 1/3 again.
        Assert.Contains("TotalWord: \"1/3\"", Last(Play(Animals)));
        //The game scene loaded with no BgMusic kept from the menu
        GameObject.Destroy(GameObject.Find("BgMusic"));
        SceneManager.LoadScene("Game");
        Engine.Frame(1);
        Engine.Frame(1);
        Assert.Equal("CAT", GameObject.Find("GameManager").GetComponent<GameManager>().currentWord);
    }

    [Fact]
    public void TappedLettersSpellTheWordAndAWrongWordStartsOver()
    {
        // Tapping T, A, C spells a wrong word; then C, A, T spells CAT.
        string output = Play("tap Categories", "tap Animals", "tap T", "tap A", "tap C", "tap C", "tap C", "tap A", "tap T");
        // Screen 3 follows the first tap: the chosen letter is dimmed to 0.6, printed #999999.
        Assert.Contains("  T: image #999999", Screen(output, 3));
        Assert.Contains("Sound: wrong", output);
        // Screen 5 follows the third wrong letter: all letters are back at full color and all
        // slots empty.
        Assert.Equal(3, Regex.Matches(Screen(output, 5), "  [CAT]: image #FFFFFF").Count);
        Assert.Equal(3, Regex.Matches(Screen(output, 5), "    Text: \"\"").Count);
        // Screen 7 follows C and A: two slots are filled and the third is still empty.
        Assert.Contains("    Text: \"C\"\n  SelectedLetter(Clone)\n    Slot: image #FFFFFF\n    Text: \"\"", Screen(output, 7));
        Assert.Contains("TotalWord: \"2/3\"", Last(output));
    }

    [Fact]
    public void FinishingACategoryOrTheDailyWordCompletesIt()
    {
        // Screens 3 to 12 follow the ten letters, so screen 12 follows the last letter of FISH;
        // screen 14 follows the wait after going back to the menu.
        string output = Play(AllAnimals.Concat(new[] { "tap Menu", "wait 3", "tap Categories" }).ToArray());
        Assert.Contains("Sound: completed", output);
        Assert.Contains("Completed: anim CompletedShow\n  CompletedText: \"Congrats!", Screen(output, 12));
        Assert.Contains("PercentText: \"%33\"", Screen(output, 14));
        Assert.Contains("Mark: image #33CC33", Last(output));
        output = Play("tap Daily", "tap S", "tap U", "tap N");
        // Finishing the daily word gives 7 hints, up from the starting 5.
        Assert.Contains("Text: \"Hint (7)\"", Last(output));
        Dictionary<string, string> saved = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(prefs));
        // Moving the saved daily date back by one day unlocks the next daily word, which has four
        // letters.
        saved["PlayDate"] = DaysAgo(1);
        SavePrefs(JsonSerializer.Serialize(saved));
        Assert.Equal(4, Regex.Matches(Last(Play("tap Daily")), "  [STAR]: image #FFFFFF, button").Count);
    }

    [Fact]
    public void HintShowsOneLetterUnlessNoHintPausedOrNoSlotEmpty()
    {
        string output = Play("tap Categories", "tap Animals", "tap Hint");
        Assert.Contains("Text: \"Hint (4)\"", Last(output));
        // The hinted letter is one of C, A or T and fills a slot, shown as the slot's text.
        Assert.Matches("\n  ([CAT])\n    Slot: image #FFFFFF\n    Text: \"\\1\"", Last(output));
        SavePrefs("{}");
        // With empty prefs the hints start at 5; CAT has three slots, so the fourth tap finds none
        // empty and only three hints are used: 5 - 3 = 2.
        Assert.Contains("Text: \"Hint (2)\"", Last(Play("tap Categories", "tap Animals", "tap Hint", "tap Hint", "tap Hint", "tap Hint")));
        SavePrefs("{}");
        // A hint tapped while paused changes nothing.
        Assert.Contains("Text: \"Hint (5)\"", Last(Play("tap Categories", "tap Animals", "tap Pause", "tap Hint")));
        SavePrefs("{\"firstTime\":\"1\",\"hint\":\"0\"}");
        // With no hints left, no letter lands in a slot.
        Assert.DoesNotMatch("\n  [CAT]\n", Last(Play("tap Categories", "tap Animals", "tap Hint")));
    }

    [Fact]
    public void PauseByButtonOrBackKeyAndMenuKeepsTheWord()
    {
        string output = Play("tap Categories", "tap Animals", "tap Pause", "tap Continue", "back", "tap C", "tap A", "tap T", "tap Menu", "tap Categories", "tap Animals");
        // Screen 3 follows Pause, screen 4 Continue and screen 5 the back key.
        Assert.Contains("Paused: anim PausedShow", Screen(output, 3));
        Assert.Contains("Watch: \"Watch a video 3 hint\"", Screen(output, 3));
        Assert.Contains("Paused: anim PausedHide", Screen(output, 4));
        Assert.Contains("Paused: anim PausedShow", Screen(output, 5));
        Assert.Contains("MainScreen", Screen(output, 9));
        // Reopening Animals after going to the menu shows the second word, so the progress is
        // kept.
        Assert.Contains("TotalWord: \"2/3\"", Last(output));
    }

    [Fact]
    public void SoundAndMusicSwitchesInTheGame()
    {
        string screen = Last(Play("tap Categories", "tap Animals", "tap Sound", "tap Music"));
        // In the game, sound mutes the game's own audio and music mutes the music object kept from
        // the menu.
        Assert.Contains("GameManager: audio muted", screen);
        Assert.Contains("Sound: image soundOff", screen);
        Assert.Contains("BgMusic: audio muted", screen);
        Assert.Contains("Music: image musicOff", screen);
    }

    [Fact]
    public void VideoInThePauseScreenRewardsOnceAfterSceneLoads()
    {
        string output = Play("tap Categories", "tap Animals", "tap Menu", "tap Categories", "tap Animals", "tap Pause", "tap Watch");
        Assert.Single(Regex.Matches(output, "Ad: reward video"));
        // After reopening the game, one video gives exactly one reward: 5 + 3 = 8.
        Assert.Contains("Text: \"Hint (8)\"", Last(output));
    }

    [Fact]
    public void InterstitialShowsAfterEachDelay()
    {
        // Every command also runs one settle second, so the timing is approximate: no interstitial
        // may appear before the three-second wait, and two must appear in all.
        string output = Play("tap Categories", "tap Animals", "wait " + (Constants.INTERSTITIAL_SHOW_DELAY - 3), "wait 3", "wait " + Constants.INTERSTITIAL_SHOW_DELAY);
        Assert.DoesNotContain("Ad: interstitial", output.Split("> wait 3")[0]);
        Assert.Equal(2, Regex.Matches(output, "Ad: interstitial").Count);
    }
}
