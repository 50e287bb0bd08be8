/*
 * Fetches leaderboard pages from the server and renders them. LoadLeaderboard posts a request
 * through DoAPICall and parses the JSON reply. On success it stores the player's server total as
 * HIGHSCORE and passes the data to ReadData, which builds the rows. Previous, Next and
 * StreamNextPage change the shared currentpage within totalpage and reload. The upload button is
 * hidden for telco-linked players.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using PelleVio;
using Assets.Modules.Utility_Module;

public class LeaderboardManager : PanelManager {
    public GameObject LeaderboardEntryPrefab;
    public GameObject PlayerEntryPrefab;
    public GameObject HeaderPlayerEntryPrefab;
    public GameObject PlayerPanel;
    public GameObject Leaderboard;
    public GameObject UploadScoreButton;
    public ScrollRect scrollRect;
    public Text LeaderboardTitleText;

    /// <summary>
    /// currentpage counts from 1. totalpage comes from the last successful response and is the
    /// limit that Next checks.
    /// </summary>
    private int currentpage;
    private int totalpage;

    protected override void ExtendedStart () {
        currentpage = 1;
    }

    void Start () {
        // A stored isTelcoLink of "Y", in any letter case, hides the upload button.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("isTelcoLink").Equals ("Y", StringComparison.OrdinalIgnoreCase)) {
            DisableButton ();
        }
        TelcoData telcoData = Singleton<PelleVio.PelleVio>.Instance.GetTelcoData (Singleton<PelleVio.PelleVio>.Instance.ContestTelco);
        LeaderboardTitleText.text = "Only for " + telcoData.GamePortalName + " subscribers";
    }

    public void DisableButton () {
        if (UploadScoreButton != null) {
            UploadScoreButton.SetActive (false);
        }
    }

    public virtual void LoadLeaderboard (bool InitialRead) {
        // The upload button is shown again only when the player is not telco-linked and the Menu
        // scene is active.
        if (!CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("isTelcoLink").Equals ("Y", StringComparison.OrdinalIgnoreCase) && UploadScoreButton != null) {
            if (SceneManager.GetActiveScene ().name.Equals ("Menu")) {
                UploadScoreButton.SetActive (true);
            }
        }
        // An initial read restarts at page 1. Otherwise currentpage has already been moved by
        // Previous or Next.
        if (InitialRead) {
            currentpage = 1;
        }

        StartCoroutine (DoAPICall ("Load Leaderboard", API.GetInGameLeaderboard (currentpage),
            delegate (string jsonString) {
                // An empty result is treated as a failed connection.
                if (jsonString != string.Empty) {
                    LeaderboardJSON response = new LeaderboardJSON ();
                    // If parsing fails, a substitute success response with one page is built, so
                    // ReadData still runs instead of the error path.
                    try {
                        response = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize
						<LeaderboardJSON>(jsonString);
                    } catch {
                        response.data = new LeaderboardData ();
                        response.data.total_page = 1;
                        response.status = "200";
                    }
                    switch (response.status) {
                        case "200":
                            // totalpage is set here, before rows are built, so Next can check it.
                            totalpage = response.data.total_page;
                            if (response.data.user_data != null) {
                                // The server's total overwrites the local HIGHSCORE, which
                                // HiscoreUpdater then displays.
                                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString ("HIGHSCORE", response.data.user_data.total.ToString ());
                                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save ();
                            }
                            ReadData (response.data, InitialRead);
                            break;
                        default:
                            // On any status other than "200", the loading indicator stops, the
                            // server's description is shown and the panel closes.
                            Loading (false);
                            ShowError (response.description);
                            TogglePanel (false);
                            break;
                    }
                } else {
                    ShowError ("Unable to connect, please try again later.");
                    TogglePanel (false);
                }
            }));
    }

    public void Previous () {
        // Previous and Next stay within 1..totalpage. They reload with InitialRead false, so
        // ReadData adds the fetched rows to those already shown.
        if (currentpage > 1) {
            currentpage--;
            LoadLeaderboard (false);
        }
    }

    public void Next () {
        if (currentpage < totalpage) {
            currentpage++;
            LoadLeaderboard (false);
        }
    }

    public void StreamNextPage () {
        // Loads the next page when the view is within the bottom 20% (0 is the bottom), no loading
        // indicator is active and more than ten rows exist.
        if (scrollRect.verticalNormalizedPosition < 0.2f && !DataVault.instance.SharedUIElement.Loading.gameObject.activeSelf && Leaderboard.transform.childCount > 10) {
            Next ();
        }
    }

    /// <summary>
    /// Builds rows from one page of data. An initial read replaces the player row and the list. A
    /// later read adds rows and grows the container's height.
    /// </summary>
    protected virtual void ReadData (LeaderboardData data, bool InitialRead) {
        VerticalLayoutGroup LeaderboardHolder = Leaderboard.GetComponent<VerticalLayoutGroup> ();
        // Starts at the vertical padding minus one spacing, because each row adds its height plus
        // one spacing. Example: padding 10+10, spacing 5 and two rows of 100 give 15 + 210 = 225.
        float Height = LeaderboardHolder.padding.top + LeaderboardHolder.padding.bottom - LeaderboardHolder.spacing;

        // Clears both containers and creates a new player row, so a fresh read never duplicates
        // rows.
        if (InitialRead) {
            foreach (Transform child in Leaderboard.transform) {
                Destroy (child.gameObject);
            }
            foreach (Transform child in PlayerPanel.transform) {
                Destroy (child.gameObject);
            }
            GameObject PlayerEntry = Instantiate (PlayerEntryPrefab, Vector3.zero, Quaternion.identity);
            PlayerEntry.transform.SetParent (PlayerPanel.transform);
            PlayerEntry.transform.localPosition = Vector3.zero;
            PlayerEntry.transform.localScale = PlayerEntry.transform.parent.localScale;
            // Without user data, the player row shows the locally stored display name and "---"
            // placeholders.
            if (data.user_data == null) {
                PlayerEntry.GetComponent<EntryElementLeaderboard> ().Name.text = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString ("DISPLAYNAME");
                PlayerEntry.GetComponent<EntryElementLeaderboard> ().Rank.text = "---";
                PlayerEntry.GetComponent<EntryElementLeaderboard> ().Hiscore.text = "---";
            } else {
                PlayerEntry.GetComponent<EntryElementLeaderboard> ().Name.text = data.user_data.name;
                PlayerEntry.GetComponent<EntryElementLeaderboard> ().Rank.text = data.user_data.rank.ToString ();
                PlayerEntry.GetComponent<EntryElementLeaderboard> ().Hiscore.text = data.user_data.total.ToString ();
            }
            TogglePanel (true);
        } else {
            // Added rows grow the container from its current height instead of recomputing it.
            Height = Leaderboard.GetComponent<RectTransform> ().sizeDelta.y;
        }

        // Counter is the row's 1-based position within this page.
        int Counter = 1;
        if (data.data != null) {
            foreach (UserProfiles user in data.data) {
                {
                    GameObject LeaderboardEntry = Instantiate (LeaderboardEntryPrefab, Vector3.zero, Quaternion.identity);
                    LeaderboardEntry.transform.SetParent (Leaderboard.transform);
                    LeaderboardEntry.transform.localPosition = Vector3.zero;
                    LeaderboardEntry.transform.localScale = LeaderboardEntry.transform.parent.localScale;
                    LeaderboardEntry.GetComponent<EntryElementLeaderboard> ().Name.text = user.name;
                    // Rank is computed locally, assuming ten rows per page; for example, page 3,
                    // third row gives (3-1)*10+3 = 23.
                    LeaderboardEntry.GetComponent<EntryElementLeaderboard> ().Rank.text = ((currentpage - 1) * 10 + Counter).ToString ();
                    LeaderboardEntry.GetComponent<EntryElementLeaderboard> ().Hiscore.text = user.total.ToString ();
                    Height += LeaderboardEntry.GetComponent<LayoutElement> ().preferredHeight;
                    Counter++;
                    Height += LeaderboardHolder.spacing;
                }
            }
        }
        // The content is never shorter than its parent viewport, so a short list still fills it.
        if (Height < Leaderboard.transform.parent.GetComponent<RectTransform> ().rect.height) {
            Height = Leaderboard.transform.parent.GetComponent<RectTransform> ().rect.height;
        }
        Leaderboard.GetComponent<RectTransform> ().sizeDelta = new Vector2 (Leaderboard.GetComponent<RectTransform> ().sizeDelta.x, Height);
        Loading (false);

        // Jumps to the top on an initial read or while two pages or fewer are shown, so appended
        // pages keep the scroll position.
        if (InitialRead || Leaderboard.transform.childCount <= 20) {
            scrollRect.verticalNormalizedPosition = 1;
        }
    }

    /// <summary>
    /// Shows the loading indicator, clears any error and posts the form to the server URL. When the
    /// reply arrives, it hides the indicator and then passes the raw string to the callback. The
    /// coroutine itself ends after one frame and does not wait for the reply.
    /// </summary>
    protected IEnumerator DoAPICall (string debugName, WWWForm form, Action<String> CallBackString) {
        Loading (true);
        HideError ();

        UnirxConnection.getInstance ().callPostConnection (API.instance.SERVER_URL, debugName, form,
            result => {
                Loading (false);
                CallBackString.Invoke (result);
            }, null, null);

        yield return null;
    }
}
