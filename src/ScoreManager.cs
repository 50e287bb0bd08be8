/*
 * Keeps the running score and coin count in obscured values, saves them between levels, keeps the
 * high score and uploads it to the game server. Every method that changes the score also rewrites
 * the currentScore text with "f0" formatting. EndLevel, SendScoreSecure and UpdateScoreUI parse
 * that text rather than the field, so the two must stay in step. ToggleScoreBonus sets the
 * multiplier to 1 or 2, and every score gain or loss is scaled by it. SendScoreSecure builds a
 * signed and encrypted upload, sends it through DoAPICall, and handles the server's status with
 * SharedUI messages and retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.Utility_Module;
using CodeStage.AntiCheat.ObscuredTypes;
using Firebase.Analytics;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
    /// <summary>
    /// The score is a float so that small TrickleScore amounts add up; the display rounds it.
    /// </summary>
    private ObscuredFloat _currentScore = 0;
    private ObscuredInt _currentPoints;
    private ObscuredFloat multiplier = 1;
    public Text currentScore;

    public CoinPickupUIManager pickupManager;
    public UnityEvent UploadSuccessEvent;

    public List<Text> ScoreTextReference;
    public List<Text> HiScoreUITextReference;
    public List<Text> HiScoreTextReference;

    public bool IsBonus()
    {
        // The multiplier is only ever 1 or 2, so the 1.5 threshold is true exactly when the bonus
        // is on.
        return multiplier > 1.5f;
    }

    void Start()
    {
        // Restores the score that NextLevel carried over; when the key is missing, a fresh run
        // starts at 0.
        _currentScore = ObscuredPrefs.GetInt("CURRENTSCORE", 0);
        _currentPoints = ObscuredPrefs.GetInt("CURRENTPOINTS", 0);
        currentScore.text = _currentScore.ToString("f0");
    }

    public void TrickleScore(float increment)
    {
        // For example, an increment of 0.4 adds 0.8 while the bonus is on.
        _currentScore += (increment) * multiplier;
        currentScore.text = _currentScore.ToString("f0");
    }

    public void ToggleScoreBonus(bool toggle)
    {
        if (toggle)
        {
            multiplier = 2;
        }
        else
        {
            multiplier = 1;
        }
    }

    public void IncrementScore()
    {
        // Each coin adds 150, or 300 under the bonus. It also counts the coin and tells the pickup
        // UI.
        _currentScore += 150 * (multiplier);
        _currentPoints++;
        currentScore.text = _currentScore.ToString("f0");
        pickupManager.Pickup();

    }

    public void DecrementScore()
    {
        // The penalty is 600, or 1200 while the score is doubled.
        _currentScore -= 600 * (multiplier);

        currentScore.text = _currentScore.ToString("f0");
    }

    public bool NextLevel()
    {
        // The cast truncates, so 1234.7 is saved as 1234. The per-level record is keyed one below
        // the stored LEVEL, so LEVEL 3 writes "LV2".
        ObscuredPrefs.SetInt("CURRENTSCORE", (int)_currentScore);
        //Record Score;
        ObscuredPrefs.SetString("LV" + (ObscuredPrefs.GetInt("LEVEL", 1) - 1), ((int)_currentScore).ToString());
        ObscuredPrefs.SetInt("CURRENTPOINTS", _currentPoints);
        ObscuredPrefs.Save();
        return true;


    }

    public void EndLevel()
    {
        // Deleting the carry-over keys makes the next Start begin from 0 points.
        ObscuredPrefs.DeleteKey("CURRENTSCORE");
        ObscuredPrefs.DeleteKey("CURRENTPOINTS");
        // Both sides are parsed as floats: the displayed score and the high score, which is stored
        // as a string.
        if (float.Parse(currentScore.text) > float.Parse(ObscuredPrefs.GetString("HIGHSCORE", "0")))
        {
            ObscuredPrefs.SetString("HIGHSCORE", currentScore.text);
        }
        ObscuredPrefs.Save();

    }

    public void SendScoreSecure()
    {
        // int.Parse works because the text is written with "f0". A score below the stored high
        // score returns without uploading, while an equal score still goes ahead.
        int score = int.Parse(currentScore.text);
        if ((float.Parse(currentScore.text)) < float.Parse(ObscuredPrefs.GetString("HIGHSCORE", "0")))
        {
            return;
        }
        // Unlike NextLevel, this record uses the current LEVEL without subtracting one.
        ObscuredPrefs.SetInt("CURRENTSCORE", score);
        //Record Score;
        ObscuredPrefs.SetString("LV" + (ObscuredPrefs.GetInt("LEVEL", 1)).ToString(),
            ((int)_currentScore).ToString());
        ObscuredPrefs.Save();
        DataVault.instance.SharedUIElement.ToggleLoading(true);

        var uploadPayload = API.UploadScore(score);
        RSAEncryptor encryptor = new RSAEncryptor();
        // The plain payload is stripped and hashed, the total and level are encrypted separately,
        // and both go into the secure form along with the decoded uplink.
        var payloadString = System.Text.Encoding.UTF8.GetString(uploadPayload.data);
        var uplink = System.Text.Encoding.UTF8.GetString(Utils.Instance.FromUrlSafeBase64(API.instance.UPLINK));
        var strippedData = encryptor.StripForHashing(payloadString);
        var hashedPayload = Utils.Instance.Hash256(strippedData);
        var encryptedString = encryptor.Encrypt("total=" + score.ToString() + "&level=" + ObscuredPrefs.GetInt("LEVEL", 1).ToString());

        var secureUploadPayload = API.UploadScoreSecure(uplink, encryptedString, hashedPayload);
        var header = secureUploadPayload.headers;
        header.Add("Authorization", "AUTHORIZATION_PLACEHOLDER");

        StartCoroutine(DoAPICall("Upload Score", secureUploadPayload, header, (jsonString) =>
       {

           // An empty string means no usable reply came back, so the retry panel is offered.
           if (jsonString != string.Empty)
           {
               GenericJSON genericResponse = JsonReader.Deserialize<GenericJSON>(jsonString);
               // A zero score is forced into the "empty" case, which does nothing, so no error or
               // retry appears.
               if (score == 0)
               {
                   //Score is obviously 0, it is not a true error
                   genericResponse.status = "empty";
               }
               switch (genericResponse.status)
               {
                   case "empty":
                       break;
                   case "200":
                       // Earlier listeners are cleared first, so each success calls
                       // UploadScoreSuccess once.
                       UploadSuccessEvent.RemoveAllListeners();
                       UploadSuccessEvent.AddListener(() =>
                       {
                           FindObjectOfType<AccountManager>().UploadScoreSuccess();
                       });
                       UploadSuccessEvent.Invoke();
                       DataVault.instance.TrackUploadScore(score);

                       // Once the server accepts the score, it becomes the local high score.
                       ObscuredPrefs.SetString("HIGHSCORE", score.ToString());
                       ObscuredPrefs.Save();
                       DataVault.instance.SendProgressReport();

                       FirebaseAnalytics.LogEvent("Social", "Upload", "Success = " + score);
                       break;
                   case "320":
                       // Status 320 marks the account inactive. Confirming the subscription later
                       // re-runs the whole upload.
                       ObscuredPrefs.SetBool("ACCOUNTSTATUS", false);
                       ObscuredPrefs.Save();

                       DataVault.instance.SharedUIElement.OnConfirmSubscription.RemoveAllListeners();
                       DataVault.instance.SharedUIElement.OnConfirmSubscription.AddListener(() =>
                       {
                           SendScoreSecure();
                       });
                       FindObjectOfType<AccountManager>().StartUploadScoreFlow();
                       DataVault.instance.SharedUIElement.ShowMessage("Your subscription has expired.");
                       FirebaseAnalytics.LogEvent("Social", "Upload", "Failed: Subscription has expired = " + score);
                       break;
                   default:
                       // Any other status offers a retry that calls SendScoreSecure again, which
                       // saves the score and rebuilds the payload from scratch.
                       DataVault.instance.SharedUIElement.ToggleRetryLastAPI(() =>
                       {
                           SendScoreSecure();
                       });
                       break;
               }

           }
           else
           {
               DataVault.instance.SharedUIElement.ToggleRetryLastAPI(() =>
               {
                   SendScoreSecure();
               });
           }

       }));

    }
    /// <summary>
    /// This is a coroutine in name only: it starts the post, yields one frame, and the result
    /// arrives later through the callbacks. A failure offers a retry that restarts it with the same
    /// form and header.
    /// </summary>
    protected IEnumerator DoAPICall(string debugName, WWWForm form, Dictionary<string, string> header, Action<string> CallBackString)
    {
        DataVault.instance.SharedUIElement.ToggleLoading(true);
        Assets.Modules.Utility_Module.UnirxConnection.getInstance().callPostConnection(API.instance.SERVER_URL, debugName, form, (result) =>
        {
            // The loading overlay is hidden before the caller sees the result.
            DataVault.instance.SharedUIElement.ToggleLoading(false);
            CallBackString(result);
        }, () =>
        {
            DataVault.instance.SharedUIElement.ToggleRetryLastAPI(() =>
            {
                StartCoroutine(DoAPICall(debugName, form, header, CallBackString));
            });
        }, header);

        yield return null;
    }

    public void UpdateScoreUI()
    {
        // The high score is raised first, so the high-score labels filled below never show less
        // than the current score.
        if ((float.Parse(currentScore.text)) > float.Parse(ObscuredPrefs.GetString("HIGHSCORE", "0")))
        {
            ObscuredPrefs.SetString("HIGHSCORE", currentScore.text);
            ObscuredPrefs.Save();
        }
        foreach (var scoreText in ScoreTextReference)
        {
            scoreText.text = currentScore.text;
        }

        foreach (var hiScoreText in HiScoreTextReference)
        {
            hiScoreText.text = ObscuredPrefs.GetString("HIGHSCORE", "0");
        }
        CheckAccountStatusAndDisplayHiScore();
    }

    public void CheckAccountStatusAndDisplayHiScore()
    {
        // The alpha is 1 when isTelcoLink equals "Y" in any case, and 0 otherwise, so the labels
        // are made invisible rather than deactivated.
        int toggle = 0;
        if (ObscuredPrefs.GetString("isTelcoLink").Equals("Y", StringComparison.OrdinalIgnoreCase))
        {
            toggle = 1;
        }
        else
        {
            toggle = 0;
        }
        foreach (var hiScoreUIText in HiScoreUITextReference)
        {
            Color color = hiScoreUIText.color;
            color.a = toggle;
            hiScoreUIText.color = color;
            // GetComponent gives null when there is no Shadow, and the empty catch ignores the
            // resulting exception.
            try
            {
                hiScoreUIText.gameObject.GetComponent<Shadow>().enabled = toggle != 0;
            }
            catch
            {

            }

        }

        foreach (var hiScoreText in HiScoreTextReference)
        {
            Color color = hiScoreText.color;
            color.a = toggle;
            hiScoreText.color = color;
        }

    }
}
