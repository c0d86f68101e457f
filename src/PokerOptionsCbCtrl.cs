using UnityEngine;

[System.Serializable]
public class PokerOptionsCbCtrl : MonoBehaviour
{
	public GameObject CbFold;
	public GameObject CbCheck;
	public GameObject CbCallAny;
	
	

	/// <summary>
	/// Returns the action code of the first ticked pre-select box, checked in the order fold,
	/// check, call any, or null when none is ticked.
	/// </summary>
	public virtual string getOption () {
		
		// Fold Option
		if(CbFold.GetComponent<UIToggle>().value)
			return "fld";
		
		// Check Option
		if(CbCheck.GetComponent<UIToggle>().value)
			return "ch";
		
		// Call Any Option
		if(CbCallAny.GetComponent<UIToggle>().value)
			return "cla";
		
		return null;
	}
	
}
