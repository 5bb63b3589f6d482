// JumpMan's bears. DemoJump (on the JumpMan scene) sends a bear from the left or right side every few seconds
// while the fight runs; the bear (DemojumpDownSmash) rushes across at the player's height, and when it touches the
// player it makes the blood effect and ends the game.
using System;
using System.Collections;
using UnityEngine;

namespace garderel
{
    public class DemoJump : MonoBehaviour
    {
        // Half the width the bears rush across, and their speed.
        const float RushHalfWidth = 12f;
        const float RushSpeed = 8f;

        public bool fightStarted;
        public bool firstTimeInGame;
        public bool m_playerDead;

        Action<bool> m_createBear;
        Action m_createEffect;
        bool m_fromLeft;

        public void CreateBear(Action<bool> createBear) { m_createBear = createBear; }

        public void CreateEffect(Action createEffect) { m_createEffect = createEffect; }

        // The bear just made: it starts at the birth place on its side and rushes to the other.
        public void GetNewGo(GameObject bear)
        {
            var birth = transform.Find("@bearBirthPos").position;
            float side = m_fromLeft ? -1 : 1;
            bear.transform.position = new Vector3(birth.x + side * RushHalfWidth, birth.y, birth.z);
            bear.GetComponent<DemojumpDownSmash>().Rush(this, transform.Find("@jumpman_player"), -side * RushSpeed, 2 * RushHalfWidth);
        }

        public void GetNewEffect(GameObject effect)
        {
            effect.transform.position = transform.Find("@jumpman_player").position;
        }

        // A bear each 2 to 4 seconds (the first after 2) while the fight runs and the player lives.
        public IEnumerator BearRush()
        {
            if (firstTimeInGame)
            {
                firstTimeInGame = false;
                yield return WaitSeconds.Delay(2f, TimeType.FightAnimTime);
            }
            while (fightStarted && !m_playerDead)
            {
                m_fromLeft = UnityEngine.Random.Range(0, 2) == 0;
                m_createBear(m_fromLeft);
                yield return WaitSeconds.Delay(UnityEngine.Random.Range(2f, 4f), TimeType.FightAnimTime);
            }
        }

        internal void PlayerHit()
        {
            m_createEffect();
        }
    }

    public class DemojumpDownSmash : MonoBehaviour
    {
        Action m_gameOver;
        DemoJump m_owner;
        Transform m_player;
        float m_speed;
        float m_left;

        public void PlayerGameOver(Action gameOver) { m_gameOver = gameOver; }

        // Rushes the distance along x at speed (negative: to the left).
        internal void Rush(DemoJump owner, Transform player, float speed, float distance)
        {
            m_owner = owner;
            m_player = player;
            m_speed = speed;
            m_left = distance;
        }

        void Update()
        {
            if (m_left <= 0) return;
            var step = Math.Min(Math.Abs(m_speed) * Time.deltaTime, m_left);
            m_left -= step;
            transform.position += new Vector3(Math.Sign(m_speed) * step, 0, 0);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (m_owner == null || other.transform != m_player || m_owner.m_playerDead) return;
            m_owner.PlayerHit();
            m_gameOver();
        }
    }
}
