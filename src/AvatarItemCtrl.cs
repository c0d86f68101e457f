/*
 * Represents one avatar choice in the picker grid. setData stores an "item:"-prefixed id and loads
 * the thumbnail. A click passes that id to the user's resetAvatar and closes the enclosing avatar
 * window once the callback runs.
 */
using UnityEngine;
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;
using System.Collections;


[System.Serializable]
public class AvatarItemCtrl : MonoEventDispatcher {
	public ThumbCtrl Thumb;
	private string _avatar_id;

	public virtual void setData(Hashtable avatarConf)
	{
		_avatar_id = "item:" + avatarConf["item_id"];
		Thumb.setUrl(Util.getThumb(avatarConf));
	}

	public virtual void onClickAvatarItem()
	{
		Main.instance.user.resetAvatar(_avatar_id, new CallableAction(delegate() {
			// Unity's overloaded comparison makes this false once the component is destroyed, so a
			// late callback does nothing.
			if (this != null)
			{
				AvatarWindowCtrl window = (AvatarWindowCtrl) GetComponentInParent(typeof(AvatarWindowCtrl));
				if (window != null)
				window.close();
			}
		}));
	}
}
