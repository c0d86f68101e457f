/*
 * Pops up a signed amount at a given position: green with "+" for a gain, red with "-" otherwise.
 * It grows for half a second, then fades for half a second, then destroys itself.
 */
using UnityEngine;

[System.Serializable]
public class ValueChangeCtrl : MonoBehaviour
{
	public UILabel Value;
	public virtual void show(long diff, Vector3 pos){
		gameObject.transform.localPosition = pos;
		if(diff > 0){
			Value.color = Util.getColor(46, 184, 46, 255);
			Value.text = "+" + Util.formatCash(diff);
		}else{
			Value.color = Util.getColor(230, 46, 0, 255);
			// The negative amount is flipped to positive before formatting; a zero diff also lands
			// here and shows as "-0".
			Value.text = "-" + Util.formatCash(diff * -1);
		}
		// Scales from 0.8 to 1.2; when it finishes, fadeObject starts the fade.
		TweenScale tweenScale = TweenScale.Begin(gameObject, 0.5f, new Vector3(1.2f, 1.2f, 1.2f));
		tweenScale.from = new Vector3(0.8f, 0.8f, 0.8f);
		EventDelegate.Set (tweenScale.onFinished, fadeObject);
	}
	
	public virtual void fadeObject(){
		TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.5f, 0f);
		tweenAlpha.from = 1;
		// The fade's finish triggers destruction, so each popup removes itself.
		EventDelegate.Set (tweenAlpha.onFinished, destroyObject);
	}
	
	public virtual void destroyObject(){
		Destroy(gameObject);
	}
}
