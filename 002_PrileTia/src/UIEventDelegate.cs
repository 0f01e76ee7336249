/*
 * Holds an inspector-configured target and method name, and invokes that method through
 * reflection. It passes the sender node and its output payload when the method's signature asks
 * for them. Execute fires a list of these in order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;


[System.Serializable]
public class UIEventDelegate
{
	[System.NonSerialized] public int methodIndex = -1;
	[SerializeField] public MonoBehaviour NotifyGO;
	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] public UINode Sender;
	
	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; }
	}
	
	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; }
	}
		
	protected void execute ()
	{
		if (mTarget != null && !string.IsNullOrEmpty(methodName))
		{
            // Only a public method with this exact name is found. A null result makes the call a
            // silent no-op.
            MethodInfo method = mTarget.GetType().GetMethod(methodName);
            if (method != null)
            {
                ParameterInfo[] pis = method.GetParameters();
                object[] args = null;
                // One parameter of type object gets the payload. Two parameters, a
                // UINode-compatible type followed by object, get the sender and the payload. Any
                // other shape passes no arguments, which suits parameterless methods and otherwise
                // makes Invoke throw. Sender must be set when parameters are used.
                if (pis.Length == 1 && pis[0].ParameterType.IsAssignableFrom(typeof(object)))
                {
                    args = new object[] { Sender.OutputParameter };
                }
                else if (pis.Length == 2)
                {
                    if (pis[0].ParameterType.IsAssignableFrom(typeof(UINode)) || pis[0].ParameterType.IsSubclassOf(typeof(UINode)))
                    {
                        if (pis[1].ParameterType.IsAssignableFrom(typeof(object)))
                        {
                            args = new object[] { Sender, Sender.OutputParameter };
                        }
                    }
                }
				
				try
				{
	                method.Invoke(mTarget, args);
				}
				catch (Exception e)
				{
					Debug.Log(mTarget+" : "+methodName);
					// Reflection wraps exceptions thrown by the target method, so the inner
					// message is the useful one. The exception is still rethrown, so Execute stops
					// at the first failing entry.
					if (e.InnerException != null)
					   	Debug.LogError(e.InnerException.Message);
					else
						Debug.LogError(e.Message);
					throw e;
				}
            }
		}
	}
	
	public static void Execute(List<UIEventDelegate> list)
	{
		for (int i = 0; i < list.Count; i++)
			list[i].execute();
	}	
}
