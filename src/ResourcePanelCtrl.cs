/*
 * Shows the user's coin total and animates it to each new value over one second. After the first
 * update, it also shows the gain or loss through PlayModeComponentsCtrl.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class ResourcePanelCtrl : MonoBehaviour
{
	public GameObject Value;
	private long user_coins;
	private bool init_done;
	private long from_val;
	private long to_val;
	
	public virtual void updateValue(Hashtable @params){
		
		// The tween runs from the value shown last time to the new one, so each update begins
		// where the previous ended.
		from_val = user_coins;
		to_val = System.Convert.ToInt64(@params["value"]);
		
		Hashtable ht = new Boo.Lang.Hash();
		ht["from"] = 0f;
		ht["to"] = 1f;
		// iTween drives progress from 0 to 1 over one second and calls onValueUpdate with it.
		ht["time"] = 1;
		ht["onUpdate"] = "onValueUpdate";
		
		iTween.ValueTo (gameObject, ht);
		
		long temp = user_coins;
		user_coins = System.Convert.ToInt64(@params["value"]);
		
		// The first value after start or Reset only sets the total, without a change popup.
		if (init_done)
			PlayModeComponentsCtrl.instance.showChange(user_coins - temp , "c");
		else
			init_done = true;
	}
	
	public virtual void onValueUpdate(float progress) {
		// Example: from 1000 to 1500 at progress 0.5 shows 1250.
		long val = (long)(from_val + (to_val - from_val) * progress);
		Value.GetComponent<UILabel>().text = "$" + Util.formatCash(val);
	}
	
	public virtual void Reset(){
		user_coins=0;
		init_done=false;
	}
}
