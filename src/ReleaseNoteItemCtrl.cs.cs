/*
 * Displays a release note entry: its message as given, and its t timestamp as relative time
 * through Util.timeAgo. It keeps no other state or behavior.
 */
using UnityEngine;
using System;
using System.Collections;
using Boo.Lang.Runtime;

[Serializable]
public class ReleaseNoteItemCtrl : ScrollWidgetCtrl
{
	public UILabel Message;
	public UILabel TimeLabel;
	private System.Collections.Hashtable _data;

	public virtual void setData(object data)
	{

		this._data 			= data as System.Collections.Hashtable;
		var item 				= this._data["item"] as System.Collections.Hashtable;

		this.Message.text 		= (item["m"] as string);
		this.TimeLabel.text 		=  Util.timeAgo( Boo.Lang.Runtime.RuntimeServices.UnboxInt64(item["t"]) )  ;
	}


}
