using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// Rules of the client's UI framework and data classes. Tests that step the frame loop share the
    /// "UnityEngine frame loop" collection so they never run at the same time.
    /// </summary>
    [Collection("UnityEngine frame loop")]
    public class ClientDataTests
    {
        /// <summary>
        /// Allowed difference for float asserts, because timer and tween values are built up from
        /// the per-frame deltas of each step.
        /// </summary>
        const float Tolerance = 0.0001f;

        [Fact]
        public void UISetFlag_FlagIsOffUntilSetAndAfterRemoveOrClear()
        {
            // UISetFlag is used only through static calls, so flags outlive a single test; the ids
            // here are used nowhere else in these tests, and the test ends with ClearAll.
            Assert.False(UISetFlag.CheckFlag(9001));

            UISetFlag.SetFlag(9001, true, "test");
            // The count is kept beside the flag's on/off state and is read back with GetFlagCount.
            UISetFlag.SetFlagCount(9001, 2);
            Assert.True(UISetFlag.CheckFlag(9001));
            Assert.Equal(2, UISetFlag.GetFlagCount(9001));

            // Setting a flag to false turns it off.
            UISetFlag.SetFlag(9001, false);
            Assert.False(UISetFlag.CheckFlag(9001));

            UISetFlag.SetFlag(9001, true);
            // RemoveFlag turns the flag off and also resets its count to 0, as the next two
            // asserts check.
            UISetFlag.RemoveFlag(9001);
            Assert.False(UISetFlag.CheckFlag(9001));
            Assert.Equal(0, UISetFlag.GetFlagCount(9001));

            UISetFlag.SetFlag(9002, true);
            // ClearAll drops every flag, whatever its id.
            UISetFlag.ClearAll();
            Assert.False(UISetFlag.CheckFlag(9002));
        }

        [Fact]
        public void Timer_CountsDownOverFrames_ThenStopsOrRepeats()
        {
            int done = 0;
            float lastUpdate = -1f;
            // A 1 s one-shot that does not repeat and follows the time scale; three 0.25 s steps
            // take 0.75 s off, so 0.25 s is left, and the update callback has been handed that
            // remaining value.
            Timer oneShot = new Timer(1f, false, 0, false, t => done++, v => lastUpdate = v);
            oneShot.Start();
            for (int i = 0; i < 3; i++) Engine.Step(0.25f);
            Assert.True(oneShot.IsActive);
            Assert.Equal(0.25f, oneShot.TimerVal, Tolerance);
            Assert.Equal(0.25f, lastUpdate, Tolerance);
            Assert.Equal(0, done);

            // The fourth step brings the timer to zero; done is checked only after a fifth step,
            // so the completion may come on either of them, and afterwards the timer is inactive
            // at 0.
            Engine.Step(0.25f);
            Engine.Step(0.25f);
            Assert.Equal(1, done);
            Assert.False(oneShot.IsActive);
            Assert.Equal(0f, oneShot.TimerVal, Tolerance);

            // Two cycles, then it stops by itself.
            int cycles = 0;
            // Six 0.25 s steps are 1.5 s, enough for three 0.5 s cycles, but the repeat count of 2
            // stops the timer after the second cycle.
            Timer repeating = new Timer(0.5f, true, 2, false, t => cycles++, null);
            repeating.Start();
            for (int i = 0; i < 6; i++) Engine.Step(0.25f);
            Assert.Equal(2, cycles);
            Assert.False(repeating.IsActive);

            // Stop keeps the time left; a cooldown can start part way through.
            Timer cooldown = new Timer(10f, false, 0, false, null, null);
            // The offset is the time left: 3 s minus the 1 s step gives 2 s, and the step taken
            // after Stop does not count against it.
            cooldown.StartWithOffset(3f);
            Engine.Step(1f);
            cooldown.Stop();
            Engine.Step(1f);
            Assert.Equal(2f, cooldown.TimerVal, Tolerance);
            // Once Destroy has been called, Start no longer makes the timer active.
            cooldown.Destroy();
            cooldown.Start();
            Assert.False(cooldown.IsActive);
        }

        [Fact]
        public void Timer_OnlyTimersIgnoringTimeScaleRunWhileTimeIsStopped()
        {
            Timer gameTimer = new Timer(5f, false, 0, false, null, null);
            // The fourth constructor argument is the only difference between the two: true makes
            // this timer ignore Time.timeScale.
            Timer uiTimer = new Timer(5f, false, 0, true, null, null);
            gameTimer.Start();
            uiTimer.Start();
            try
            {
                Time.timeScale = 0f;
                Engine.Step(1f);
                Assert.Equal(5f, gameTimer.TimerVal, Tolerance);
                // With the time scale at 0, the 1 s step leaves the game timer at its full 5 s,
                // and only the UI timer counts down to 4 s.
                Assert.Equal(4f, uiTimer.TimerVal, Tolerance);
            }
            finally
            {
                Time.timeScale = 1f;
                gameTimer.Destroy();
                uiTimer.Destroy();
            }
        }

        [Fact]
        public void Helper_StripPathAndSortListByKey()
        {
            // StripPath keeps only the last part of the path, splitting on either slash, and drops
            // the extension when there is one.
            Assert.Equal("Map01", Helper.StripPath("Bundle/Src/Map/Map01.txt"));
            Assert.Equal("Footman", Helper.StripPath("Heroes\\Footman"));

            // The keys are strings, yet the expected order is 1, 2, 10, so the sort compares them
            // as numbers; the row with no index key is expected last.
            List<DATASET> list = new List<DATASET>();
            foreach (string index in new string[] { "10", "2", null, "1" })
            {
                DATASET d = new DATASET();
                if (index != null) d["index"] = index;
                list.Add(d);
            }
            List<DATASET> sorted = Helper.SortListByKey(list, "index");
            Assert.Equal("1", sorted[0]["index"]);
            Assert.Equal("2", sorted[1]["index"]);
            Assert.Equal("10", sorted[2]["index"]);
            Assert.False(sorted[3].ContainsKey("index"));
        }

        [Fact]
        public void Helper_ServerTimeIsLocalTimeMinusTheDifference()
        {
            try
            {
                // Local clock one hour ahead of the server.
                Helper.ServerTimeDifference = TimeSpan.FromHours(1);
                DateTime serverTime = new DateTime(2020, 1, 1, 12, 0, 0);
                // The local clock is one hour ahead, so 12:00 server time is shown as 13:00
                // locally.
                Assert.Equal(new DateTime(2020, 1, 1, 13, 0, 0), Helper.ConvertToLocalTime(serverTime));
                // The argument is a server time and the server's now is local now minus one hour:
                // two hours before local now is an hour in the server's past, so it has expired,
                // while 30 minutes before local now is still 30 minutes in the server's future.
                Assert.True(Helper.ServerTimeExpired(DateTime.Now.AddHours(-2)));
                Assert.False(Helper.ServerTimeExpired(DateTime.Now.AddMinutes(-30)));

                DATASET d = new DATASET();
                d["expiry"] = serverTime;
                bool parsed;
                // A DateTime stored under the key comes back unchanged with parsed set to true;
                // for a missing key, parsed is set to false.
                Assert.Equal(serverTime, Helper.ConvertDatasetToDateTime("expiry", d, out parsed));
                Assert.True(parsed);
                Helper.ConvertDatasetToDateTime("missing", d, out parsed);
                Assert.False(parsed);
            }
            finally
            {
                // ServerTimeDifference is static, so it is reset even when an assert fails.
                Helper.ServerTimeDifference = TimeSpan.Zero;
            }
        }

        [Fact]
        public void UIActionConditional_RunsSuccessListOnlyForATrueCompareKey()
        {
            GameObject go = new GameObject("conditional");
            UIActionConditional conditional = go.AddComponent<UIActionConditional>();
            UIActionShowObj shown = go.AddComponent<UIActionShowObj>();
            // Both lists call the same component, one to show it and one to hide it, so IsShown
            // records which list ran.
            conditional.SuccessDelegateList.Add(new UIEventDelegate { target = shown, methodName = "ShowObject", Sender = conditional });
            conditional.FailureDelegateList.Add(new UIEventDelegate { target = shown, methodName = "HideObject", Sender = conditional });
            try
            {
                DATASET answer = new DATASET();
                answer["comparebool"] = true;
                // A true bool runs the success list, and the compared dataset is kept as
                // OutputParameter.
                conditional.Compare(answer);
                Assert.True(shown.IsShown);
                Assert.Same(answer, conditional.OutputParameter);

                // The string "false" runs the failure list.
                answer["comparebool"] = "false";
                conditional.Compare(answer);
                Assert.False(shown.IsShown);

                // IsShown is set first so that the hide from the failure list can be seen when the
                // dataset has no comparebool key.
                shown.IsShown = true;
                conditional.Compare(new DATASET());
                Assert.False(shown.IsShown);
            }
            finally
            {
                // Destroy is acted on by the frame loop, so a zero-length step follows it.
                UnityEngine.Object.Destroy(go);
                Engine.Step(0f);
            }
        }

        [Fact]
        public void UIRaiseEvent_ReachesListenersOfTheIdWithNoOrTheirOwner()
        {
            GameObject owner = new GameObject("owner");
            GameObject go = new GameObject("listener");
            UIActionShowObj shown = go.AddComponent<UIActionShowObj>();
            UIActionEventListener listener = go.AddComponent<UIActionEventListener>();
            listener.ID = 9100;
            listener.Owner = owner;
            listener.OnEventDelegateList.Add(new UIEventDelegate { target = shown, methodName = "ToggleObject", Sender = listener });
            listener.StartListen();
            try
            {
                // Neither of these reaches the listener: the first has a different id, and the
                // second names an owner that is not the listener's owner.
                UIRaiseEvent.RaiseEventByID(9101);
                UIRaiseEvent.RaiseEventByID(9100, go);
                Assert.False(shown.IsShown);

                // Raised with no owner, the event reaches the listener and its toggle shows the
                // object.
                UIRaiseEvent.RaiseEventByID(9100);
                Assert.True(shown.IsShown);

                DATASET parm = new DATASET();
                // Raised with the listener's own owner, the event toggles the object back off and
                // passes the dataset on as OutputParameter.
                UIRaiseEvent.RaiseEventByIDParm(9100, parm, owner);
                Assert.False(shown.IsShown);
                Assert.Same(parm, listener.OutputParameter);
            }
            finally
            {
                UnityEngine.Object.Destroy(go);
                UnityEngine.Object.Destroy(owner);
                Engine.Step(0f);
            }
        }

        [Fact]
        public void UITween_StartPlaysOverFrames_AndAKilledSequenceIsRebuiltOnTheNextStart()
        {
            GameObject go = new GameObject("tween");
            UISlider slider = go.AddComponent<UISlider>();
            UITweenSlider tween = go.AddComponent<UITweenSlider>();
            UIActionShowObj doneMarker = go.AddComponent<UIActionShowObj>();
            tween.SliderObj = slider;
            tween.TweenPropertyName = "value";
            tween.StartVal = 0.2f;
            tween.EndVal = 1f;
            // Runs from 0.2 to 1 over 1 s; the checks below match a linear change: after 0.5 s it
            // is 0.2 + 0.8 × 0.5 = 0.6, and after 1.1 s in all it stays at the end value of 1.
            tween.Duration = 1f;
            tween.TweenDoneDelegateList.Add(new UIEventDelegate { target = doneMarker, methodName = "ToggleObject", Sender = tween });
            try
            {
                tween.StartTween();
                Assert.Equal(0.2f, slider.value, Tolerance);
                Engine.Step(0.5f);
                Assert.Equal(0.6f, slider.value, Tolerance);
                Engine.Step(0.6f);
                Assert.Equal(1f, slider.value, Tolerance);
                // The done list toggled the marker on when the tween finished.
                Assert.True(doneMarker.IsShown);

                // KillOnComplete dropped the sequence, so this start builds a new one from StartVal.
                tween.StartTween();
                Assert.Equal(0.2f, slider.value, Tolerance);
                // The rebuilt tween completes within 1.5 s, and its done list toggles the marker
                // back off, which shows that the done list ran a second time.
                Engine.Step(1.5f);
                Assert.False(doneMarker.IsShown);
            }
            finally
            {
                UnityEngine.Object.Destroy(go);
                Engine.Step(0f);
            }
        }
    }
}
