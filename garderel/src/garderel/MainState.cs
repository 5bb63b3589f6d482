
/*
 * Main game state, plus a yield instruction that is done once the state manager has stopped
 * switching. Enter and Leave run module and GUI setup and teardown in mirrored order. SubEnter
 * maps a sub-state value to a scene, its music and its map.
 */
namespace garderel {
    public class WaitMainSubStateSwitchComplete : Util.IYieldInstruction {
        public bool done { get { return !StateManager.Inst().IsSwitching(); } }
    }

    public class MainState : IActionState {
		static public bool first = true;
		public int type { get { return StateType.Main; } }
		public void Enter() {
			ModuleManager.Inst().MainEnter ();
			GuiManager.Inst().Initialize ();
		}
		public void Leave() {
			GuiManager.Inst().Uninitialize ();
			ModuleManager.Inst().MainExit ();
		}
		public void SubEnter(int value) {
			string MusicName = string.Empty;
			string MapName = string.Empty;
			bool NewLoad = true;
			IScene newScene = null;
            switch((FrameEnum.Main)value) {
            default:
				break;
            }
			// Only when a case has chosen a scene does this run: the music changes, the map loads
			// with the scene's PreLoad, and then the scene is entered.
			if (newScene != null) {
				MusicManager.Inst().ReplaceMusic (MusicName, 0.3f);
				StateManager.Inst().Load (MapName, newScene.PreLoad, NewLoad);
                newScene.Enter();
            }
		}
		public void SubLeave(int value) {
		}
		public void SubDone(int value) {
		}
    }
}
