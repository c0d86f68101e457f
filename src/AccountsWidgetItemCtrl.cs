/*
 * Renders one linked-login row: setData reads the {key, data} hash built by
 * AccountsWidgetCtrl.renderItems into one label line, and the remove button unlinks that key.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class AccountsWidgetItemCtrl : ScrollWidgetCtrl
{
	public UILabel Name;
	public UIButton BtnRemove;
	public Hashtable _data;
	private Hashtable login_types;

	public AccountsWidgetItemCtrl()
	{
		// Maps the part of an account key before its first colon to the name shown after "via".
		login_types = new Hash();
		login_types.Add("fb", "Facebook");
		login_types.Add("tp", "Temp Session");
		login_types.Add("gg", "Google");
		login_types.Add("uu", "Device");
		login_types.Add("gc", "GameCenter");
	}

	public virtual void setData(object data)
	{
		_data = (data as Hashtable)["item"] as Hashtable;
		object keyValue = _data["key"];
		if (!(keyValue is string))
		{
			keyValue = RuntimeServices.Coerce(keyValue, typeof(string));
		}
		string key = (string)keyValue;
		object accountValue = _data["data"];
		if (!(accountValue is Hashtable))
		{
			accountValue = RuntimeServices.Coerce(accountValue, typeof(Hashtable));
		}
		Hashtable account = (Hashtable)accountValue;
		UnityScript.Lang.Array parts = new UnityScript.Lang.Array();
		// For a key such as "gg:abc" the type is "gg", shown as Google. A type missing from the
		// table gives a null lookup, so the text ends in " via ".
		string loginType = key.Split(':')[0];
		parts.push(account["n"]);
		parts.push(" on " + account["osn"]);
		parts.push(account["osv"]);
		parts.push(" via " + login_types[loginType]);
		string status = string.Empty;
		if (account["tla"] != null)
		{
			status = "Last Access: " + Util.timeAgo(RuntimeServices.UnboxInt64(account["tla"]));
		}
		else
		{
			status = "New Login";
		}
		// The joined parts come first, then a newline and the status in yellow, written with the
		// label's colour markup.
		Name.text = parts.join(" ") + "\n[ffff00]" + status + "[-]";
	}

	public virtual void onClickBtnRemove()
	{
		// The completion callback does nothing, so this row is not refreshed here.
		Accounts.unlinkAccount(_data["key"] as string, new CallableAction<bool>(delegate(bool removed) {}));
	}
}
