/*
 * Runs a scripted dialogue inside a popup. The init parameter names speech entries, and each one
 * is looked up in the speech repo for its speaker ids, positions, animations and localized name
 * and text. The speaker models named by those entries load asynchronously into a cache keyed by
 * speaker id. The first speech appears once every load callback has arrived, or at once when no
 * speaker is needed. Each later ShowSpeech call advances one entry, placing up to two cached
 * speakers in their holders and moving the name plate toward the active side; a call after the
 * last entry closes the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UISpeechPopup : UIPopup
{
	// Speech data structure
	private class SpeechInfo
	{
		public int ID;
		public string SpeakerName;
		public string Text;
		public bool ShowSpeaker;
		/// <summary>
		/// Speaker ids in slot order: index 0 goes to the first holder and index 1 to the second,
		/// and an id of 0 or less leaves that slot empty.
		/// </summary>
		public List<int> Speakers		= new List<int>();
		/// <summary>
		/// ShowSpeech compares this with the slot index, not with a speaker id, so 0 highlights the
		/// first slot.
		/// </summary>
		public int ActiveSpeaker;				// Speaker with word highlighted
		public int ActiveSpeakerPos		= 0;	// Speaker posigion. 0 is to the left, 1 is to the right
		public List<string> SpeakerAnim	= new List<string>();
		/// <summary>
		/// Per-slot ids handed to UIRaiseEvent for the entity shown in that slot.
		/// </summary>
		public List<int> SpeakerPos		= new List<int>();
		public float xAdjustPercent		= 0;
		public float yAdjustPercent		= 0;
	}


	// Fields
	public int SpeechBGMinHeight			= 120;
	public bool SetToHolderLayer			= false;	// Whether to set speaker to layer of the holder their are asigned to.

	public Color ActiveSpeakerColor			= Color.white;
	public Color NonActiveSpeakerColor		= Color.gray;

	public Transform SpeechGroup;
	public UILabel SpeechText;
	public UILabel SpeechNameText;
	public UISprite SpeechBG;
	public UISprite SpeechNameBG;
	public List<Transform> SpeakerHolders	= new List<Transform>();
	
	/// <summary>
	/// Index of the next speech to display, not of the one on screen; ShowSpeech increments it
	/// after drawing.
	/// </summary>
	private int _curSpeechIndex 			= 0;
	private List<int> _speakerIdList 		= new List<int>();
	private List<SpeechInfo> _speechList 	= new List<SpeechInfo>();

	/// <summary>
	/// Entities shown for the current speech, one per slot and possibly null; ShowSpeech hides them
	/// before drawing the next speech.
	/// </summary>
	private List<Entity> _curSpeakers		= new List<Entity>();
	private Vector3 _speechNameBGLocalPos 	= Vector3.zero;
	private float _speechNameBGWidth		= 0;

	/// <summary>
	/// Loaded speaker entities by speaker id. _loadInitParameter does not clear this, so it
	/// persists across re-inits until destroy.
	/// </summary>
	private Dictionary<int, Entity> _speakerCache = new Dictionary<int, Entity>();
	/// <summary>
	/// Counts completed load callbacks; the first speech starts when this equals
	/// _speakerIdList.Count.
	/// </summary>
	private int _numSpeakersLoaded			= 0;

	//==============================================================//
	// Main Lifecycle Methods
	//==============================================================//
	protected override void _onAwake ()
	{
		if(SpeechNameBG != null){
			// Authored name plate position and width, the base from which ShowSpeech offsets the
			// plate left or right.
			_speechNameBGLocalPos	= SpeechNameBG.transform.localPosition;
			_speechNameBGWidth		= SpeechNameBG.width;
		}
		base._onAwake ();
	}
	
	protected override void _loadInitParameter(object parm)
	{
		// Runs on each init that carries a parameter, so the speech list, unique speaker ids and
		// load count are reset here while the speaker cache is kept.
		_curSpeechIndex = 0;
		_speechList.Clear();
		_speakerIdList.Clear();
		_numSpeakersLoaded = 0;

		DATASET data = null;
		// Accepts either a single DATASET or a list of them, and only the first entry of a list is
		// read.
		if(parm != null && parm is List<DATASET>){
			List<DATASET> dsList = (List<DATASET>)parm;
			if(dsList.Count > 0){
				data = dsList[0];
			}
		}
		else if(parm != null && parm is DATASET){
				data = (DATASET)parm;
		}

		// Load data
		if(data != null){
			List<DATATABLE> speechTableList = data.GetTableList("speech");
			DATATABLE table = null;
			int id = 0;

			if(speechTableList != null){
				for(int i=0; i<speechTableList.Count; i++){
					SpeechInfo speech = new SpeechInfo();
					speech.ID = Convert.ToInt32(speechTableList[i].GetValue("id"));
				
					// Load from repo
					table = RepoManager.GetRepoDataTable(RepoManager.Instance.SpeechRepoID, speech.ID);
					if(table != null){
						speech.ShowSpeaker			= Convert.ToBoolean(table.GetValue("showSpeaker"));
						speech.xAdjustPercent		= Convert.ToSingle(table.GetValue("xAdjustPercent"));
						speech.yAdjustPercent		= Convert.ToSingle(table.GetValue("yAdjustPercent"));

						// Process speaker
						if(speech.ShowSpeaker){
							// Speaker ids
							string speakerId = table.GetValue("speakerID");
							// speakerID is a comma-separated list; for example "3, 7" gives
							// Speakers [3, 7]. Each id enters _speakerIdList once, so a speaker
							// shared by several speeches is loaded only once.
							string[] speakerList = speakerId.Split(',');
							id = 0;
							for(int j=0; j<speakerList.Length; j++){
								id = Convert.ToInt32(speakerList[j].Trim());
								if(j < speakerList.Length){
									speech.Speakers.Add(id);
								}
								
								// Added to list if not previously loaded
								if(!_speakerIdList.Contains(id)){
									_speakerIdList.Add(id);
								}
							}
							
							// Process spakers position
							string speakerPos	= table.GetValue("speakerPos");
							string[] posList	= speakerPos.Split(',');
							for(int j=0; j<posList.Length; j++){
								speech.SpeakerPos.Add (Convert.ToInt32(posList[j].Trim()));
							}
							
							// Play speaker animation
							string speakerAnim	= table.GetValue("speakerAnim");
							string[] animList	= speakerAnim.Split(',');
							for(int j=0; j<animList.Length; j++){
								speech.SpeakerAnim.Add (animList[j].Trim());
							}
							
							// Active speaker, the one with subtitle highlight
							string activeSpeaker = table.GetValue("activeSpeaker");
							speech.ActiveSpeaker = Convert.ToInt32(activeSpeaker);
							
							// Where is the active speaker, 0 is to the left
							string activeSpeakerPos = table.GetValue("activeSpeakerPos");
							speech.ActiveSpeakerPos = Convert.ToInt32(activeSpeakerPos);
						}
					}
					
					// Load language
					speech.SpeakerName = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.SpeechRepoID, speech.ID, "speakername"));
					speech.Text = LanguageManager.ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.SpeechRepoID, speech.ID, "language"));
					
					// Handle text replacement
					List<string> replaceStringList = new List<string> ();
					speech.SpeakerName = LanguageManager.ReplaceCharWithString(speech.SpeakerName, replaceStringList, '#');
					speech.Text = LanguageManager.ReplaceCharWithString(speech.Text, replaceStringList, '#');
					
					// Add to list
					_speechList.Add(speech);
				}
			}
		}
		
		// Preload speakers; with none to load, the first speech shows at once
		if(_speakerIdList.Count == 0){
			// With nothing to load, no callback will start the first speech, so it is shown here.
			if(_speechList.Count > 0){
				ShowSpeech ();
			}
		}
		else{
			_preloadSpeakers ();
		}
	}

	private void _preloadSpeakers ()
	{
		List<DATASET> speakerData;
		for(int i=0; i<_speakerIdList.Count; i++){
			speakerData = RepoManager.GetRepoData(RepoManager.Instance.SpeakerRepoID, _speakerIdList[i]);
			
			// Load data from speaker repo id
			if(speakerData.Count > 0){
				string path	= speakerData[0].ContainsKey("path") ? (string)speakerData[0]["path"] : null;
				string bundle = speakerData[0].ContainsKey("bundle") ? (string)speakerData[0]["bundle"] : null;
				// The speaker id rides along as the callback parameter, so _doneLoadSpeaker knows
				// which cache key the asset belongs to.
				ResourceManager.Load(path, bundle, false, _doneLoadSpeaker, _speakerIdList[i], false);
			}
		}
	}

	protected override void _onDestroy ()
	{
		base._onDestroy ();

		Entity entity = null;
		// Remove speaker caches
		foreach(KeyValuePair<int, Entity> entry in _speakerCache){
			entity = entry.Value;
			if(entity != null){
				// Destroys the instantiated speaker objects, which ShowSpeech may have reparented
				// into the holders.
				GameObject.Destroy(entity.gameObject);	// Remove game object
			}
		}
		_speakerCache.Clear();
	}


	//==============================================================//
	// Util Methods
	//==============================================================//
	public void ShowSpeech ()
	{
		if(_curSpeechIndex < _speechList.Count){
			for(int i=0; i<_curSpeakers.Count; i++){
				if(_curSpeakers[i] != null){
					_curSpeakers[i].gameObject.SetActive(false);
				}
			}
			_curSpeakers.Clear();

			SpeechInfo speech = _speechList[_curSpeechIndex];
			if(speech.ShowSpeaker){
				Entity entity = null;
				// At most two speakers are shown, with slot i going to SpeakerHolders[i]. A null
				// entity is still added to _curSpeakers, and the hiding loop skips it.
				for(int i=0; i<Mathf.Min(2, speech.Speakers.Count); i++){
					entity = _showSpeaker(speech.Speakers[i]);
					if(entity != null){
						if(i < SpeakerHolders.Count){
							entity.CacheTransform.parent = SpeakerHolders[i];
						}
						entity.CacheTransform.localPosition = Vector3.zero;
						entity.CacheTransform.rotation = Quaternion.identity;
						entity.gameObject.SetActive(true);

						// Change layer
						if(SetToHolderLayer){
							Helper.SetTransformHierarchyLayer(entity.CacheTransform, SpeakerHolders[i].gameObject.layer);
						}

						// Execute position raise
						if(i < speech.SpeakerPos.Count){
							UIRaiseEvent.RaiseEventByID(speech.SpeakerPos[i], entity.gameObject);
						}

						// Execute animation
						if(i < speech.SpeakerAnim.Count){
							entity.PlayAnim(speech.SpeakerAnim[i]);
						}

						// Change speaker color
						entity.SetSkinMeshColor(speech.ActiveSpeaker == i ? ActiveSpeakerColor : NonActiveSpeakerColor);
					}
					_curSpeakers.Add(entity);
				}
			}
			
			SpeechNameText.text = speech.SpeakerName;
			SpeechText.text = speech.Text;

			if(SpeechNameBG != null){
				// The offset is ±0.95 of half the free width. With a 1000-wide screen and a
				// 200-wide plate, ActiveSpeakerPos 0 moves the plate 380 units left and 1 moves it
				// 380 units right.
				SpeechNameBG.transform.localPosition = _speechNameBGLocalPos + ((speech.ActiveSpeakerPos <= 0 ? -0.95f : 0.95f)*Vector3.right * (UIManager.ScreenSize[0] - _speechNameBGWidth) *0.5f);
			}
			// Advances after drawing, so the next call shows the following speech; a call past the
			// last one closes the popup through Deactivate.
			_curSpeechIndex++;
		}
		else{
			Deactivate();
		}
	}

	private Entity _showSpeaker (int id)
	{
		// Ids of 0 or less mark an empty slot, and an id not yet cached also yields null.
		if(id <= 0){
			return null;
		}
		if(_speakerCache.ContainsKey(id)){
			return _speakerCache[id];
		}
		return null;
	}

	private void _doneLoadSpeaker (List<AssetBundleItemInfo> obj, object parm)
	{
		if(obj != null && obj.Count > 0){
			int id = Convert.ToInt32(parm);

			// Instantiated hidden; ShowSpeech activates it when its slot is drawn.
			GameObject go = GameObject.Instantiate(obj[0].Obj) as GameObject;
			Entity ent = go.GetComponent<Entity>();
			go.SetActive(false);
			
			if(_speakerCache.ContainsKey(id)){
				// An id already cached from earlier data keeps its existing entity.
				GameObject.Destroy(go);
			}
			else if(ent != null){
				_speakerCache.Add(id, ent);
			}
			// Counts this load even when the instance was discarded as a duplicate or had no
			// Entity.
			_numSpeakersLoaded++;
		}

		// Start once all loaded
		if(_numSpeakersLoaded == _speakerIdList.Count){
			ShowSpeech ();
		}
	}
}
