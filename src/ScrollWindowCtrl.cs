/*
 * Scrolling popup window. It receives its options through the show message, then renders tabs,
 * instantiates the listed widget prefabs under ContentTable and sets or hides the title. Panel
 * depths are layered above the window's own depth. After widgets are added, the table is laid out
 * and the scroll view is reset on a short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Array = UnityScript.Lang.Array;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class ScrollWindowCtrl : ClosableWindowCtrl
{
	 public GameObject ScrollView;
	
	 public UIPanel StaticPanel;
	
	 public UITable ContentTable;
	
	 public UILabel TitleLabel;
	
	 public TabsWidgetCtrl TabsWidget;
	
	 private Array instances;
	
	 public virtual void  setOptions (Hashtable options)
	 {
		
		 if (TabsWidget) renderTabs(options);
		
		 // Each call adds to the children already under ContentTable; none are removed.
		 if ((Array) options["widgets"] != null) renderWidgets((Array) options["widgets"]);
		
		 if (TitleLabel)
		 {
			 if (!RuntimeServices.EqualityOperator(options["title"], null))
			 {
				 TitleLabel.text = (options["title"] as String);
			 }
			 else
			 {
			     TitleLabel.gameObject.SetActive(false);
			 }
		 }
	 }
	
	 private void  renderTabs (Hashtable options)
	 {
			TabsWidget.setOptions(options);
	 }
	
	 private void  renderWidgets (Array items)
	 {
		 instances = new Array();
		 {
		     foreach (object item in items)
		     {
		         System.Collections.Hashtable _params = (System.Collections.Hashtable) item;
		         object _options = _params["options"];
		         // Each entry must supply a "prefab"; its "options" are sent only when present.
		         GameObject _cInstance = Util.createInstance((GameObject) _params["prefab"], ContentTable.gameObject);
		         if (!RuntimeServices.EqualityOperator(_options, null))
		         {
		             _cInstance.SendMessage("setOptions", _options);
		         }
		         instances.Add(_cInstance);
		     }
		 }
		 resetScroll();
	 }
	
	 /// <summary>
	 /// Example: depth 10 gives the scroll panel 12, the static panel 15, the tabs 16 and each
	 /// content widget 12.
	 /// </summary>
	 public override void  updateDepth (int depth)
	 {
		 base.updateDepth(depth);
		 ((UIPanel) ScrollView.GetComponent(typeof(UIPanel))).depth = (depth + 2);
		 StaticPanel.depth = (depth + 5);
		 if (TabsWidget)
		 ((TabsWidgetCtrl) TabsWidget.GetComponent(typeof(TabsWidgetCtrl))).updateDepth((depth + 6));
		 {
		     for (int i = 0; i < ContentTable.transform.childCount; i++)
		     {
		         ScrollWidgetCtrl _s = ((ScrollWidgetCtrl) ContentTable.transform.GetChild(i).gameObject.GetComponent(typeof(ScrollWidgetCtrl)));
		         if (_s) _s.updateDepth((depth + 2));
		     }
		 }
		
		 
	 }
	
	 public virtual void  resetScroll ()
	 {
		 StartCoroutine(this._resetScroll());
	 }
	
	 /// <summary>
	 /// The layout and scroll reset run 0.01 s after the call that created the children, not in the
	 /// same call.
	 /// </summary>
	 public virtual System.Collections.IEnumerator _resetScroll ()
	 {
		 yield return new WaitForSeconds(0.01f);
		 ContentTable.Reposition();
         ((UIScrollView) ScrollView.GetComponent(typeof(UIScrollView))).ResetPosition();
	 }
}
