/*
 * Lazily created singleton that speaks a score as a coroutine of number sounds. A score from 1 to
 * 10 plays one clip. A score from 11 to 99 is split by GetMusicStr into tens, "ten" and units
 * clips, played 0.35 s apart. A score of 0 or less, or of 100 or more, plays nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace garderel
{
    class MusicFrame
    {
        private static MusicFrame instance;

        public static MusicFrame Inst()
        {
            if (instance == null)
            {
                instance = new MusicFrame();
            }
            return instance;
        }

        /// <summary>
        /// Index n-1 holds the clip for n, so index 9 is the clip for ten.
        /// </summary>
        static string[] TheMusicOfNumber = { "countDown_1", "countDown_2", "countDown_3", "countDown_4", "countDown_5",
            "countDown_6", "countDown_7", "countDown_8", "countDown_9" , "countDown_10"};

        public IEnumerator OpenNumMusic(int score)
        {
            if (score > 0 && score <= 10)
            {
                Singleton<MusicManager>.Inst().PlaySound(TheMusicOfNumber[score - 1]);
                yield break;
            }
            else if (score <= 0 || score >= 100)
            {
                yield break;
            }

            var str = GetMusicStr(score);
            for (var i = 0; i < str.Length; ++i)
            {
                // There is no delay before the first clip, only between clips.
                if (i > 0)
                    yield return WaitSeconds.Delay(0.35f);
                Singleton<MusicManager>.Inst().PlaySound(str[i]);
            }
        }

        string[] GetMusicStr(int score)
        {

            if (score < 20)
            {
                // Covers 11 to 19. For example, 14 gives the clips for ten and then four.
                return new[]{TheMusicOfNumber[9], TheMusicOfNumber[score % 10 - 1]};
            }
            else if (score % 10 == 0)
            {
                // For example, 30 gives the clips for three and then ten.
                return new[] {TheMusicOfNumber[score/10 - 1],TheMusicOfNumber[9]};
            }
            else
            {
                // For example, 47 gives the clips for four, ten and seven.
                return new[] { TheMusicOfNumber[score/10 - 1], TheMusicOfNumber[9], TheMusicOfNumber[score % 10 - 1]};
            }
        }
    }
}
