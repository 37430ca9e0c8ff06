/*
 * Gathers the game's fixed values in one static class: ad and push identifiers, the delay between
 * interstitial ads, two outbound links, hint counts and the tile colors.
 */
using UnityEngine;

public static class Constants
{
    //********************* ADS AND PUSH *************************//
    public const string ADMOB_INTERSTITIAL_ID = "interstitial-unit-id";
    public const string ADMOB_REWARDAD_ID = "reward-unit-id";
    public const string ONESIGNAL_ID = "onesignal-app-id";
    public const float INTERSTITIAL_SHOW_DELAY = 60f;
    //********************* LINKS *************************//
    public const string MORE_GAMES_URL = "https://example.com/more-games";
    public const string FACEBOOK_URL = "https://example.com/facebook";
    //********************* HINTS *************************//
    public const int START_HINT = 5;
    public const int REWARD_HINT = 3;
    public const int DAILY_HINT = 2;
    //********************* COLORS *************************//
    public static readonly Color LETTER_NORMAL_COLOR = new Color(1f, 1f, 1f);
    /// <summary>
    /// Letter compares a tile's Image color with LETTER_NORMAL_COLOR to tell a free tile and then
    /// sets it to this value, so the two colors must stay different.
    /// </summary>
    public static readonly Color LETTER_SELECTED_COLOR = new Color(0.6f, 0.6f, 0.6f);
    public static readonly Color COMPLETED_COLOR = new Color(0.2f, 0.8f, 0.2f);
}
