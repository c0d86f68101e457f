/*
 * Input row for a new feed message; clicking post disables the navigation UI and passes this
 * widget to the parent FeedWidgetCtrl.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;

[Serializable]
public class FeedPostWidgetCtrl : ScrollWidgetCtrl
{

	public UIInput TxtMessage;
	public UIButton BtnPostComment;


	public virtual void onClickBtnPostComment ()
	{
		DisableSystemUI.DisableNavUI ();

		FeedWidgetCtrl feedWidget = (FeedWidgetCtrl)GetComponentInParent (typeof(FeedWidgetCtrl));
		feedWidget.onClickBtnPostComment (this);
	}

}
