/*
 * Serializable record that ties a provider's name and type to its tab object.
 */
using System;
using UnityEngine;

[Serializable]
public class AccountManagementTab
{
	public string ProviderName;
	public Variables.Providers ProviderType;
	public GameObject ProviderTab;
}
