/*
 * Keeps the row of player tabs for a scorecard and forwards each player's name, picture, score,
 * turn and winner updates to the tab at the given index. SetPlayerAmount shows one tab per player,
 * and SelectPlayer and SetTurn highlight one index while clearing the rest. Indices are not
 * checked, so one past the tab array throws.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages all logic for the player scorecards, calling the subsections as needed
/// </summary>
public class ScorecardPlayerList : MonoBehaviour {
    [SerializeField]
    private bool mIsLocalList = false;

    [SerializeField]
    private ScorecardPlayerTab[] mPlayerTabs = null;

    public void SetPlayerAmount(int amount) {
        for (int i = 0; i < mPlayerTabs.Length; i++) {
            // Tab i is shown when amount is at least i + 1; for amount 2 only tabs 0 and 1 stay
            // active.
            mPlayerTabs[i].gameObject.SetActive(amount >= i + 1);
        }
    }

    public void SetupPlayerInfo(int index, string name, int score = 0) {
        mPlayerTabs[index].SetName(name);
        // Setup shows the score in the normal color, never as a preview.
        mPlayerTabs[index].SetScore(score, false);
    }

    public void SetupPlayerImage(int index, Texture2D texture) {
        mPlayerTabs[index].SetImage(texture);
    }

    public void SelectPlayer(int index) {
        for (int i = 0; i < mPlayerTabs.Length; i++) {
            mPlayerTabs[i].SetActiveView(i == index);
        }
    }

    public void SetScore(int index, int score, bool preview = false) {
        mPlayerTabs[index].SetScore(score, preview);
    }

    public void SetName(int index, string name) {
        mPlayerTabs[index].SetName(name);
    }

    public string GetName(int index) {
        return mPlayerTabs[index].GetName();
    }

    public void SetTurn(int index) {
        for (int i = 0; i < mPlayerTabs.Length; i++) {
            mPlayerTabs[i].SetTurn(i == index);
        }
    }

    public void SetWinner(int index) {
        // Only marks this tab; other tabs' winner markers are left as they are.
        mPlayerTabs[index].SetWinner(true);
    }
}
