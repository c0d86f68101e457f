/*
 * Shows one playing card with a table-specific back and a face loaded on demand. showCard flips it
 * by tweening the back and the front about the vertical axis. revealCard switches between a
 * dimming overlay and a highlight glow. setDepth orders the three layers over the face.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class CardCtrl : MonoEventDispatcher
{
	public ThumbCtrl CardBack;
	public ThumbCtrl CardFront;
	public GameObject Overlay;
	public GameObject Glow;
	
	private bool revealed;
	public string card_id;

	public virtual void Awake () {
		Glow.SetActive(false);
	}
	
	public virtual void init(Hashtable tableConf){
		CardBack.setUrl(Util.getTableImage(tableConf, "th_crd"));
	}
	
	public virtual void showCard(Hashtable cardConf, bool doAnimate){
		card_id = (string)cardConf["item_id"];
		getTexture(cardConf);
		float delay = 0.2f;
		// Without animation the delay is zero, so both tweens finish immediately and the face
		// simply replaces the back.
		if(doAnimate)
			SoundController.instance.Play("SHOW_CARD");
		else
			delay = 0;
		Quaternion endRotation = Quaternion.identity;
		endRotation.eulerAngles = Vector3.right*0 + Vector3.up*90 + Vector3.forward*0;
		// The back turns from 0 to 90 degrees, edge-on, over the delay.
		TweenRotation tweenRotationBack = TweenRotation.Begin(CardBack.gameObject,delay,endRotation);
		tweenRotationBack.from = Vector3.right*0 + Vector3.up*0 + Vector3.forward*0;
		Quaternion endRotationFront = Quaternion.identity;
		endRotationFront.eulerAngles = Vector3.right*0 + Vector3.up*0 + Vector3.forward*0;
		// The front turns from -90 to 0 over the same time but starts only after the delay, so it
		// appears once the back has vanished edge-on.
		TweenRotation tweenRotationFront = TweenRotation.Begin(CardFront.gameObject,delay,endRotationFront);
		tweenRotationFront.from = Vector3.right*0 + Vector3.up*-90 + Vector3.forward*0;
		tweenRotationFront.delay = delay;
	}

	public virtual void getTexture(Hashtable cardConf){
		CardFront.setUrl(Util.getThumb(cardConf));
	}
	
	public virtual void revealCard(bool state){
		Overlay.SetActive(!state);
		Glow.SetActive(state);
	}
	
	public virtual void setDepth(int depth){
		this.gameObject.GetComponent<UIWidget>().depth = depth;
		// Back, overlay and glow sit one depth above the face, so the back hides the face until it
		// turns away.
		CardBack.GetComponent<UITexture>().depth = depth + 1;
		CardFront.GetComponent<UITexture>().depth = depth;
		Overlay.GetComponent<UISprite>().depth = depth + 1;
		Glow.GetComponent<UISprite>().depth = depth + 1;
	}
	
}
