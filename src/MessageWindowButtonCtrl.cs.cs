/*
 * A single button in a message window. It shows its item text as the label and reports its row
 * index to the enclosing MessageWindowCtrl when clicked. setPressed forces the button into its
 * pressed look.
 */
using System;
using System.Collections;

[Serializable]
public class MessageWindowButtonCtrl : UnityEngine.MonoBehaviour
{
	#region global variables
	public UILabel Label;
	public UIButton Button;
	Hashtable _data;
	#endregion global variables

	public virtual void setData(object data) {
		_data = data as Hashtable;
		Label.text = (string)((data as Hashtable)["item"]);
	}

	public virtual void onClick() {
		clickMessage();
	}

	void clickMessage() {
		MessageWindowCtrl window = (MessageWindowCtrl) GetComponentInParent(typeof(MessageWindowCtrl));
		// The index is the row's position in the window's button list, and it tells the window
		// which button was chosen.
		window.onClickButton(Convert.ToInt32(_data["index"]));
	}
	public virtual void setPressed() {
	 	Button.SetState(UIButtonColor.State.Pressed, true);
	}
}
