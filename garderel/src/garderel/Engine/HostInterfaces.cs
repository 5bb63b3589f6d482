// The host interfaces that hot objects are handed to the engine layer as. Each is bridged for hot classes by
// its _XImpl class (Main.cs), registered in CrossBridgeImpl.Reg().
using UnityEngine;
using UnityEngine.EventSystems;

// A game state (LoginState, MainState), driven by StateManager.
public interface IActionState
{
    void Enter();
    void Leave();
    void SubEnter(int value);
    void SubLeave(int value);
    void SubDone(int value);
}

// Pointer messages that TouchMessageFrame forwards.
public interface ITouchMessage
{
    void OnPointerClick(PointerEventData eventData);
    void OnPointerDown(PointerEventData eventData);
    void OnPointerUp(PointerEventData eventData);
    void OnPointerExit(PointerEventData eventData);
    void OnBeginDrag(PointerEventData eventData);
    void OnDrag(PointerEventData eventData);
    void OnEndDrag(PointerEventData eventData);
    void OnStationary(PointerEventData ev);
}

// The size of a list's item by its index.
public interface IListRectable
{
    Vector2 Size(int index);
}

namespace garderel
{
    // A game module (PlayerModule), told of login/logout and of entering/leaving the main state by ModuleManager.
    public interface IModule
    {
        void OnLogin();
        void OnLogout();
        void OnMainEnter();
        void OnMainExit();
    }

    public interface IGameEvent
    {
        void OnStartGame();
        void OnStopGame();
    }

    public interface ILoadingFrame
    {
        void HideAtTime(float time);
    }

    // A scene that MainState's sub-states would load.
    public interface IScene
    {
        void PreLoad();
        void Enter();
    }

    // The sub-states of the game states (the low 16 bits of a state id).
    public class FrameEnum
    {
        public enum Main
        {
        }
    }
}
