/*
 * Generic message dialog configured through setOptions: a title, the text, a " | "-separated
 * button list rendered by ButtonsList, an optional callback and an optional timeout. A button
 * press, the close button and the timeout each pass an index to the callback and then close the
 * window.
 */
using UnityEngine;
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Collections;


[System.Serializable]
public class MessageWindowCtrl : ClosableWindowCtrl {
	public GameObject MessageWindowButton;
	public UILabel Title;
	public UILabel Message;
	public GameObject ButtonsList;
	public UIButton BtnClose;
	private ICallable _callback;

	public override void setOptions(object options)
	{
		base.setOptions(options);
		object titleValue = (options as Hashtable)["title"];
		if (!(titleValue is string))
		titleValue = RuntimeServices.Coerce(titleValue, typeof(string));
		string title = (string) titleValue;
		object msgValue = (options as Hashtable)["msg"];
		if (!(msgValue is string))
		msgValue = RuntimeServices.Coerce(msgValue, typeof(string));
		string msg = (string) msgValue;
		object buttonsValue = (options as Hashtable)["buttons"];
		if (!(buttonsValue is string))
		buttonsValue = RuntimeServices.Coerce(buttonsValue, typeof(string));
		string buttons = (string) buttonsValue;
		object callbackValue = (options as Hashtable)["callback"];
		if (!(callbackValue is ICallable))
		callbackValue = RuntimeServices.Coerce(callbackValue, typeof(ICallable));
		_callback = (ICallable) callbackValue;
		// When a Title label is assigned, a null or empty title hides it instead of showing a
		// blank line.
		if (Title != null)
		if (title != null && title != String.Empty)
		Title.text = title;
		else
		Title.gameObject.SetActive(false);
		Message.text = msg;
		// Only the boolean true hides the close button; a missing key leaves it visible.
		if (RuntimeServices.EqualityOperator((options as Hashtable)["hide_close"], true))
		BtnClose.gameObject.SetActive(false);
		if (buttons != null)
		{
			// "Yes | No" splits into two button labels, and empty pieces are dropped.
			UnityScript.Lang.Array items = buttons.Split(new string[]{" | "}, StringSplitOptions.RemoveEmptyEntries);
			Hash args = new Hash();
			args.Add("items", items);
			args.Add("componentType", MessageWindowButton);
			ButtonsList.SendMessage("renderItems", args);
			// Repositioning is delayed briefly so the table lays out the buttons that were just
			// rendered.
			Reposition();
		}
		if (!RuntimeServices.EqualityOperator((options as Hashtable)["timeout"], null))
		StartCoroutine(_onTimeOut(RuntimeServices.UnboxSingle((options as Hashtable)["timeout"])));
	}

	public virtual void Reposition()
	{
		StartCoroutine(_Reposition());
	}

	public virtual IEnumerator _Reposition()
	{
		yield return new UnityEngine.WaitForSeconds(0.01f);
		ButtonsList.GetComponent<UITable>().Reposition();
	}

	private IEnumerator _onTimeOut(float delay)
	{
		// The first button is shown pressed one second before the timeout. With a timeout of 5, it
		// is pressed at 4 seconds, and the callback gets 0 and the window closes at 5 seconds.
		yield return new UnityEngine.WaitForSeconds(delay - 1f);
		object instance = ButtonsList.GetComponent<DataListCtrl>().getInstance(0);
		if (!(instance is GameObject))
		instance = RuntimeServices.Coerce(instance, typeof(GameObject));
		GameObject btnInstance = (GameObject) instance;
		if (btnInstance != null)
		btnInstance.GetComponent<MessageWindowButtonCtrl>().setPressed();
		yield return new UnityEngine.WaitForSeconds(1f);
		if (_callback != null)
		_callback.Call(new object[]{0});
		close();
	}

	public virtual void onClickButton(int button_index)
	{
		if (_callback != null)
		_callback.Call(new object[]{button_index});
		close();
	}

	public override void onClickBtnClose()
	{
		// The close button reports index -1, which tells it apart from the list buttons.
		onClickButton(-1);
	}
}
