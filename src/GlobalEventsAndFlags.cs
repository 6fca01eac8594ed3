/*
 * Scene-wide store of game flags that other components set and listen to. Each flag property
 * stores the new value and then raises its own event with null event args, even when the value did
 * not change, so listeners read the value back from the property. ExplosionHappened stores nothing
 * and only relays its ExplosionArgs. The static instance is looked up in the scene on first use
 * and then cached. Enemies are added through RegisterEnemy and read through Enemies, which drops
 * destroyed ones on every read.
 */
using Metro2.Enemies;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Metro2
{
    public class GlobalEventsAndFlags : MonoBehaviour
    {
        /// <summary>
        /// Cache for the instance property, filled on first access.
        /// </summary>
        private static GlobalEventsAndFlags _instance;

        /// <summary>
        /// Plain fields like this one raise no event when changed, so readers must check them when
        /// they need the value.
        /// </summary>
        [HideInInspector]
        public bool devMode;

        [HideInInspector]
        public bool hideHUD;

        [HideInInspector]
        public bool easyDiff;

        [HideInInspector]
        public bool comfortMode;

        public static GlobalEventsAndFlags instance
        {
            get
            {
                // Unity's == reports a destroyed component as null, so a destroyed instance causes
                // a fresh search; the result is null if no GlobalEventsAndFlags exists in the
                // scene.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GlobalEventsAndFlags>();                    
                }

                return _instance;
            }
        }

        /// <summary>
        /// Raised by the EnemyAgroEnabled setter on every assignment, with null args; handlers read
        /// EnemyAgroEnabled to learn the new state.
        /// </summary>
        public event EventHandler OnEnemyAgroChanged;
        private bool enemyAgroEnabled;

        [HideInInspector]
        public bool isVoiceover;

        public bool EnemyAgroEnabled
        {
            get
            {
                return enemyAgroEnabled;
            }
            set
            {
                enemyAgroEnabled = value;
                // With no subscribers the event is skipped, but the stored value is still updated;
                // every setter below follows this pattern.
                if (OnEnemyAgroChanged != null)
                {
                    OnEnemyAgroChanged(this, null);
                }
            }
        }

        public event EventHandler OnCarCrashed;
        private bool carCrashed;
        public bool CarCrashed
        {
            get
            {
                return carCrashed;
            }
            set
            {
                carCrashed = value;
                if (OnCarCrashed != null)
                {
                    OnCarCrashed(this, null);
                }
            }
        }

        public event EventHandler OnExplosionHappened;
        /// <summary>
        /// Relays args to subscribers typed as EventArgs, so handlers must cast to ExplosionArgs to
        /// read them; no explosion state is kept here.
        /// </summary>
        public void ExplosionHappened(ExplosionArgs args)
        {            
            if (OnExplosionHappened != null)
            {
                OnExplosionHappened(this, args);
            }
        }
    
        public event EventHandler OnWeaponHUDChanged;
        private bool weaponHudEnabled;
        public bool WeaponHudEnabled
        {
            get
            {
                return weaponHudEnabled;
            }
            set
            {
                weaponHudEnabled = value;
                if (OnWeaponHUDChanged != null)
                {
                    OnWeaponHUDChanged(this, null);
                }
            }
        }

        public event EventHandler OnLevelCompletionChanged;
        private bool levelCompletionEnabled;
        public bool LevelCompletionEnabled
        {
            get
            {
                return levelCompletionEnabled;
            }
            set
            {
                levelCompletionEnabled = value;
                if (OnLevelCompletionChanged != null)
                {
                    OnLevelCompletionChanged(this, null);
                }
            }
        }

        public event EventHandler OnPlayerChanged;
        private GameObject currentPlayer;
        /// <summary>
        /// Assigning null also raises OnPlayerChanged, so handlers must expect CurrentPlayer to be
        /// null.
        /// </summary>
        public GameObject CurrentPlayer
        {
            get
            {
                return currentPlayer;
            }
            set
            {
                currentPlayer = value;
                if (OnPlayerChanged != null)
                {
                    OnPlayerChanged(this, null);
                }
            }
        }

        public event EventHandler OnExecutionHUDChanged;
        private bool executionHUDEnabled;
        public bool ExecutionHUDEnabled
        {
            get
            {
                return executionHUDEnabled;
            }
            set
            {
                executionHUDEnabled = value;
                if (OnExecutionHUDChanged != null)
                {
                    OnExecutionHUDChanged(this, null);
                }
            }
        }

        public event EventHandler OnInputEnabledChanged;
        private bool inputEnabled;
        public bool InputEnabled
        {
            get
            {
                return inputEnabled;
            }
            set
            {
                inputEnabled = value;
                if (OnInputEnabledChanged != null)
                {
                    OnInputEnabledChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Created lazily by either Enemies or RegisterEnemy; it can hold destroyed entries until
        /// Enemies is next read.
        /// </summary>
        private List<Enemy> enemies;
        public List<Enemy> Enemies
        {
            get
            {
                if (enemies == null)
                {
                    enemies = new List<Enemy>();
                }
                else
                {
                    // Destroyed Enemy components compare equal to null under Unity's ==, so this
                    // prunes them. For example, with three registered and one destroyed, the
                    // getter returns a list of two. The live list is returned, not a copy, so
                    // changes made by callers alter the registry.
                    enemies.RemoveAll(i => i == null);
                }

                return enemies;
            }
        }

        /// <summary>
        /// Ignores null and already-registered enemies, so registering the same enemy twice keeps
        /// one entry. Destroyed entries are not pruned here, only in the Enemies getter.
        /// </summary>
        public void RegisterEnemy(Enemy newEnemy)
        {
            if (newEnemy == null)
            {
                return;
            }

            if (enemies == null)
            {
                enemies = new List<Enemy>();
            }
            else if(enemies.Contains(newEnemy))
            {
                return;
            }
            
            enemies.Add(newEnemy);
        }

        public event EventHandler OnGamePaused;
        private bool gamePaused;
        public bool GamePaused
        {
            get
            {
                return gamePaused;
            }
            set
            {
                gamePaused = value;
                if (OnGamePaused != null)
                {
                    OnGamePaused(this, null);
                }
            }
        }

        /// <summary>
        /// Raised on every assignment to AttackEnabled, for both true and false, despite its name.
        /// </summary>
        public event EventHandler OnAttackEnabled;
        private bool attackEnabled;
        public bool AttackEnabled
        {
            get
            {
                return attackEnabled;
            }
            set
            {
                attackEnabled = value;
                if(OnAttackEnabled != null)
                {
                    OnAttackEnabled(this, null);
                }
            }
        }
    }
}
