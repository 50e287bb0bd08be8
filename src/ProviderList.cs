using System;
using System.Collections.Generic;

/// <summary>
/// The provider used when the carrier matches no contest provider, and the tab shown for each
/// contest provider.
/// </summary>
[Serializable]
public class ProviderList
{
	public AccountManagementTab DefaultProvider;
	public List<AccountManagementTab> ContestProviderList;
}
