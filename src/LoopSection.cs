/*
 * Switches a loop piece between two alternative sets of objects, A and B, with the player and the
 * opponent tracked separately. Each time a truck collider of the matching layer passes through the
 * trigger, that side's state flips: A objects turn on and B objects off, or the reverse. A
 * per-side cooldown stops one pass from flipping the state again and again while the collider
 * stays inside.
 */
using System;
using System.Linq;
using UnityEngine;

public class LoopSection : MonoBehaviour
{
    public GameObject m_playerStateA;
        public GameObject m_playerStateB;
        public GameObject m_opponentStateA;
        public GameObject m_opponentStateB;
        public float m_offsetStateA = 1.95f;
        public float m_offsetStateB = 1.95f;
        public float m_offsetTop = 0f;
        public float m_blendStartEnd = 15.0f;
        public float m_blendTop = 15.0f;
        public State m_startState;
        public State m_endState = State.B;

        Vector3 m_startPos = Vector3.zero;
        Vector3 m_endPos = Vector3.right * 40.0f;

        /// <summary>
        /// Both sides start in state A until Awake applies m_startState.
        /// </summary>
        State m_playerState = global::LoopSection.State.A;
        State m_opponentState = global::LoopSection.State.A;

        /// <summary>
        /// A flip is allowed whenever a timer is at or below zero; -1 means ready from the start.
        /// </summary>
        float m_playerTimer = -1.0f;
        float m_opponentTimer = -1.0f;
        /// <summary>
        /// Cooldown in seconds after each flip.
        /// </summary>
        float m_resetTime = 1.5f;

        /// <summary>
        /// Forwards to the enter handler, so a collider that is still inside when the cooldown ends
        /// flips the state again.
        /// </summary>
        private void OnTriggerStay2D(Collider2D otherCollider)
        {
            OnTriggerEnter2D(otherCollider);
        }

        private void OnTriggerEnter2D(Collider2D otherCollider)
        {
            if (otherCollider.CompareTag("TruckCollider"))
            {
                // The layer name is checked for "Player" before "Opponent", so a name containing
                // both goes to the player branch.
                if (LayerMask.LayerToName(otherCollider.gameObject.layer).Contains("Player") && m_playerTimer <= 0f)
                {
                    // Toggles between the two states: A becomes B and B becomes A.
                    m_playerState = (m_playerState != global::LoopSection.State.A) ? global::LoopSection.State.A : global::LoopSection.State.B;
                    SetState(true, m_playerState);
                    m_playerTimer = m_resetTime;
                }
                else if (LayerMask.LayerToName(otherCollider.gameObject.layer).Contains("Opponent") && m_opponentTimer <= 0f)
                {
                    m_opponentState = (m_opponentState != global::LoopSection.State.A) ? global::LoopSection.State.A : global::LoopSection.State.B;
                    SetState(false, m_opponentState);
                    m_opponentTimer = m_resetTime;
                }
            }
        }

        void Awake()
        {
            // Applies the configured start state to both sides.
            SetState(m_startState);
        }

        void Update()
        {
            // The timers count down in frame time, while the triggers run in physics steps; a
            // timer may end slightly below zero, which still counts as ready.
            if (m_playerTimer > 0f)
            {
                m_playerTimer -= Time.deltaTime;
            }

            if (m_opponentTimer > 0f)
            {
                m_opponentTimer -= Time.deltaTime;
            }
        }

        public void SetState(State state)
        {
            SetState(true, state);
            SetState(false, state);
        }

        public void SetState(bool player, State loopState)
        {
            // State A means the A objects are active and the B objects inactive; state B is the
            // reverse.
            bool state = (loopState == State.A) ? true : false;

            if (player)
            {
                // SetActive is only called when the active state actually changes.
                if (m_playerStateA.activeSelf != state)
                {
                    m_playerStateA.SetActive(state);
                }

                if (m_playerStateB.activeSelf == state)
                {
                    m_playerStateB.SetActive(!state);
                }

                m_playerState = loopState;
            }
            else
            {
                if (m_opponentStateA.activeSelf != state)
                {
                    m_opponentStateA.SetActive(state);
                }

                if (m_opponentStateB.activeSelf == state)
                {
                    m_opponentStateB.SetActive(!state);
                }

                m_opponentState = loopState;
            }
        }

        public State GetState(bool isPlayer)
        {
            return (isPlayer) ? PlayerState : OpponentState;
        }

        public Vector3 StartPos { get { return m_startPos; } set { m_startPos = value; } }
        public Vector3 EndPos { get { return m_endPos; } set { m_endPos = value; } }

        public State PlayerState { get { return m_playerState; } set { m_playerState = value; } }
        public State OpponentState { get { return m_opponentState; } set { m_opponentState = value; } }

        public enum State
        {
            A,
            B
        }
    }
