using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Page whose content is split into several views driven by ViewActions; the back key and GoBack
/// step back through views before leaving the page.
/// </summary>
public class UIPageMultiView : UIPage
{
	public List<UIAction> ViewActions = new List<UIAction>();	//list of (UIActions) attached to this page object
	public bool AlwaysBackToFirstView = false;
	
	/// <summary>
	/// Index into ViewActions of the view now shown; 0 is the first view, and GoBack only leaves
	/// the page from there.
	/// </summary>
	private int _curViewIndex			= 0; //default value is 0

	protected override bool _onInit(object parm)
	{
		// Reset so a cached page that is shown again starts on its first view.
		_curViewIndex = 0;
		return base._onInit(parm);
	}

	protected override void _handleBackKey() 
	{
		// From any view past the first, the back key is handled here, so CanGoBack does not stop
		// it.
		if (_curViewIndex > 0) 
		{
			// If page has more views, goto previous view instead of going one page back.
			if (!UIPopup.PopupVisible && !UIManager.IsLoading) {
				GoBack (null);
			}
		} 
		else 
		{
			// Default UIPage behaviour
			base._handleBackKey();
		}
	}
	
	public void NextView ()
	{
		// if there are NO (UIActions) attached to this page, doesn't execute the remaining lines below
		if(ViewActions.Count <= 0){
			return;
		}
		
		//get the smaller value between current active (UIActions) index + 1 & (total UIActions attached in this(UIPageMultiView) page's inspector - 1),
		//then asign it to new integer variable(ie: nextViewIndex), asuuming these page having 4 (UIActions) so, (ViewActions.Count -1) = 3
		int nextViewIndex = Mathf.Min(_curViewIndex + 1, ViewActions.Count - 1);
		
		//checks if the new asigned integer variable(nextViewIndex) isn't the same as currently active(UIActions) index,
		//then call the (_activateView) method & asign the (nextViewIndex) to its parameter
		if(nextViewIndex != _curViewIndex){
			_activateView(nextViewIndex);
		}
	}
	
	public void PreviousView ()
	{
		// if there are NO (UIActions) attached to this page, doesn't execute the remaining lines below
		if(ViewActions.Count <= 0){
			return;
		}
		
		//get the bigger value between current active (UIActions) index - 1 & 0,
		//then asign it to new integer variable(ie: PrevViewIndex)
		int PrevViewIndex = Mathf.Max(_curViewIndex - 1, 0);
		
		//checks if the new asigned integer variable(PrevViewIndex) isn't the same as currently active(UIActions) index,
		//then call the (_activateView) method & asign the (PrevViewIndex) to its parameter
		if(PrevViewIndex != _curViewIndex){
			_activateView(PrevViewIndex);
		}
	}
	
	//get the 'index' value from a dataset object, this method will activate the (index) index of (UIActions) of this (UIPageMultiView) page
	public void GotoViewByData (object parm) 
	{
		if(parm != null && parm is DATASET){
			DATASET data = (DATASET)parm;
			if(data.ContainsKey("index")){
				// A missing "index" key leaves the view unchanged; out-of-range values are
				// rejected by GotoView.
				GotoView(Convert.ToInt32(data["index"]));
			}
		}
	}
	
	//this method can be called from any other scripts, asign the (UIActions) index to activate to its parameter (index)
	public override void GotoView (int index)
	{
		// if there are NO (UIActions) attached to this page or (index) is the same as currently active (UIActions) index, doesn't execute the remaining lines below
		if(ViewActions.Count > 0 && index != _curViewIndex && index >= 0 && index < ViewActions.Count){
			_activateView(index);
		}
	}
	
	//this method (_activateView) is called from remaining other methods (eg: NextView, PreviousView, GotoViewByData, GotoView)
	//call the currently active (UIActions) (ie: ViewActions[_curViewIndex].Init) method with its current parameter (ie: ViewActions[_curViewIndex].InputParameter)
	private void _activateView (int index) 
	{
		//update the currently active (UIActions) index into newly asigned paramter (ie: index)
		_curViewIndex = index;
		
		//check if the newly asigned (UIActions) index isn't null before executing its (Init) method with its current parameter
		if(ViewActions[_curViewIndex] != null){
			ViewActions[_curViewIndex].Init (ViewActions[_curViewIndex].InputParameter);
		}
	}

	public override void GoBack (Action<DATASET> onCloseCallback)
	{
		// While a later view is shown, the page stays open and only the view changes;
		// onCloseCallback is used only when leaving the page.
		if(_curViewIndex > 0){
			if(AlwaysBackToFirstView){
				GotoView(0);
			}
			else{
				PreviousView();
			}
		}
		else{
			base.GoBack(onCloseCallback);
		}
	}
	
}
