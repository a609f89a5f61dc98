/*
 * Keeps a coin balance in PlayerPrefs under coin and adds giftCoin to it at most once a day,
 * remembering the day it last did so under giftday.
 */
using UnityEngine;
using DateTime = System.DateTime;

public class SolroliaApi : MonoBehaviour
{
    public int giftCoin = 100;

    // gives giftCoin coins at most once a calendar day
    public void dailyGift()
    {
        string today = DateTime.Now.ToString("yyyy/MM/dd");
        if (PlayerPrefs.GetString("giftday", string.Empty) != today)
        {
            PlayerPrefs.SetString("giftday", today);
            PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + giftCoin);
            PlayerPrefs.Save();
        }
    }
}
