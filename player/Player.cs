// The player: the host's part, standing in for the Unity player. It creates what the scenes "Menu" and "Game"
// hold, runs the frames, and turns typed commands into taps, the back key and waiting, printing the screen after each.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Holds no state of its own: everything it builds, reads or prints lives in Engine's world, scene
/// table, key list and quit flag.
/// </summary>
public static class Player
{
    /// <summary>
    /// Fixed time step given to every Engine.Frame call; one second of waiting runs Math.Round(1 /
    /// (1/60)) = 60 frames.
    /// </summary>
    const float FRAME = 1f / 60f;
    /// <summary>
    /// Seconds run after every input line, blank or unknown lines included, so the game can act on
    /// a tap or key before the screen is printed.
    /// </summary>
    const float SETTLE = 1f;

    //********************* START METHODS *************************//
    public static void Main()
    {
        // Reads commands from the console until end of input, quit, or the game setting
        // Engine.quit.
        Run(Console.In);
    }

    public static void Run(TextReader input)
    {
        // Engine is reset before the scenes are registered and loaded, so every Run begins from
        // that reset state; the tests call Run many times in one process.
        Engine.Reset();
        Engine.scenes["Menu"] = MenuScene;
        Engine.scenes["Game"] = GameScene;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        // Starting from an empty line skips the echo on the first pass but still settles and
        // prints, which gives the start screen that the tests read as screen 0.
        string line = "";
        while (line != null && !Engine.quit)
        {
            // RemoveEmptyEntries makes a blank line yield no words, so it is neither echoed nor
            // answered with the help text, yet it still settles and prints.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
            {
                Console.WriteLine("> " + line);
                if (words[0] == "quit")
                {
                    // Returns at once, with no last settle and no last screen.
                    return;
                }
                else if (words[0] == "tap" && words.Length > 1 && int.TryParse(words.Length > 2 ? words[2] : "1", out int count))
                {
                    // The count defaults to 1, so "tap Buy" taps the first Buy and "tap Buy 2" the
                    // second; a third word that isn't a number makes TryParse fail and the help
                    // text is printed instead.
                    Tap(words[1], count);
                }
                else if (words[0] == "back")
                {
                    // The key is only queued here; the settle run after the command is what gives
                    // the frames a chance to see it.
                    Engine.keys.Add(KeyCode.Escape);
                }
                else if (words[0] == "wait" && words.Length > 1 && float.TryParse(words[1], CultureInfo.InvariantCulture, out float seconds))
                {
                    // The invariant culture makes "0.5" parse the same way under any current
                    // culture; the settle second is still run after the wait.
                    RunFor(seconds);
                }
                else
                {
                    Console.WriteLine("Commands: tap NAME [N], back, wait SECONDS, quit");
                }
            }
            RunFor(SETTLE);
            Print();
            // ReadLine returns null at the end of input, which ends the loop.
            line = input.ReadLine();
        }
    }

    static void RunFor(float seconds)
    {
        // Quit is checked before each frame, so a quit stops a long wait midway; a time under half
        // a frame rounds to zero frames.
        for (int i = 0; i < Math.Round(seconds / FRAME) && !Engine.quit; i++)
        {
            Engine.Frame(FRAME);
        }
    }

    //********************* SCREEN METHODS *************************//
    static List<(GameObject gameObject, int depth)> Shown()
    {
        // Builds a depth-first list starting from each root in Engine.world's order, the order
        // both Print and Tap follow.
        List<(GameObject, int)> shown = new List<(GameObject, int)>();
        foreach (GameObject gameObject in Engine.world)
        {
            // Only roots start a walk; children are reached through their parent, so none is
            // listed twice.
            if (gameObject.transform.parent == null)
            {
                AddShown(gameObject, 0, shown);
            }
        }
        return shown;
    }

    static void AddShown(GameObject gameObject, int depth, List<(GameObject, int)> shown)
    {
        // A child of an inactive object is never visited, so turning off a screen hides its whole
        // subtree.
        if (gameObject.activeSelf)
        {
            shown.Add((gameObject, depth));
            foreach (Transform child in gameObject.transform.children)
            {
                AddShown(child.gameObject, depth + 1, shown);
            }
        }
    }

