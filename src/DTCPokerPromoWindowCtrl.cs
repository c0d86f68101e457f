using UnityEngine;
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Collections;


[System.Serializable]
public class DTCPokerPromoWindowCtrl : ClosableWindowCtrl {
	public DTCPokerPromoWindowCtrl() //constructor
	{
	}

	public virtual void setOptions(Hashtable options)
	{
		base.setOptions((object) options);
	}

	public virtual void onClickBtnDownload()
	{
		DTCPokerPromoWindowCtrl self = this;
		self.setTimeLastShown();
		Application.OpenURL(__Config.DTCPOKER_URL);
		close();
	}

	public virtual void onClickBtnLater()
	{
		DTCPokerPromoWindowCtrl self = this;
		self.setTimeLastShown();
		close();
	}

	/// <summary>
	/// Records the current time under "ShowDTCPokerPromo" so both the download and later choices
	/// count as having shown the promo.
	/// </summary>
	private void setTimeLastShown()
	{
		string key = "ShowDTCPokerPromo";
		Hash data = new Hash();
		data.Add("" + ((object) "tls") + "", Main.instance.user.now().ToString());
		LocalStore.setValue(key, data);
	}
}
