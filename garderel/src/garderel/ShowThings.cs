/*
 * A lazily created singleton that plays fixed sound effects and runs short timed effects through
 * one shared CoroutineHelper. Each public Show/Do/Create method only starts a coroutine and
 * returns at once. The coroutine spawns a pooled prefab at a given position, optionally writes
 * text into it, waits, and then returns the object to the pool, or it toggles a component or runs
 * an action after a delay. Cleanup therefore happens frames later, not at the call.
 */
using UnityEngine;
using System.Collections;
using Util;

namespace garderel
{
  class ShowThings
  {
    private static ShowThings instance = null;
    private ShowThings() { }
    const string HurtBubblePrefab = "beatmonster_HurtBubble";
    const string HurtSpeakPrefab = "beatmonster_HurtSpeak";
    const string bloodReturnMusic = "bloodReturnMusic";
    const string flyCutHurtMusic = "flyCutHurtMusic";
    const string fireMusic = "fireMusic";

    /// <summary>
    /// Creates the instance on the first call and returns that same object afterwards; the private
    /// constructor leaves this as the only way to get one.
    /// </summary>
    public static ShowThings Inst()
    {
      if (instance == null)
      {
        instance = new ShowThings();
      }

      return instance;
    }

    /// <summary>
    /// Every coroutine this class starts runs on this single helper.
    /// </summary>
    private CoroutineHelper m_coroutineHelper = new CoroutineHelper(); 

    public void RestoreBloodMusic()
    {
      Singleton<MusicManager>.Inst().PlaySound(bloodReturnMusic, 1f);
    }

    public void FlyCutHurtMusic()
    {
      Singleton<MusicManager>.Inst().PlaySound(flyCutHurtMusic, 1f);
    }

    public void FireHurtMusic()
    {
      Singleton<MusicManager>.Inst().PlaySound(fireMusic, 1f);
    }

    /// <summary>
    /// The bubble exists from the same frame, because CreateObjSync is used, and goes back to the
    /// pool 1 second later.
    /// </summary>
    public void ShowHurtBubble(Color color, string hurt, Vector3 vector3)
    {
      m_coroutineHelper.StartCoroutine(HurtBubble(color, hurt, vector3));
    }

    public void ShowHurtSpeakBubble(string name, Vector3 vector3)
    {
      m_coroutineHelper.StartCoroutine(HurtSpeak(name, vector3));
    }

    public void ShowLittleTime(Component component, float time)
    {
      m_coroutineHelper.StartCoroutine(GetShowLittleTime(component, time));
    }

    public void DoThingLittleTime(System.Action action, float time)
    {
      m_coroutineHelper.StartCoroutine(DoThingsAfterLetterTime(action, time));
    }

    public void CreateSomeThingLittleTime(string name, float time, Vector3 vector3)
    {
      m_coroutineHelper.StartCoroutine(CreateSomeThingsLittleTime(name, time, vector3));
    }

    IEnumerator HurtBubble(Color color, string hurt, Vector3 vector3)
    {
      GameObject bubbleHurt = Singleton<GameObjPool>.Inst().CreateObjSync(HurtBubblePrefab, true);
      bubbleHurt.transform.position = vector3;
      // The TextMesh lives on a child with the same name as the prefab, so this lookup depends on
      // that naming.
      TextMesh text = bubbleHurt.transform.Find(HurtBubblePrefab).GetComponent<TextMesh>();
      text.color = color;
      text.text = hurt;
      yield return WaitSeconds.Delay(1f, default(TimeType));
      Singleton<GameObjPool>.Inst().DestroyObj(bubbleHurt);
    }

    IEnumerator GetShowLittleTime(Component component, float time)
    {
      // Shows first and hides after the delay; a component that was already visible still ends up
      // hidden.
      UnityHelper.Show(component, false);
      yield return WaitSeconds.Delay(time, default(TimeType));
      UnityHelper.Hide(component, false);
    }

    IEnumerator HurtSpeak(string hurt, Vector3 vector3)
    {
      GameObject bubbleHurt = Singleton<GameObjPool>.Inst().CreateObjSync(HurtSpeakPrefab, true);
      bubbleHurt.transform.position = vector3;
      TextMesh text = bubbleHurt.transform.Find(HurtSpeakPrefab).GetComponent<TextMesh>();
      text.text = hurt;
      // The speech bubble lasts 0.5 seconds, half as long as the hurt bubble.
      yield return WaitSeconds.Delay(0.5f, default(TimeType));
      Singleton<GameObjPool>.Inst().DestroyObj(bubbleHurt);
    }

    IEnumerator DoThingsAfterLetterTime(System.Action action, float time)
    {
      yield return WaitSeconds.Delay(time, default(TimeType));
      // The action runs once, after the delay; a null action fails here rather than when it is
      // scheduled.
      action.Invoke();
    }

    IEnumerator CreateSomeThingsLittleTime(string name, float time, Vector3 vector3)
    {
      // The caller picks the pooled prefab by name, and time sets how long it stays before it is
      // returned.
      GameObject thing = Singleton<GameObjPool>.Inst().CreateObjSync(name, true);
      thing.transform.position = vector3;
      yield return WaitSeconds.Delay(time, default(TimeType));
      Singleton<GameObjPool>.Inst().DestroyObj(thing);
    }
  }
}
