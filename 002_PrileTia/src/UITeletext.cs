/*
 * Scrolls a queue of text messages across a scroll view as a ticker, either leftward or upward.
 * Init resets the geometry from the panel size and appends messages from the payload.
 * StartTeletext creates a label clone and an empty proxy object for each message that lacks one,
 * then tweens all of them in parallel toward the far edge. A proxy reaching the edge fires the
 * visible list. Each label's tween runs one label length further so the label leaves the view,
 * after which _onMessageDone drops the head of the queue and fires the done list.
 */
using UnityEngine;
using Holoville.HOTween;

public class UITeletext : UIBase
{
	public UIScrollView ScrollView;
	public UILabel TextLabel;
	public UISprite BG;

	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnMessageVisibleEventDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> OnMessageDoneEventDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	public string MessageListKey = "list";
	public string MessageKey = "message";
	public TELETEXT_SCROLLDIR ScrollType = TELETEXT_SCROLLDIR.HORIZONTAL;
	public float ScrollingTime = 5f;
	public string SeparatorText = string.Empty;
	public System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();
	
	Vector2 _scrollviewSize;
	float _scrollSize;
	float _totalLabelSize;
	Sequence _scrollingSeq;
	Sequence _scrollingProxySeq;
	Vector3 startPos;
	Vector3 scrollDir;
	
	bool _doneInit;
	System.Collections.Generic.List<GameObject> _labelProxy = new System.Collections.Generic.List<GameObject>();
	System.Collections.Generic.List<UILabel> _labels = new System.Collections.Generic.List<UILabel>();
	System.Collections.Generic.List<float> _labelSizeList = new System.Collections.Generic.List<float>();

	
	protected override bool _onInit (object parm)
	{
		_initTeletext();
		if (parm != null && parm is DATASET)
		{
			DATASET d = (DATASET)parm;
			AddMessageByData(parm);
			_handleInit(d);
		}
		return true;
	}

	protected virtual void _handleInit(DATASET data)
	{
	}

	public void AddMessageByData(object parm)
	{
		if (parm != null && parm is DATASET)
		{
			DATASET d = (DATASET)parm;
			if (d.ContainsKey(MessageListKey))
			{
				// A list under the list key and a single message under the message key can both be
				// present. Both are appended to the existing queue, list first.
				System.Collections.Generic.List<string> list = (System.Collections.Generic.List<string>)d[MessageListKey];
				Messages.AddRange(list.ToArray());
			}
			if (d.ContainsKey(MessageKey))
			{
				string message = (string)d[MessageKey];
				Messages.Add(message);
			}
		}
	}

	
	public void StartTeletext()
	{
		if (!_doneInit)
			_initTeletext();
		
		// Worked example: a horizontal view 800 wide gives startPos (400,0,0) and endPos
		// (-400,0,0).
		Vector3 endPos = scrollDir*_scrollSize*-0.5f;
		UILabel newLabel = null;
		float diff = 0f;
		float distance = 0f;
		
		// Guards the divisions below, which use ScrollingTime as the divisor of distance.
		if (ScrollingTime <= 0)
			ScrollingTime = 0.01f;
		
		if (_scrollingSeq != null)
			_scrollingSeq.Kill();
		if (_scrollingProxySeq != null)
			_scrollingProxySeq.Kill();

		_scrollingProxySeq = new Sequence();
		
		_scrollingProxySeq.autoKillOnComplete = false;
		_scrollingProxySeq.loopType = LoopType.Restart;
		
		_scrollingSeq = new Sequence();	
		_scrollingSeq.autoKillOnComplete = false;
		_scrollingSeq.loopType = LoopType.Restart;
		
		int labelCount = _labels.Count;
		GameObject proxyGO = null;
		for (int i = 0; i < Messages.Count; i++)
		{
			// Messages that already have labels reuse them, so calling again after adding messages
			// leaves running labels in place and only appends new ones.
			if (i >= labelCount)
			{
				newLabel = _createMessage(Messages[i]);
				proxyGO = _labelProxy[_labelProxy.Count-1];
			}
			else
			{
				newLabel = _labels[i];
				proxyGO = _labelProxy[i];
			}
			
			diff = ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ? newLabel.width : newLabel.height;
			
			distance = Vector3.Distance(endPos, proxyGO.transform.localPosition);
			
			// Duration is distance / ScrollingTime, so every tween moves at ScrollingTime units
			// per second. With the example above and ScrollingTime 5, a first label 200 wide
			// brings its proxy to the edge in 800/5 = 160 s and finishes itself in 1000/5 = 200 s.
			_scrollingProxySeq.Insert(0f, HOTween.To(proxyGO.transform, distance / ScrollingTime, 
	                                         new TweenParms().Prop("localPosition", endPos).OnComplete(_onMessageVisible).Ease(EaseType.Linear)));
			
			
			distance = Vector3.Distance(endPos - scrollDir*diff, newLabel.transform.localPosition);
			
			// Equal speeds and labels queued one behind another mean labels finish in queue order.
			// _onMessageDone relies on this by always removing index 0.
			_scrollingSeq.Insert(0f, HOTween.To(newLabel.transform, distance / ScrollingTime, 
	                                     new TweenParms().Prop("localPosition", endPos-scrollDir*diff).OnComplete(_onMessageDone).Ease(EaseType.Linear)));
		}

		// The background is shown only while at least one label exists.
		BG.gameObject.SetActive(_labels.Count > 0);
		
		_scrollingProxySeq.Play();
		_scrollingSeq.Play();		
	}
	
