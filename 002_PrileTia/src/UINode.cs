/*
 * Base MonoBehaviour for UI elements that forwards Unity lifecycle messages to overridable hooks
 * and takes a data payload through Init. It also owns a list of linked GameObjects, which it
 * destroys when the list is replaced or when the node itself is destroyed. Init copies the payload
 * into both input and output and lets the subclass veto it. It may then divert to the expired list
 * or set Index before running the init list.
 */
using UnityEngine;
using System;

public class UINode : MonoBehaviour
{
	[HideInInspector] public object InputParameter;
	[HideInInspector] public object OutputParameter;
	[HideInInspector] public int Index;
	public GameObject Owner;
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> InitDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	[HideInInspector] public System.Collections.Generic.List<UIEventDelegate> ExpiredDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
	public bool CheckExpiryDate = false;
	public bool SetIndexByData = false;
	public string ExpiryKey = "expiry";
	protected Transform _transform;
	
	
	protected System.Collections.Generic.List<GameObject> _linkedGO = new System.Collections.Generic.List<GameObject>();

	
	void Awake()
	{
		// Cached before the hook so that subclasses can use _transform in _onAwake.
		_transform = transform;
		_onAwake();
	}
	
	void Start()
	{
		_onStart();
	}
	
	void OnDestroy()
	{
		StopAllCoroutines();
		// Linked objects are destroyed before the subclass hook runs.
		DestroyGO();
		_onDestroy();
	}
	
	void OnEnable()
	{
		_onEnable();
	}
	
	void OnDisable()
	{
		_onDisable();
	}

	void Update()
	{
		_onUpdate();
	}
	
	public void Init(object parm)
	{
		OutputParameter = InputParameter = parm;
		
		if (_onInit(parm))
		{
			if (parm != null && parm is DATASET)
			{
				DATASET d = (DATASET)parm;
				// If the date fails to parse, the node is treated as not expired and
				// initialization continues.
				if (CheckExpiryDate && d.ContainsKey(ExpiryKey) && d[ExpiryKey] != null)
				{
					bool parsed = false;
					DateTime expiryTime = Helper.ConvertDatasetToDateTime(ExpiryKey, d, out parsed);
					if (parsed)
					{
						if (Helper.ServerTimeExpired(expiryTime))
						{
							// Expired nodes skip both the index update and the init list.
							UIEventDelegate.Execute(ExpiredDelegateList);
							return;
						}
					}
				}
				if (SetIndexByData)
				{
					if (d.ContainsKey("index"))
						Index = Convert.ToInt32(d["index"]);
				}
			}
			UIEventDelegate.Execute(InitDelegateList);
		}
	}
	
	public virtual void Refresh()
	{}
	
	public void StoreGOList(object data)
	{
		if (data != null && data is DATASET)
		{
			DATASET d = (DATASET)data;
			if (d != null)
			{
				// The list stored under "result" is adopted as the new owned list after the old
				// objects are destroyed.
				System.Collections.Generic.List<GameObject> newGO = (System.Collections.Generic.List<GameObject>)d["result"];
				for (int i = 0; i < _linkedGO.Count; i++)
				{
					if (_linkedGO[i] != null)
						GameObject.Destroy(_linkedGO[i]);
				}
				_linkedGO.Clear();
				_linkedGO = newGO;
			}
		}
	}
	
	public void StoreGO(GameObject go)
	{
		if (go != null)
		{
			if (!_linkedGO.Contains(go))
			{
				_linkedGO.Add(go);
			}
		}
	}
	
	public void DestroyGO()
	{
		for (int i = 0; i < _linkedGO.Count; i++)
		{
			if (_linkedGO[i] != null)
				GameObject.Destroy(_linkedGO[i]);
		}
		_linkedGO.Clear();
	}
	
	protected virtual bool _onInit(object parm)
	{
		return true;
	}
	
	protected virtual void _onAwake()
	{}
	
	protected virtual void _onStart()
	{}
	
	protected virtual void _onUpdate()
	{}
	
	protected virtual void _onDestroy()
	{}	
	
	protected virtual void _onEnable()
	{}
	
	protected virtual void _onDisable()
	{}
}
