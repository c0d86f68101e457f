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
	public AvatarItemCtrl() //constructor
	{
	}

	public virtual void setData(Hashtable avatarConf)
	{
		// Preset avatars are sent with an "item:" prefix, e.g. item_id 12 gives "item:12".
		_avatar_id = "" + ((object) "item:") + "" + avatarConf["item_id"];
		Thumb.setUrl(Util.getThumb(avatarConf));
	}

	public virtual void onClickAvatarItem()
	{
		Main.instance.user.resetAvatar(_avatar_id, new ActionCallable(delegate() {
			// Unity's overloaded comparison is false once the item is destroyed, so a late
			// callback does nothing.
			if ((UnityEngine.Object) this != (UnityEngine.Object) null)
			{
				AvatarWindowCtrl window = (AvatarWindowCtrl) ((UnityEngine.Component) this).GetComponentInParent(typeof(AvatarWindowCtrl));
				if ((UnityEngine.Object) window != (UnityEngine.Object) null)
				window.close();
			}
		}));
	}

	/// <summary>
	/// Ignores the arguments the callback is invoked with.
	/// </summary>
	private sealed class ActionCallable : ICallable {
		private readonly Action _action;
		public ActionCallable(Action action)
		{
			_action = action;
		}
		public object Call(object[] args)
		{
			_action();
			return null;
		}
	}
}
