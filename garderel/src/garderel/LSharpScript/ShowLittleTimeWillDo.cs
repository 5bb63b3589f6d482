/*
 * Holds a cooldown, a duration and a button mask, and forwards Update and End to delegates the
 * caller assigns. Both delegates are invoked without a null check, so they must be set before
 * those calls. CdTime always starts at 0.
 */
using System;
using Util;

namespace garderel.LSharpScript
{
    public class ShowLittleTimeWillDo
    {
        public float CdTime;
        public float ContinueTime;
        public ShowLittleTime ThisBtnMask;

        public Action ShowThingWillDo;

        public Action EndCallback;

        public ShowLittleTimeWillDo(float continueTime, ShowLittleTime btnMask)
        {
            CdTime = 0;
            this.ContinueTime = continueTime;
            ThisBtnMask = btnMask;
        }

        public void Update()
        {
            ShowThingWillDo();
        }

        public void End()
        {
            EndCallback();
        }
    }
}
