/*
 * Shares the game through Android send intents and rewards text shares with free premium credits,
 * up to five claims. ShareText first asks the server through DoAPICall. A "200" status records the
 * share, grants a credit if the cap has not been reached, and then opens a plain-text share.
 * Screenshot sharing runs as two coroutines: TakeScreenshot writes the screen to a PNG at the path
 * built in Start, then NativeShareScreenshotRoutine wraps that file in an image intent and opens a
 * chooser. The claim count and the credits live in obscured prefs under fixed keys that the
 * currency counters also read.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SocialManager : PanelManager {

    public Text ClaimedText;

    public RenderTexture renderTexture;
    public Camera ScreenshotCamera;

    /// <summary>
    /// Share message text. In both the text share and the screenshot share, the link is appended
    /// after a blank line.
    /// </summary>
    string path, body = "Hey! I'm playing League of Strikers. Join me and play this awesome game. Come and get League of Strikers at this link ! ";
    string subject = "League of Strikers";
    string link = "https://play.google.com/store/apps/details?id=com.melrevex.leagueofstrikers";

    void Start() {
        // The path is set once in Start, so every screenshot taken during this component's
        // lifetime is written to the same file.
        path = Application.persistentDataPath + "/" + System.DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss") + "_leaderboard_image.png";
    }

    public void UpdateClaimedGemText() {

        // Shows progress toward the cap of five. For example, a stored count of 2 displays "2/5
        // Claimed".
        ClaimedText.text = ObscuredPrefs.GetInt("FREECREDITSCLAIMED").ToString() + "/5 Claimed";

    }

    public void ShareText() {

        // At five or more claims, no request is sent and nothing is shown.
        if (ObscuredPrefs.GetInt("FREECREDITSCLAIMED") < 5) {

            StartCoroutine(DoAPICall(
             "Share Text" ,
             API.ClaimFreeCredits() ,
             (string jsonstring) => {

                 // An empty string means DoAPICall got no response within its wait.
                 if (jsonstring != string.Empty) {

                     GameInfoJSON response = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<GameInfoJSON>(jsonstring);

                     switch (response.status) {

                         case "200":

                             DataVault.instance.TrackShare();

                             // The cap is checked again after the server replies. A "200" reply
                             // therefore still opens the share sheet even when no credit is
                             // granted.
                             if (ObscuredPrefs.GetInt("FREECREDITSCLAIMED") < 5) {

                                 // Adds one premium credit and one claim. Save persists both
                                 // before the currency counters are refreshed from them.
                                 ObscuredPrefs.SetInt("premium_leagueofstrikers" , ObscuredPrefs.GetInt("premium_leagueofstrikers" , 0) + 1);
                                 ObscuredPrefs.SetInt("FREECREDITSCLAIMED" , ObscuredPrefs.GetInt("FREECREDITSCLAIMED") + 1);
                                 ObscuredPrefs.Save();

                                 FindObjectOfType<InAppPurchaseManager>().UpdateCurrencyCounters();

                                 ClaimedText.text = ObscuredPrefs.GetInt("FREECREDITSCLAIMED").ToString() + "/5 Claimed";

                             }

                             // Builds an ACTION_SEND text/plain intent carrying the subject and
                             // the message plus link, then starts it directly from Unity's current
                             // activity without a chooser.
                             AndroidJavaClass intentClass =
                               new AndroidJavaClass("android.content.Intent");
                             AndroidJavaObject intentObject =
                               new AndroidJavaObject("android.content.Intent");
                             intentObject.Call<AndroidJavaObject>
                             ("setAction" , intentClass.GetStatic<string>("ACTION_SEND"));
                             intentObject.Call<AndroidJavaObject>("setType","text/plain");
                             intentObject.Call<AndroidJavaObject>("putExtra",
                               intentClass.GetStatic<string>("EXTRA_SUBJECT") ,
                               subject);
                             intentObject.Call<AndroidJavaObject>("putExtra" ,
                               intentClass.GetStatic<string>("EXTRA_TEXT") ,
                               body + "\n\n" + link);
                             AndroidJavaClass unity =
                               new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                             AndroidJavaObject currentActivity =
                               unity.GetStatic<AndroidJavaObject>("currentActivity");
                             currentActivity.Call("startActivity" , intentObject);

                             Firebase.Analytics.FirebaseAnalytics.LogEvent("Social" , "Share" , string.Empty);
                             break;

                         case "311":
                             ShowError("You have claimed all of your free gems.");
                             break;

                         default:
                             ShowError("Unable to process your request. Please try again later.");
                             break;

                     }

                 } else {
                     ShowError("Unable to connect. Please try again later.");

                 }

             }));

        }


    }

    /// <summary>
    /// Refreshes the claim text before the base class opens the panel, so the panel shows the
    /// stored count.
    /// </summary>
    public override void TogglePanel(bool open) {

        if (open) {
            UpdateClaimedGemText();

        }

        base.TogglePanel(open);
    }

    IEnumerator TakeScreenshot() {

        // ReadPixels has to run after the frame has finished rendering, so the capture first waits
        // for the end of the frame.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        // The texture covers the full screen and uses RGB24 without mipmaps, so the PNG has no
        // alpha channel.
        Texture2D tex = new Texture2D(width , height , TextureFormat.RGB24 , false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0 , 0 , width , height) , 0 , 0);
        tex.Apply();
        byte[] screenshot = tex.EncodeToPNG();

        // Wait for rendering and related operations to complete
        yield return new WaitForEndOfFrame();
        File.WriteAllBytes(path , screenshot);

        yield return new WaitForEndOfFrame();
        Destroy(tex);

        // NativeShareScreenshotRoutine turns this loading indicator off again at its end.
        Loading(true);

        StartCoroutine(NativeShareScreenshotRoutine());

    }

    public void DoNativeShareScreenshot() {
        StartCoroutine(TakeScreenshot());

    }

    IEnumerator NativeShareScreenshotRoutine() {
        // Waits one frame before building the intent.
        yield return null;

        // Tracking
        DataVault.instance.TrackShare();

        AndroidJavaClass intentClass =
               new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject =
              new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>
        ("setAction" , intentClass.GetStatic<string>("ACTION_SEND"));
        // add image
        intentObject.Call<AndroidJavaObject>("setType","image/*");
        intentObject.Call<AndroidJavaObject>("putExtra",
          intentClass.GetStatic<string>("EXTRA_SUBJECT") ,
          "Media Sharing ");
        intentObject.Call<AndroidJavaObject>("putExtra" ,
          intentClass.GetStatic<string>("EXTRA_TITLE") ,
          "Media Sharing ");
        intentObject.Call<AndroidJavaObject>("putExtra" ,
          intentClass.GetStatic<string>("EXTRA_TEXT") ,
          body + "\n\n" + link);
        AndroidJavaClass uriClass =
          new AndroidJavaClass("android.net.Uri");
        // Points at the file that TakeScreenshot wrote. fromFile turns it into a file URI the
        // intent can carry.
        AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File" , path);
        AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>
        ("fromFile" , fileObject);

        // The image stream is attached only if the file exists. Without it, the intent still
        // carries the subject, title and text.
        bool fileExist = fileObject.Call<bool>("exists");
        if (fileExist) {
            intentObject.Call<AndroidJavaObject>
            ("putExtra" , intentClass.GetStatic<string>("EXTRA_STREAM") , uriObject);
        }

        // call a Share Chooser
        AndroidJavaClass unity =
          new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity =
          unity.GetStatic<AndroidJavaObject>("currentActivity");
        // createChooser wraps the intent so the user can pick the target app, under the title
        // "Share Via".
        AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>
        ("createChooser" , intentObject , "Share Via");
        currentActivity.Call("startActivity" , jChooser);

        Loading(false);

    }


    /// <summary>
    /// Starts a post of the form through DataVault and polls for its response, then hands the
    /// result to the callback. The callback gets an empty string when nothing arrived. The loading
    /// indicator stays on for the whole call, which takes at least three seconds because of the
    /// initial wait.
    /// </summary>
    protected IEnumerator DoAPICall(string debugName , WWWForm form , Action<string> CallBackString) {

        Loading(true);
        HideError();
        yield return new WaitForSeconds(3.0f);

        string finalresponse = string.Empty;
        DataVault.instance.StartPostCall(API.instance.SERVER_URL , form);


        {

            // Polls once per second against real time, so Time.timeScale does not affect the wait.
            // The loop ends as soon as LocalResponse is non-empty, or after about ten seconds.
            float timeout = Time.realtimeSinceStartup + 10.0f;

            while (Time.realtimeSinceStartup < timeout && DataVault.instance.LocalResponse() == string.Empty) {
                yield return new WaitForSeconds(1.0f);

            }


            // DataVault is told about the timeout only when the deadline has passed with no
            // response.
            if (Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse() == string.Empty) {
                DataVault.instance.Timeout();
            }

        }

        if (DataVault.instance.LocalResponse() != string.Empty) {

            finalresponse = DataVault.instance.LocalResponse();

        }


        Loading(false);
        CallBackString(finalresponse);

    }


}