    /// <summary>
    /// Prints one line per shown object, indented two spaces per depth, with its name and a
    /// comma-separated list of the state of the components it has.
    /// </summary>
    static void Print()
    {
        Console.WriteLine("--- screen ---");
        foreach ((GameObject gameObject, int depth) in Shown())
        {
            List<string> parts = new List<string>();
            Text text = gameObject.GetComponent<Text>();
            Image image = gameObject.GetComponent<Image>();
            Button button = gameObject.GetComponent<Button>();
            Animator animator = gameObject.GetComponent<Animator>();
            AudioSource audio = gameObject.GetComponent<AudioSource>();
            if (text != null)
            {
                // Newlines are escaped so that each object stays on one line.
                parts.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
            }
            if (image != null && image.enabled)
            {
                // Each channel is scaled to 0–255 and truncated: 1.0 gives FF, 0.6 gives 153 or
                // 99, 0.2 and 0.8 give 33 and CC; the fill appears only below 1, with at most two
                // decimals, so 1/3 prints 0.33.
                parts.Add("image " + (image.sprite != null ? image.sprite.name + " " : "") + string.Format("#{0:X2}{1:X2}{2:X2}", (int)(image.color.r * 255), (int)(image.color.g * 255), (int)(image.color.b * 255))
                    + (image.fillAmount < 1 ? " fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : ""));
            }
            if (button != null)
            {
                parts.Add(button.interactable ? "button" : "button, can't press");
            }
            if (animator != null)
            {
                // A null state prints as "-".
                parts.Add("anim " + (animator.state ?? "-"));
            }
            if (audio != null)
            {
                parts.Add(audio.mute ? "audio muted" : "audio");
            }
            Console.WriteLine(new string(' ', depth * 2) + gameObject.name + (parts.Count > 0 ? ": " + string.Join(", ", parts) : ""));
        }
    }

    //Taps the n-th shown button whose object's name, or own or child text, is name.
    static void Tap(string name, int n)
    {
        // Walks the same list Print shows, so the n-th match is the n-th matching button on the
        // printed screen.
        foreach ((GameObject gameObject, int depth) in Shown())
        {
            Button button = gameObject.GetComponent<Button>();
            // The counter is decremented only for matching buttons; a count of 0 or less never
            // reaches zero, so it ends in "No button".
            if (button != null && Named(gameObject, name) && --n == 0)
            {
                // A matching button that can't be pressed still takes the tap: nothing happens and
                // no message is printed.
                if (button.interactable)
                {
                    button.onClick.Invoke();
                }
                return;
            }
        }
        Console.WriteLine("No button " + name);
    }

    /// <summary>
    /// Matches the object's name, its own text, or the text of a direct child only; deeper texts
    /// are not searched.
    /// </summary>
    static bool Named(GameObject gameObject, string name)
    {
        // When there is no Text component, ?. yields null, which never equals a name taken from a
        // command word.
        if (gameObject.name == name || gameObject.GetComponent<Text>()?.text == name)
        {
            return true;
        }
        foreach (Transform child in gameObject.transform.children)
        {
            if (child.GetComponent<Text>()?.text == name)
            {
                return true;
            }
        }
        return false;
    }

    //********************* SCENE METHODS *************************//
    static GameObject Node(string name, Transform parent)
    {
        GameObject gameObject = new GameObject(name);
        // A null parent leaves the object at the root, where Shown starts its walk.
        gameObject.transform.SetParent(parent, false);
        return gameObject;
    }

    static Text Label(string name, Transform parent, string text)
    {
        Text label = Node(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static Button AddButton(string name, Transform parent, UnityAction onClick)
    {
        Button button = Node(name, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    static Image AddImage(Component component)
    {
        // Takes any component, so it can be chained onto a new Button or Transform and adds the
        // Image to that component's object.
        return component.gameObject.AddComponent<Image>();
    }

    static Sprite Art(string name)
    {
        // The sprite only carries a name, and that name is what Print shows for an image.
        return new Sprite { name = name };
    }

    /// <summary>
    /// Builds the menu's objects when the scene "Menu" loads and hands them to Menu through its
    /// fields.
    /// </summary>
    static void MenuScene()
    {
        Menu menu = Node("Menu", null).AddComponent<Menu>();
        GameObject main = Node("MainScreen", null);
        GameObject categories = Node("CategoriesScreen", null);
        GameObject shop = Node("ShopScreen", null);
        shop.AddComponent<Animator>();
        menu.screens = new GameObject[] { main, categories, shop };
        menu.hintText = Label("HintText", main.transform, "");
        menu.percentImg = AddImage(Node("Percent", main.transform).transform);
        menu.percentImg.fillAmount = 0;
        menu.percentText = Label("PercentText", menu.percentImg.transform, "%0");
        // The daily button calls the same method as a category, with -1.
        menu.dailyBtn = AddButton("Daily", main.transform, () => menu.OpenCategory(-1));
        Label("Text", menu.dailyBtn.transform, "DAILY");
        AddButton("Categories", main.transform, menu.CategoriesBtn);
        AddButton("Shop", main.transform, menu.ShopBtn);
        menu.soundImg = AddImage(AddButton("Sound", main.transform, menu.SoundBtn));
        menu.musicImg = AddImage(AddButton("Music", main.transform, menu.MusicBtn));
        AddButton("MoreGames", main.transform, menu.MoreGamesBtn);
        AddButton("Facebook", main.transform, menu.FacebookBtn);
        menu.contentCategories = (RectTransform)Node("Content", categories.transform).transform;
        menu.contentCategories.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(300, 300);
        for (int i = 0; i < 3; i++)
        {
            // Each closure must capture its own copy; capturing i would give all three buttons the
            // value 3 once the loop has ended.
            int id = i;
            AddButton("Buy", shop.transform, () => menu.ShopBuyBtn(id));
        }
        AddButton("Watch", shop.transform, menu.WatchBtn);
        AddButton("Exit", shop.transform, menu.ShopExitBtn);
        menu.soundOn = Art("soundOn");
        menu.soundOff = Art("soundOff");
        menu.musicOn = Art("musicOn");
        menu.musicOff = Art("musicOff");
        //Prefabs
        menu.categoryPrefab = Node("Category", null);
        menu.categoryPrefab.AddComponent<Button>();
        Label("Name", menu.categoryPrefab.transform, "");
        AddImage(Node("Icon", menu.categoryPrefab.transform).transform);
        // The mark's image starts disabled, so Print shows a bare "Mark" until it is enabled.
        AddImage(Node("Mark", menu.categoryPrefab.transform).transform).enabled = false;
        Engine.Prefab(menu.categoryPrefab);
        menu.bgMusicPrefab = Node("BgMusic", null);
        menu.bgMusicPrefab.AddComponent<AudioSource>();
        Engine.Prefab(menu.bgMusicPrefab);
    }

    /// <summary>
    /// Builds the game's objects when the scene "Game" loads and hands them to GameManager through
    /// its fields.
    /// </summary>
    static void GameScene()
    {
        GameObject holder = Node("GameManager", null);
        GameManager game = holder.AddComponent<GameManager>();
        // Sits on the same object as GameManager, so its mute state prints on the "GameManager"
        // line.
        holder.AddComponent<AudioSource>();
        game.createdWord = "";
        GameObject top = Node("Top", null);
        game.totalWordText = Label("TotalWord", top.transform, "");
        // The hint count is written on the Text child, and Tap still finds the button by its
        // object name "Hint".
        game.hintText = Label("Text", AddButton("Hint", top.transform, game.HintBtn).transform, "");
        AddButton("Pause", top.transform, game.PauseBtn);
        game.createdWordPlace = Node("CreatedWord", null).transform;
        game.letterPlace = Node("Letters", null).transform;
        game.letterPlace.gameObject.AddComponent<GridLayoutGroup>();
        GameObject paused = Node("Paused", null);
        GameObject completed = Node("Completed", null);
        paused.AddComponent<Animator>();
        completed.AddComponent<Animator>();
        game.screens = new GameObject[] { paused, completed };
        AddButton("Continue", paused.transform, game.ContinueBtn);
        AddButton("Menu", paused.transform, game.MenuBtn);
        // The Text is on the button itself, so Print shows its words on the Watch line, and Tap
        // matches either "Watch" or that text.
        AddButton("Watch", paused.transform, game.WatchBtn).gameObject.AddComponent<Text>().text = "Watch a video " + Constants.REWARD_HINT + " hint";
        game.soundImg = AddImage(AddButton("Sound", paused.transform, game.SoundBtn));
        game.musicImg = AddImage(AddButton("Music", paused.transform, game.MusicBtn));
        game.completedText = Label("CompletedText", completed.transform, "");
        AddButton("Menu", completed.transform, game.MenuBtn);
        game.soundOn = Art("soundOn");
        game.soundOff = Art("soundOff");
        game.musicOn = Art("musicOn");
        game.musicOff = Art("musicOff");
        game.completedSound = new AudioClip { name = "completed" };
        game.wrongSound = new AudioClip { name = "wrong" };
        //Prefabs
        game.letterPrefab = Node("Letter", null);
        AddImage(game.letterPrefab.transform);
        game.letterPrefab.AddComponent<Animator>();
        // The Letter component is added as the argument is evaluated, so every letter made from
        // the prefab has its tap wired to its own LetterBtn.
        game.letterPrefab.AddComponent<Button>().onClick.AddListener(game.letterPrefab.AddComponent<Letter>().LetterBtn);
        Label("Text", game.letterPrefab.transform, "");
        Engine.Prefab(game.letterPrefab);
        game.selectedLetterPrefab = Node("SelectedLetter", null);
        // Every selected letter carries a Slot image and an empty Text, which is how the tests
        // count empty slots.
        AddImage(Node("Slot", game.selectedLetterPrefab.transform).transform);
        Label("Text", game.selectedLetterPrefab.transform, "");
        Engine.Prefab(game.selectedLetterPrefab);
    }
}
