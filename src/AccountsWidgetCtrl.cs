/*
 * Lists the signed-in user's linked logins and lets the user link another or log out. renderItems
 * turns each account entry into a {key, data} hash and passes the list to ItemsList, which builds
 * one AccountsWidgetItem row per entry. Reposition then lays the table out straight away and again
 * after a short delay. Linking goes through Login's callback, and once the server call returns the
 * list is rebuilt from the user's accounts.
 */
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class AccountsWidgetCtrl : ScrollWidgetCtrl
{
	public GameObject AccountsWidgetItem;
	public DataListCtrl ItemsList;

	public AccountsWidgetCtrl()
	{
	}

	public override void setOptions(Hashtable options)
	{
		base.setOptions(options);
		renderItems();
	}

	/// <summary>
	/// Account entries whose value converts to false are left out, so only the remaining entries
	/// get a row.
	/// </summary>
	private void renderItems()
	{
		User user = Main.instance.user;
		UnityScript.Lang.Array items = new UnityScript.Lang.Array();
		IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(user._accounts);
		while (enumerator.MoveNext())
		{
			DictionaryEntry account = (DictionaryEntry)enumerator.Current;
			if (RuntimeServices.ToBool(account.Value))
			{
				UnityScript.Lang.Array target = items;
				Hash hash = new Hash();
				hash.Add("key", account.Key);
				hash.Add("data", account.Value);
				target.push(hash);
				UnityScript.Lang.UnityRuntimeServices.Update(enumerator, account);
			}
		}
		DataListCtrl itemsList = ItemsList;
		string methodName = "renderItems";
		Hash renderOptions = new Hash();
		renderOptions.Add("items", items);
		renderOptions.Add("componentType", AccountsWidgetItem);
		itemsList.SendMessage(methodName, renderOptions);
		Reposition();
	}

	/// <summary>
	/// The table is laid out twice: once now, and once from a coroutine run on Main.instance after
	/// 0.01 s, which also calls repositionParent.
	/// </summary>
	public virtual void Reposition()
	{
		((UITable)ItemsList.GetComponent(typeof(UITable))).Reposition();
		Main.instance.StartCoroutine(_Reposition());
	}

	public virtual IEnumerator _Reposition()
	{
		yield return new WaitForSeconds(0.01f);
		((UITable)ItemsList.GetComponent(typeof(UITable))).Reposition();
		repositionParent();
	}

	public virtual void onClickBtnAddLogin()
	{
		Login.setCallback(new CallableAction<string>(onLoginCallback));
		Hashtable options = new Hash();
		options.Add("show_back", true);
		Login.showLogin(options);
	}

	private void onLoginCallback(string session_data)
	{
		// The callback is cleared first, so a later login started elsewhere is not routed back
		// into this widget.
		Login.setCallback(null);
		Util.showNotification("Please wait...", "gf");
		// The success flag is ignored: user info is checked and the list is re-rendered either
		// way.
		Accounts.linkAccount(session_data, new CallableAction<bool>((bool success) =>
		{
			Accounts.checkUpdateUserInfo();
			renderItems();
		}));
	}

	public virtual void onClickBtnLogout()
	{
		close();
		Login.logOut();
	}
}
