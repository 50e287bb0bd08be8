// Scene 1, Login: the log-in start (version check, then token log-in or a temporary registration)
// and the account panel it may open (telco subscription, Facebook link, name, log-out).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class LoginScene
	{
		/// <summary>
		/// The Login scene's canvas holds only a status title and the account panel, built with the
		/// AccountManager_Login type.
		/// </summary>
		public static void Build()
		{
			GameObject canvas = Host.Build.Panel("LoginCanvas", null);
			Host.Build.Label("LoginTitle", canvas.transform, "Connecting...");
			AccountPanel<AccountManager_Login>(canvas.transform);
		}

		/// <summary>The account manager and its panel, as the Login, Menu and Game scenes hold them.</summary>
		public static T AccountPanel<T>(Transform parent) where T : AccountManager
		{
			T account = Host.Build.Add<T>("AccountManager", parent);
			// The blocker and the main panel both start inactive.
			account.UIBlocker = Host.Build.Panel("AccountBlocker", parent, false);
			account.MainPanel = Host.Build.Panel("AccountPanel", parent, false);
			Transform panel = account.MainPanel.transform;
			Host.Build.Label("AccountTitle", panel, "Account");

			account.providerList = new ProviderList
			{
				DefaultProvider = new AccountManagementTab { ProviderName = "free", ProviderType = Variables.Providers.FREE },
				ContestProviderList = new List<AccountManagementTab>(),
			};
			// One inactive tab per contest provider, in this order, each with an MSISDNInput field
			// and a SubmitLogin button that calls SubmitLoginForm; the free default provider gets
			// no tab.
			foreach (var provider in new[] { Variables.Providers.LORROLIA, Variables.Providers.FENTETOR, Variables.Providers.QUALAZO })
			{
				GameObject tab = Host.Build.Panel(provider + "Tab", panel, false);
				Host.Build.Label(provider + "TabText", tab.transform, "Subscribe with your " + provider + " number to join the tournament.");
				Host.Build.Input("MSISDNInput", tab.transform);
				Host.Build.Button("SubmitLogin", tab.transform, "Subscribe", account, "SubmitLoginForm");
				// ProviderName is the enum name in lower case, and ProviderTab is the tab just
				// built.
				account.providerList.ContestProviderList.Add(new AccountManagementTab { ProviderName = provider.ToString().ToLowerInvariant(), ProviderType = provider, ProviderTab = tab });
			}
			// Subscribe and SubscribePrompt are both the first tab. The field and button are found
			// by the child names given above, so renaming either one there makes Find return null
			// and GetComponent throw.
			account.Subscribe = account.providerList.ContestProviderList[0].ProviderTab;
			account.SubscribePrompt = account.Subscribe;
			account.MSISDNInputField = account.Subscribe.transform.Find("MSISDNInput").GetComponent<InputField>();
			account.SubmitLoginButton = account.Subscribe.transform.Find("SubmitLogin").GetComponent<Button>();
			account.FacebookButton = Host.Build.Button("FacebookLogin", panel, "Link Facebook", account, "FacebookLogin");
			Host.Build.Button("Logout", panel, "Log out", account, "Logout");
			Host.Build.Button("CloseAccount", panel, "Close", account, "TogglePanel", false);

			account.NameUpdateTab = Host.Build.Panel("NameUpdateTab", panel, false);
			Host.Build.Label("NameUpdateText", account.NameUpdateTab.transform, "Choose your player name");
			account.NameInputField = Host.Build.Input("NameInput", account.NameUpdateTab.transform);
			Host.Build.Button("SubmitName", account.NameUpdateTab.transform, "OK", account, "DoUpdateName");
			// Created with no calls; the lucky spin's name prompt in the Menu scene adds its hide
			// call to it.
			account.UpdateNameSuccessEvent = new UnityEngine.Events.UnityEvent();
			return account;
		}
	}
}
