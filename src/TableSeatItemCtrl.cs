/*
 * Places one seat image around the table and picks its artwork. setData stores the table config
 * and seat index, chooses the image, and sets the seat's local position. moveSeatForward then
 * slides the image along the line from the table centre through the seat.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class TableSeatItemCtrl : MonoBehaviour
{
	public ThumbCtrl Thumb;
	private Hashtable _tableConf = new Hashtable();
	private int _index;
	private Vector3 _pos_org;
	public virtual void setData(Hashtable tableConf, int index, Vector3 pos)
	{
		_index = index;
		_tableConf = tableConf;
		setThumb();
		setPosition(pos);
	}
	/// <summary>
	/// Seats past the halfway point reuse the image of their mirror seat and are flipped
	/// horizontally. With C.mpc set to 9, index 6 is greater than 4, so it uses "s3" flipped, while
	/// index 3 uses "s3" unflipped.
	/// </summary>
	private void setThumb()
	{
		int max_players = Util.getInt(_tableConf, "C.mpc", 0);
		string image_key = "s" + _index.ToString();
		if (_index > max_players / 2)
		{
			image_key = "s" + (max_players - _index).ToString();
			((UITexture)Thumb.GetComponent(typeof(UITexture))).flip = UIBasicSprite.Flip.Horizontally;
		}
		Thumb.atlas_name = "table_" + _tableConf["item_id"];
		Thumb.setUrl(Util.getTableImage(_tableConf, image_key));
	}
	private void setPosition(Vector3 pos)
	{
		_pos_org = pos;
		gameObject.transform.localPosition = pos;
	}
	/// <summary>
	/// Moves the Thumb by dist along the seat's own angle from the centre over 0.5 seconds. A dist
	/// of 0 returns it to the seat's origin. Indices 0, 1, 4, 5 and 8 keep x at 0, so they move
	/// only up or down.
	/// </summary>
	public virtual void moveSeatForward(float dist)
	{
		Vector3 localPosition = gameObject.transform.localPosition;
		float angle = Mathf.Atan2(localPosition.y, localPosition.x);
		Vector3 position = new Vector3(dist * Mathf.Cos(angle), dist * Mathf.Sin(angle), 0f);
		if (RuntimeServices.op_Member(_index, new int[] { 0, 1, 4, 5, 8 }))
		{
			position.x = 0f;
		}
		TweenPosition.Begin(Thumb.gameObject, 0.5f, position);
	}
}
