/*
 * Holds enemy chains that bring enemies in one at a time, plus thin pass-throughs to LevelManager
 * for player input and repositioning. InitEnemyChains deactivates every chained enemy.
 * UpdateEnemyChain skips destroyed entries, activates the current one, and returns true once the
 * chain is exhausted or unknown. CheckEnemyChain reports the same end state without advancing or
 * activating anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Level
{
    [System.Serializable]
    public class EnemyChain
    {
        public string name;
        public List<Enemies.Enemy> enemyList;

        /// <summary>
        /// Index of the enemy the chain is waiting on. It starts at 0 and only UpdateEnemyChain
        /// moves it forward.
        /// </summary>
        [HideInInspector]
        public int currentEnemy;
    }

    public class LevelEventHandler : MonoBehaviour
    {
        public PlayMakerFSM lehFSM;

        public List<EnemyChain> enemyChains;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void InitEnemyChains()
        {
            if(enemyChains == null || enemyChains.Count == 0)
            {
                return;
            }

            foreach (var chain in enemyChains)
            {
                foreach (var enemy in chain.enemyList)
                {
                    enemy.Activate(false);
                }
            }
        }

        public bool UpdateEnemyChain(string name)
        {
            // An unknown chain name counts as finished, so a misspelt name returns true.
            var chain = enemyChains.Find(i => i.name == name);
            if (chain == null)
            {
                return true;
            }

            if (chain.currentEnemy >= chain.enemyList.Count)
            {
                return true;
            }

            // Destroyed enemies compare equal to null in Unity, so only they are skipped, and a
            // live enemy stays current until it dies. For example, [dead, A] at index 0 moves to 1
            // and activates A.
            while (chain.enemyList[chain.currentEnemy] == null)
            {
                chain.currentEnemy++;
                if (chain.currentEnemy >= chain.enemyList.Count)
                {
                    return true;
                }
            }

            // Activate runs only for an inactive enemy, so repeated calls do not reactivate it.
            if (chain.enemyList[chain.currentEnemy] != null && !chain.enemyList[chain.currentEnemy].isActive)
            {
                chain.enemyList[chain.currentEnemy].Activate(true);
            }
            
            return false;
        }

        public bool CheckEnemyChain(string name)
        {
            var chain = enemyChains.Find(i => i.name == name);
            if (chain == null)
            {
                return true;
            }

            // Unlike UpdateEnemyChain, this does not skip null entries, so a chain whose remaining
            // enemies are all dead reads false until UpdateEnemyChain advances it.
            if (chain.currentEnemy >= chain.enemyList.Count)
            {
                return true;
            }

            return false;
        }

        public void SetInputState(bool enable)
        {
            LevelManager.instance.playersHandler.SetInputState(enable);
        }

        public void StartPlayerPositionChange(Transform newPosition, string fadeType)
        {
            LevelManager.instance.playersHandler.StartPlayerPositionChange(newPosition, fadeType);
        }

        public void FinishPlayerPositionChange(string fadeType)
        {
            LevelManager.instance.playersHandler.FinishPlayerPositionChange(fadeType);
        }

        public bool IsPlayerReady()
        {
            // Readiness means only that the player object is active in the hierarchy.
            if (!LevelManager.instance.player.activeInHierarchy )
            {
                return false;
            }

            return true;
        }

        public bool IsGameObjectNull(GameObject gameObject)
        {
            // Unity's overloaded == also reports destroyed objects as null here.
            if(gameObject == null)
            {
                return true;
            }

            return false;
        }
    }
}
