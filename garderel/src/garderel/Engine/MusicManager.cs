// Music and sounds. Nothing is played here: each call is written to the log with what it would play.
using UnityEngine;

namespace garderel
{
    public class MusicManager : Singleton<MusicManager>
    {
        public void ChangeBgm(string name, float volume)
        {
            Debug.Log("Music: bgm " + name + " volume " + volume);
        }

        public void ReplaceMusic(string name, float volume)
        {
            Debug.Log("Music: replaced by " + name + " volume " + volume);
        }

        public void PlaySound(string name, float pitch = 1f)
        {
            Debug.Log("Music: sound " + name + " pitch " + pitch);
        }

        public void StopSound()
        {
            Debug.Log("Music: sounds stopped");
        }
    }
}
