/*
 * Wraps countdown timers and server-time helpers for UI nodes. StartTimer creates a Timer of
 * TimerLength, which can be set from the init dataset. The timer reports the remaining time to the
 * update delegates as whole units or as a colon-separated clock string, then runs the done
 * delegates on completion. GetServerTime and ConvertToLocalTime publish a date as a dataset of its
 * parts plus the DateTime itself under DateTimeKey, which ServerTimeExpired and ConvertToLocalTime
 * read back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIActionTimer : UIAction 
{
    public string TimerKey = "timerlength";
    public string DateTimeKey = "datetime";

    public float TimerLength = 0;
    public bool Repeat = false;

    public bool ConvertToHrMinSecs = false;
	
	[HideInInspector]
	public List<UIEventDelegate> TimerUpdateDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> TimerDoneDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> ServerTimeDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> ToLocalTimeDelegateList = new List<UIEventDelegate>();

    /// <summary>
    /// Holds every timer started and not yet finished or stopped. Repeating timers stay here until
    /// StopTimer.
    /// </summary>
    List<Timer> _timerList = new List<Timer>();
    /// <summary>
    /// Shared by all running timers and replaced on each StartTimer, so the latest start decides
    /// which dataset the update delegates receive.
    /// </summary>
    private DATASET _outputData = null;

    protected override bool _onInit(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(TimerKey))
            {
                // Convert.ToSingle accepts numbers or numeric strings, so "30" gives 30. The new
                // length applies only to timers started afterwards.
                TimerLength = Convert.ToSingle(inputData[TimerKey]);
            }
        }

        return true;
    }

    protected override void _onDestroy ()
    {
        StopTimer();
        base._onDestroy ();
    }

    public void StartTimer()
    {
        _outputData = new DATASET();
        // Until the first update the entry holds the raw float length. Updates replace it with an
        // int or a string.
        _outputData.Add("timervalue", TimerLength);

        System.Action<float> updateFunc = _onTimerUpdate;
        // With no update listeners, null is passed so the timer gets no update callback.
        if (TimerUpdateDelegateList.Count <= 0)
        {
            updateFunc = null;
        }

        // Each call adds another timer, so calling StartTimer twice runs two timers side by side
        // until StopTimer.
        Timer newTimer = new Timer(TimerLength, Repeat, 0, true, _onTimerComplete, updateFunc);
        _timerList.Add(newTimer);
        newTimer.Start();
    }

    public void StopTimer()
    {
        for (int i = 0; i < _timerList.Count; i++)
        {
            _timerList[i].Destroy();
        }
        _timerList.Clear();
    }

    public void GetServerTime()
    {
        DateTime dt = GameClientMgr.GetServerTime();
        DATASET outputData = new DATASET();
        outputData.Add("year", dt.Year);
        outputData.Add("month", dt.Month);
        outputData.Add("day", dt.Day);
        outputData.Add("hour", dt.Hour);
        outputData.Add("minute", dt.Minute);
        outputData.Add("second", dt.Second);
        outputData.Add("milisecond", dt.Millisecond);
        outputData.Add("shorttimestring", dt.ToShortTimeString());
        outputData.Add(DateTimeKey, dt);
        
        OutputParameter = outputData;
        UIEventDelegate.Execute(ServerTimeDelegateList);
    }

    public void ConvertToLocalTime(object parm)
    {
        DATASET outputData = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(DateTimeKey) && inputData[DateTimeKey] != null)
            {
                //convert to local time
                DateTime dt = (DateTime)inputData[DateTimeKey];
                // The offset from Helper.ServerTimeDifference is added to the DateTime. If the key
                // is missing, the delegates still run with an empty dataset.
                DateTime convertDt = dt.Add(Helper.ServerTimeDifference);

                outputData.Add("year", convertDt.Year);
                outputData.Add("month", convertDt.Month);
                outputData.Add("day", convertDt.Day);
                outputData.Add("hour", convertDt.Hour);
                outputData.Add("minute", convertDt.Minute);
                outputData.Add("second", convertDt.Second);
                outputData.Add("milisecond", convertDt.Millisecond);
                outputData.Add("shorttimestring", convertDt.ToShortTimeString());
                outputData.Add(DateTimeKey, convertDt);
            }
        }

        OutputParameter = outputData;
        UIEventDelegate.Execute(ToLocalTimeDelegateList);
    }

    public bool ServerTimeExpired(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(DateTimeKey) && inputData[DateTimeKey] != null)
            {
                DateTime serverTime = (DateTime)inputData[DateTimeKey];
                return Helper.ServerTimeExpired(serverTime);
            }
        }
        // Anything that does not carry a DateTime under DateTimeKey counts as not expired.
        return false;
    }

    void _onTimerUpdate (float timeLeft)
    {
        if (!ConvertToHrMinSecs)
        {
            _outputData["timervalue"] = Mathf.FloorToInt(timeLeft);
        }
        else
        {
            // Example: timeLeft 90061.7 floors to 90061. One day of 86400 leaves 3661, giving 1
            // hour, 1 minute, 1 second and "01:01:01:01". Below one day the day field is left out,
            // so 3725 gives "01:02:05".
            int time = Mathf.FloorToInt(timeLeft);
            int days = time / (60 * 60 * 24);
            time = time - days * (60 * 60 * 24);
            int hours = time / (60 * 60);
            time -= hours * (60 * 60);
            int mins = time / 60;
            time -= mins * 60;
            int secs = time;
            
            string str = string.Empty;
            
            if (days > 0)
            {
                str = (days<10?"0":string.Empty) + days + ":";
            }
            str += (hours<10?"0":string.Empty) + hours + ":" + (mins<10?"0":string.Empty) + mins + ":" + (secs<10?"0":string.Empty) + secs;
            _outputData["timervalue"] = str;
        }

        OutputParameter = _outputData;

        UIEventDelegate.Execute(TimerUpdateDelegateList);
    }

    void _onTimerComplete (Timer timer)
    {
        // A repeating timer is kept for its next cycle. A one-shot timer is destroyed and dropped
        // from the list before the done delegates run.
        if (!Repeat)
        {
            timer.Destroy();
            _timerList.Remove(timer);
        }
        UIEventDelegate.Execute(TimerDoneDelegateList);
    }
}
