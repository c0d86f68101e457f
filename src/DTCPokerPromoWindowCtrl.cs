/*
 * Promo window with download and later buttons. Both buttons first save the user's current time as
 * "tls" in local storage and then close the window; download also opens the configured URL.
 */
using UnityEngine;
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Collections;


[System.Serializable]
public class DTCPokerPromoWindowCtrl : ClosableWindowCtrl {
	public virtual void setOptions(Hashtable options)
	{
		base.setOptions(options);
	}

	public virtual void onClickBtnDownload()
	{
		setTimeLastShown();
		Application.OpenURL(__Config.DTCPOKER_URL);
		close();
	}

	public virtual void onClickBtnLater()
	{
		setTimeLastShown();
		close();
	}

	private void setTimeLastShown()
	{
		Hash data = new Hash();
		data.Add("tls", Main.instance.user.now().ToString());
		LocalStore.setValue("ShowDTCPokerPromo", data);
	}
}
