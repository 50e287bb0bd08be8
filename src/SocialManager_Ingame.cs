/*
 * Drives in-game sharing of a screenshot with a caption to Facebook, plus a polled server call.
 * Sharing runs ShareScreenshotToFacebook, then login, then CheckPermission, then TakeScreenshot,
 * then PostScreenshotToFacebook, then ActionAfterSuccessfulPost. The currentCoroutine field blocks
 * a second share until the post result arrives. DoAPICall posts through DataVault and polls
 * DataVault.LocalResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;


public class SocialManager_Ingame : SocialManager
{
    public ScoreManager scoreManager;

    public Text PlayerScoreText;
    public InputField playerCaption;
    public GameObject ScreenshotBackground;

    public GameObject FakeSnapshotAnimation;
    public GameObject CaptionsTab;
    public GameObject ScreenshotTab;

    /// <summary>
    /// Stays non-null from the screenshot start until the Graph result, so it works as the busy
    /// flag for sharing.
    /// </summary>
    Coroutine currentCoroutine;

    /// <summary>
    /// Waits three seconds, posts, then polls every second for up to ten seconds. If no reply
    /// arrives, it calls Timeout and the callback receives an empty string. A reply that lands
    /// between ticks is read on the next tick.
    /// </summary>
    protected IEnumerator DoAPICall(string debugName, WWWForm form, Action<string> CallBackString)
    {
        Loading(true);
        HideError();

        yield return new WaitForSeconds(3);
        string finalresponse = string.Empty;
        DataVault.instance.StartPostCall(API.instance.SERVER_URL, form);

        {
            float timeout = Time.realtimeSinceStartup + 10;
            while (Time.realtimeSinceStartup < timeout && DataVault.instance.LocalResponse() == string.Empty)
            {
                yield return new WaitForSeconds(1f);
            }
            if (Time.realtimeSinceStartup > timeout && DataVault.instance.LocalResponse() == string.Empty)
            {
                DataVault.instance.Timeout();
            }
        }

        if (DataVault.instance.LocalResponse() != string.Empty)
        {
            finalresponse = DataVault.instance.LocalResponse();
        }

        Loading(false);
        CallBackString(finalresponse);
    }

    /// <summary>
    /// Does nothing unless the Facebook SDK is initialized and no share is already running. The
    /// login callback always goes on to the permission check.
    /// </summary>
    public void ShareScreenshotToFacebook()
    {
        HideError();
        if (FB.IsInitialized && currentCoroutine == null)
        {
            var perms = new List<string>() { "publish_actions" };
            FB.LogInWithPublishPermissions(perms, result =>
            {
                CheckPermission();
            });
        }
    }

    IEnumerator TakeScreenshot()
    {
        ScreenshotBackground.SetActive(true);
        // Waiting for the end of the frame lets ReadPixels capture the fully rendered frame with
        // ScreenshotBackground visible. The texture is destroyed once its PNG bytes are taken.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        byte[] screenshot = tex.EncodeToPNG();
        Destroy(tex);

        ScreenshotBackground.SetActive(false);

        FakeSnapshotAnimation.SetActive(true);
        FakeSnapshotAnimation.GetComponent<Animator>().SetTrigger("screenshot");

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", screenshot, "InteractiveConsole.png");
        

        Loading(true);
        PostScreenshotToFacebook(wwwForm);
    }

    private void PostScreenshotToFacebook(WWWForm wwwForm)
    {
        // The caption is percent-escaped because it travels in the query string of the photos
        // request.
        string text = Uri.EscapeDataString(playerCaption.text);
        text = text.Replace("\n", "%0a");
        string query = "me/photos?caption=" + text;
        FB.API(query, HttpMethod.POST, ActionAfterSuccessfulPost, wwwForm);
    }

    /// <summary>
    /// A missing publish_actions grant logs the user out and shows an error instead of starting a
    /// capture.
    /// </summary>
    protected virtual void CheckPermission()
    {
        bool hasPermission = false;
        foreach (string perm in AccessToken.CurrentAccessToken.Permissions)
        {
            if (perm == "publish_actions") hasPermission = true;
        }

        if (hasPermission)
        {
            currentCoroutine = StartCoroutine(TakeScreenshot());
        }
        else
        {
            FB.LogOut();
            ShowError("You need to be logged in to Facebook and provide the required permissions to do this.");
        }
    }

    /// <summary>
    /// Both branches clear currentCoroutine and loading, so a failed post still allows another
    /// share. Only a successful post clears the caption and tracks the share.
    /// </summary>
    protected virtual void ActionAfterSuccessfulPost(IGraphResult result)
    {
        if (result.Error == null)
        {
            ShowError("Post shared successfully.");
            DataVault.instance.TrackShare();
            ResetScreenshot();
        }
        else
        {
            ShowError("Facebook Sharing error detected: " + result.Error);
        }

        TogglePanel();
        currentCoroutine = null;
        Loading(false);
    }

    /// <summary>
    /// Empties the caption and returns to the captions tab for the next share.
    /// </summary>
    public void ResetScreenshot()
    {
        playerCaption.text = string.Empty;
        CaptionsTab.SetActive(true);
        ScreenshotTab.SetActive(false);
    }
}
