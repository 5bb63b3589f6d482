// The per-frame clock of the game. The start class calls Update once a frame: it fires onFrameUpdate and then
// runs the Util coroutines (Util.Coroutine.manager), which nothing else runs. A coroutine that yields null or a
// value the runner does not know (a Unity yield such as WaitForSeconds is an IEnumerator it runs itself) waits
// one frame: Util.Coroutine.custom says so.
using System;

namespace Util
{
    public class TimerManager : Singleton<TimerManager>
    {
        // The epoch of serverTimeMs.
        public static readonly DateTime twepoch = Helper.twepoch;

        public readonly ParamActions onFrameUpdate = new ParamActions();

        public TimerManager()
        {
            Coroutine.custom = e => true;
        }

        // Milliseconds since twepoch. There is no server clock to follow, so it is this machine's.
        public long serverTimeMs
        {
            get { return (long)(DateTime.Now - twepoch).TotalMilliseconds; }
        }

        public void Update()
        {
            onFrameUpdate.Fire();
            Coroutine.manager.Update();
        }
    }
}
