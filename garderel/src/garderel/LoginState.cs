/*
 * Login state. Entering logs the modules in and switches to the login music, and leaving tears
 * down the GUI and logs the modules out. A sub-state loads with an empty scene name, and when it
 * is done the home page frame is shown.
 */
namespace garderel {
	public class LoginState : IActionState {
		public int type { get { return StateType.Login; } }
		public void Enter() {
			ModuleManager.Instance.Login ();
			MusicManager.Instance.ReplaceMusic (GamePath.music.login, 0.3f);
		}
		public void Leave() {
			GuiManager.Instance.Uninitialize ();
			ModuleManager.Instance.Logout ();
		}
		public void SubEnter(int value) {
            StateManager.Inst().Load (string.Empty);
		}
		public void SubLeave(int value) {
		}
		public void SubDone(int value) {
            GuiManager.Instance.ShowFrame (nameof(LSharpScript.HomePageFrame));
        }
    }
}
