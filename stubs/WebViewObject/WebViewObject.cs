// Stand-in for the unity-webview plug-in's WebViewObject component: nothing is shown or fetched.
// Loading a page prints its URL and, on the main thread, reports it loaded to the Init callback.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	Action<string> onLoaded;

	public void Init(Action<string> cb, bool transparent, string ua, Action<string> err, Action<string> ld, bool enableWKWebView)
	{
		Console.WriteLine("[WebView] Init " + ua);
		onLoaded = ld;
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		Console.WriteLine("[WebView] SetMargins " + left + " " + top + " " + right + " " + bottom);
	}

	public void SetVisibility(bool v) { Console.WriteLine("[WebView] SetVisibility " + v); }

	public void LoadURL(string url)
	{
		Console.WriteLine("[WebView] LoadURL " + url);
		Engine.Post(() => { if (this != null) onLoaded?.Invoke(url); });
	}
}