	public void ClearMessages()
	{
		Messages.Clear();
		if (_scrollingSeq != null)
			_scrollingSeq.Kill();
		if (_scrollingProxySeq != null)
			_scrollingProxySeq.Kill();
		
		for (int i = 0; i < _labelProxy.Count; i++)
		{
			GameObject.Destroy(_labelProxy[i]);
			GameObject.Destroy(_labels[i].gameObject);
		}
		
		_labelProxy.Clear();
		_labels.Clear();
		_labelSizeList.Clear();
	}
	
	private void _initTeletext()
	{
		_scrollviewSize = ScrollView.panel.GetViewSize();
		// Vertical mode scrolls along -up, so messages start at the bottom edge and move upward.
		scrollDir = ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ? Vector3.right : -Vector3.up;
		_scrollSize = ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ? _scrollviewSize.x : _scrollviewSize.y;
		startPos = scrollDir*_scrollSize*0.5f;
		_doneInit = true;
	}
	
	private UILabel _createMessage(string message)
	{
		GameObject label_proxy = new GameObject();
		UILabel label = GameObject.Instantiate(TextLabel) as UILabel;
		// Horizontal labels are followed by SeparatorText and vertical ones by a line break. The
		// size is read after the text is set, so it includes them.
		label.text = message + (ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ? SeparatorText : "\n");
		float size = ScrollType == TELETEXT_SCROLLDIR.HORIZONTAL ? label.width : label.height;
		label.name = "label_"+_labels.Count;
		label_proxy.name = "proxy_"+_labels.Count;
		label_proxy.transform.parent = TextLabel.transform.parent;
		label.transform.parent = TextLabel.transform.parent;
		label_proxy.transform.localScale = label.transform.localScale = Vector3.one;
		// Each new label and its proxy start one previous-label size behind the last label's
		// current position, or at startPos when none exist. A label 200 wide at (400,0,0) puts the
		// next one at (600,0,0).
		label_proxy.transform.localPosition = label.transform.localPosition = _labels.Count > 0 ? _labels[_labels.Count-1].transform.localPosition + scrollDir*_labelSizeList[_labelSizeList.Count-1] : startPos;

		_labelProxy.Add(label_proxy);
		_labels.Add(label);
		_labelSizeList.Add(size);
		
		return label;
	}
	
	
	private void _onMessageVisible()
	{
		UIEventDelegate.Execute(OnMessageVisibleEventDelegateList);
	}
	
	private void _onMessageDone()
	{
		if (_labels[0] != null)
			GameObject.Destroy(_labels[0].gameObject);
		if (_labelProxy[0] != null)
			GameObject.Destroy(_labelProxy[0]);
		
		// The four lists stay index-aligned, so all of them lose their head together.
		Messages.RemoveAt(0);
		_labelProxy.RemoveAt(0);
		_labels.RemoveAt(0);
		_labelSizeList.RemoveAt(0);

		BG.gameObject.SetActive(_labels.Count > 0);
		
		UIEventDelegate.Execute(OnMessageDoneEventDelegateList);
	}
	
	protected override void _onDestroy ()
	{
		// Kills both sequences and destroys every label and proxy before the node goes away.
		ClearMessages();
	}
}
