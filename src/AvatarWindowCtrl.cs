/*
 * Builds the avatar picker window. On Awake it creates one AvatarItem per entry of the USER_AVATAR
 * item group, sorted by descending "C.o", and fills the Gravatar input with the user's "av" value.
 * Confirm passes the typed e-mail to resetAvatar, or shows a prompt if the field is empty. The
 * Facebook button uses the linked "fb" account key, or starts the "fb" login when there is none.
 * setOptions can hide the Gravatar option, which shrinks the container and re-lays out the grid.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using System.Collections;


[System.Serializable]
public class AvatarWindowCtrl : ClosableWindowCtrl {
	public GameObject AvatarItem;
	public UITable AvatarGrid;
	public GameObject ScrollView;
	public GameObject Gravatar;
	public GameObject GravatarOption;
	public UIWidget Container;

	public override void Awake()
	{
		base.Awake();
		createAvatarItems();
	}

	public override void setOptions(object options)
	{
		base.setOptions(options);
		// Only a "hide_gravatar" value equal to 1 collapses the section; a missing key or any
		// other value leaves the layout as it is.
		if (RuntimeServices.EqualityOperator((options as Hashtable)["hide_gravatar"], 1))
		{
			GravatarOption.SetActive(false);
			Container.height = 350;
			resetScroll();
		}
	}

	public virtual void createAvatarItems() {
		object groupValue = Items.getGroup("USER_AVATAR");
		if (!(groupValue is Hashtable))
		groupValue = RuntimeServices.Coerce(groupValue, typeof(Hashtable));
		Hashtable group = (Hashtable) groupValue;
		object itemsValue = group["items"];
		if (!(itemsValue is UnityScript.Lang.Array))
		itemsValue = RuntimeServices.Coerce(itemsValue, typeof(UnityScript.Lang.Array));
		UnityScript.Lang.Array items = (UnityScript.Lang.Array) itemsValue;
		// The copy is sorted and then written back into items by index, so the loop below creates
		// the grid entries in sorted order.
		ArrayList sorted = new ArrayList((ICollection) items);
		sorted.Sort(new AvatarOrderComparer());
		for (int i = 0; i < sorted.Count; i++)
		((IList) items)[i] = sorted[i];
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(items);
		while (enumerator.MoveNext())
		{
			object current = enumerator.Current;
			if (!(current is Hashtable))
			current = RuntimeServices.Coerce(current, typeof(Hashtable));
			Hashtable avatarConf = (Hashtable) current;
			GameObject item = Util.createInstance(AvatarItem, AvatarGrid.gameObject);
			item.GetComponent<AvatarItemCtrl>().setData(avatarConf);
			UnityRuntimeServices.Update(enumerator, avatarConf);
		}
		UIInput input = Gravatar.GetComponent<UIInput>();
		object avatarValue = Main.instance.user.info("av");
		if (!(avatarValue is string))
		avatarValue = RuntimeServices.Coerce(avatarValue, typeof(string));
		input.value = (string) avatarValue;
	}

	public virtual void closeAvatarWindow()
	{
		gameObject.GetComponent<ClosableWindowCtrl>().close();
	}

	public override void updateDepth(int depth)
	{
		gameObject.GetComponent<UIPanel>().depth = depth;
		// The scroll view's panel is kept one depth above the window panel so its contents draw
		// over the window.
		ScrollView.GetComponent<UIPanel>().depth = depth + 1;
	}

	public virtual void onClickBtnConfirm()
	{
		DisableSystemUI.DisableNavUI();
		string email = Gravatar.GetComponent<UIInput>().value;
		// Any non-empty text is sent as is; only an empty field shows the message instead.
		if (email != String.Empty)
		Main.instance.user.resetAvatar(email, new CallableAction(delegate() {
			close();
		}));
		else
		{
			Hash message = new Hash();
			message.Add("msg", "Enter the E-mail");
			message.Add("hide_close", false);
			Util.showMessage(message);
		}
	}

	public virtual void onClickBtnFacebook()
	{
		string accountKey = Main.instance.user.getAccountKey("fb");
		if (accountKey != null)
		Main.instance.user.resetAvatar(accountKey, new CallableAction(delegate() {
			close();
		}));
		else
		Login.onClickLogin("fb");
	}

	public virtual void resetScroll() {
		StartCoroutine(_resetScroll());
	}

	public virtual IEnumerator _resetScroll() {
		// Waits briefly before repositioning, so the grid and scroll view lay out again after the
		// option was hidden.
		yield return new UnityEngine.WaitForSeconds(0.01f);
		AvatarGrid.Reposition();
		ScrollView.GetComponent<UIScrollView>().ResetPosition();
	}

	private sealed class AvatarOrderComparer : IComparer {
		public int Compare(object a, object b)
		{
			// Sorts descending by "C.o", using 0 when the value is missing. For a=5 and b=2 it
			// returns 2-5=-3, so 5 comes first.
			return Util.getInt((Hashtable) b, "C.o", 0) - Util.getInt((Hashtable) a, "C.o", 0);
		}
	}
}
