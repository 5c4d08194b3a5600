/*
 * Lets an editor user place enemies by hand. Left and right arrows pull one pooled enemy of the
 * next or previous sprite type from the AI factory, parented under an inactive root, and release
 * the previous one. Up and down arrows set how many to spawn, from 1 to 20. The held enemy and its
 * counter label follow the mouse. A left click starts a coroutine on the root's behaviour that
 * spawns a swarm of that type, and a right click releases the held enemy. m_IsCoroutineActive
 * blocks new clicks until the coroutine ends or the enemy is released.
 */
using System.Collections;
using UnityEngine;
using ITowerOfBabel.IG.AI;
using JalbeVio;
using static AI;

/// <summary>
/// Enemy spawner used in LevelEditor.
/// </summary>
public sealed class EnemySpawner : XKObject
{
    #region members
    private const float c_EnemyPosZ = 19.0f;
    private const int c_MaxCount = 20;

    private readonly GameObject         m_RootObj;
    private readonly MonoBehaviour      m_CoroutineBehav;
    private readonly AIFactory          m_AIFactory;        // unique factory
    private Enemy                       m_SelectedEnemy;
    private readonly tk2dTextMesh       m_CounterText;
    private short                       m_Counter;
    /// <summary>
    /// 0x1 while SpawnEnemiesCoroutine runs and 0x0 otherwise; it is used as a boolean.
    /// </summary>
    private byte                        m_IsCoroutineActive;   // prevent from updating during coroutine routine
    private readonly static Vector3     c_TextMeshDecal = new Vector3(0f,30f,0f);
    #endregion

    #region constructors
    public EnemySpawner()
    {
        this.m_AIFactory = MonoBehaviourPersistantSingleton<GameManager>.Instance.AIFact;
        this.m_SelectedEnemy = null;
        this.m_Counter = 1;

        this.m_RootObj = new GameObject("Enemy Spawner");   
        // Coroutines need a MonoBehaviour, so one is added to the root. Because the root is
        // deactivated whenever no enemy is held, the coroutines stop with it.
        this.m_CoroutineBehav = this.m_RootObj.AddComponent<XKBehaviour>();
        this.m_IsCoroutineActive = 0x0;

        this.m_CounterText = tk2dExtension.InstantiateTk2dTextMesh("Counter Text",null,Vector3.zero);
        this.m_CounterText.SetupTk2dTextMesh(this.m_Counter.ToString(System.Globalization.CultureInfo.InvariantCulture));
        this.m_CounterText.transform.parent = this.m_RootObj.transform;

        // The root stays hidden until SelectEnemy finds an enemy.
        this.m_RootObj.SetActive(false);
    }
    #endregion

    #region methods
    public override void Update()
    {
        base.Update();
        
        if(this.m_SelectedEnemy != null)
        {
            // Managing moving enemey
            Vector3 inGameMousePos = tk2dExtension.ScreenToTk2dUnit(Input.mousePosition);
            // Screen-to-unit conversion only gives x and y, so the depth is forced to 19 for every
            // held enemy.
            inGameMousePos.z = c_EnemyPosZ;

            this.m_SelectedEnemy.transform.position = inGameMousePos;
            // The counter label sits 30 units above the cursor, for example at (100,230) when the
            // cursor is at (100,200).
            this.m_CounterText.transform.position = inGameMousePos + c_TextMeshDecal;

            // The held enemy keeps following the mouse, but clicks are ignored until the current
            // swarm has finished spawning.
            if(this.m_IsCoroutineActive == 0x1) return; // don't check for launching spawnable coroutine is one is already working
            if(Input.GetMouseButtonDown(0)) 
            {
                this.SpawnCurrentEnemy(inGameMousePos);
            }
            if(Input.GetMouseButtonDown(1)) 
            {
                this.UnselectCurrentEnemy();
            }
        }

        // Next and Previous enemy
        if(Input.GetKeyDown(KeyCode.LeftArrow))
        {
            this.PreviousEnemy();
        }
        else if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            this.NextEnemy();
        }
        else if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            this.IncrementCounter();
        }
        else if(Input.GetKeyDown(KeyCode.DownArrow))
        {
            this.DecrementCounter();
        }
    }
    public override void Shutdown()
    {
        base.Shutdown();
        this.UnselectCurrentEnemy(); // release the enemy into the appropriate factory if it still exists
        this.m_CoroutineBehav.StopAllCoroutines();
        GameObject.Destroy(this.m_RootObj); // also destroys the counter text child
    }
    private void NextEnemy()
    {
        // With nothing held, the search starts at type 0.
        int newIdx = 0; // the first Enemy to be found in factory count

        if(this.m_SelectedEnemy != null)
        {
            newIdx = (int)this.m_SelectedEnemy.SpriteType + 1; // the next istance of enemy
        }

        // Test if the new index is valid
        if(!this.SelectEnemy(newIdx))
        {
            // If the index is not valid then search the following ones
            while(newIdx < 7)
            {
                newIdx = newIdx + 1; // the next istance of enemy
                if(this.SelectEnemy(newIdx)) break;
            }
        }
        
    }

    private void PreviousEnemy()
    {
        // With nothing held, the search starts at type 7 and walks down to 0.
        int newIdx = 7; // the last Enemy to be found in factory count

        if(this.m_SelectedEnemy != null)
        {
            newIdx = (int)this.m_SelectedEnemy.SpriteType - 1; // the next istance of enemy
        }

        // Test if the new index is valid
        if(!this.SelectEnemy(newIdx))
        {
            // If the index is not valid then search the previous ones
            while(newIdx > 0)
            {
                newIdx = newIdx - 1; // the next istance of enemy
                if(this.SelectEnemy(newIdx)) break;
            }
        }
    }

    private void IncrementCounter()
    {
        // Pre-increment, then clamp: pressing up at 20 gives 21, which is set back to 20.
        if((++this.m_Counter) > c_MaxCount)
        {
            this.m_Counter = c_MaxCount;
        }

        this.UpdateCounterText();;
    }

    private void DecrementCounter()
    {
        // Pressing down at 1 gives 0, which is set back to 1, so at least one enemy is always
        // spawned.
        if((--this.m_Counter) < 1)
        {
            this.m_Counter = 1;
        }

        this.UpdateCounterText();
    }

    private void UpdateCounterText()
    {
        this.m_CounterText.SetupTk2dTextMesh(this.m_Counter.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Returns false when the index is out of range, the type is unhandled or its pool has no free
    /// element. The previous enemy is released even in those cases.
    /// </summary>
    private bool SelectEnemy(int idx)
    {
        // Release the previous Enemy : it has been saved
        this.UnselectCurrentEnemy();

        // Get a new instance
        this.m_SelectedEnemy = this.GetEnemyOfType(idx);

        // Activate the enemy if it has been found
        if(this.m_SelectedEnemy != null)
        {
            this.m_SelectedEnemy.enabled = false; // to disable its OnEnable (and by so avoiding re-registering)
            this.m_SelectedEnemy.transform.parent = this.m_RootObj.transform; // attach it to the Factory Root
            // Activating the root also shows the counter label and lets the root's behaviour run
            // coroutines.
            this.m_RootObj.SetActive(true);
            return true;
        }

        return false;
    }

    private void UnselectCurrentEnemy()
    {
        if(this.m_SelectedEnemy == null) return;

        // The component is re-enabled before release because SelectEnemy disabled it.
        this.m_SelectedEnemy.enabled = true;
        this.m_SelectedEnemy.ReleaseEntity();
        this.m_SelectedEnemy = null;
        this.m_RootObj.SetActive(false);
        this.m_IsCoroutineActive = 0x0; // deactivating the root stops the spawn coroutine
    }

    private void SpawnCurrentEnemy(Vector3 pos)
    {
        this.m_IsCoroutineActive = 0x1;
        this.m_CoroutineBehav.StartCoroutine(this.SpawnEnemiesCoroutine(pos));
    }

    private ISpawnable GetSwarmOfType(ESpriteType spriteType,Vector3 pos) // much like enemy behaviour factory
    {
        ISpawnable spawnable = null;

        switch(spriteType)
        {
            case ESpriteType.Hornet:
                spawnable = new Swarm<Hornet>(pos,this.m_Counter);
                break;
            case ESpriteType.SimpleHornet:
                spawnable = new Swarm<SimpleHornet>(pos,this.m_Counter);
                break;
            case ESpriteType.SpawnableEnemiesCount:
                spawnable = new Swarm<HornetEgg>(pos,this.m_Counter);
                break;
            case ESpriteType.HornetMother:
                spawnable = new Swarm<HornetMother>(pos,this.m_Counter);
                break;
            case ESpriteType.HornetMotherChrysalis:
                spawnable = new Swarm<HornetMotherChrysalis>(pos,this.m_Counter);
                break;
            case ESpriteType.Cricket:
                spawnable = new Swarm<Cricket>(pos,this.m_Counter);
                break;
            case ESpriteType.FishStick:
                spawnable = new Swarm<FishStick>(pos,this.m_Counter);
                break;
            case ESpriteType.Rot:
                spawnable = new Swarm<Rot>(pos,this.m_Counter);
                break;
            default:
                XKLog.Log("Error",string.Format("{0} is not managed yet by the EnemySpawner",spriteType.ToString()));
                break;
        }

        return spawnable;
    }

    private Enemy GetEnemyOfType(int idx) // much like the swarm factory
    {
        Enemy enemy = null;

        // Indices outside 0 to 7 give null without logging. The NextEnemy and PreviousEnemy
        // searches rely on this when they step past either end.
        if(idx >= 0 && idx < 8)
        {
            ESpriteType spriteType = (ESpriteType)(byte)idx;

            switch(spriteType)
            {
                case ESpriteType.Hornet:
                    // GetElement returns null when the pool has no free element, so a valid type
                    // can still give no enemy.
                    enemy = this.m_AIFactory.GetFactoryOfType<Hornet>().GetElement();
                    break;
                case ESpriteType.SimpleHornet:
                    enemy = this.m_AIFactory.GetFactoryOfType<SimpleHornet>().GetElement();
                    break;
                case ESpriteType.SpawnableEnemiesCount:
                    enemy = this.m_AIFactory.GetFactoryOfType<HornetEgg>().GetElement();
                    break;
                case ESpriteType.HornetMother:
                    enemy = this.m_AIFactory.GetFactoryOfType<HornetMother>().GetElement();
                    break;
                case ESpriteType.HornetMotherChrysalis:
                    enemy = this.m_AIFactory.GetFactoryOfType<HornetMotherChrysalis>().GetElement();
                    break;
                case ESpriteType.Cricket:
                    enemy = this.m_AIFactory.GetFactoryOfType<Cricket>().GetElement();
                    break;
                case ESpriteType.FishStick:
                    enemy = this.m_AIFactory.GetFactoryOfType<FishStick>().GetElement();
                    break;
                case ESpriteType.Rot:
                    enemy = this.m_AIFactory.GetFactoryOfType<Rot>().GetElement();
                    break;
                default:
                    XKLog.Log("Error",string.Format("{0} is not managed yet by the EnemySpawner",spriteType));
                    break;
            }
        }

        return enemy;
    }

    private IEnumerator SpawnEnemiesCoroutine(Vector3 pos)
    {
        // The swarm is built from the held enemy's type and the counter value at the moment of the
        // click.
        ISpawnable swarm = this.GetSwarmOfType(this.m_SelectedEnemy.SpriteType,pos);
        swarm.InitializeSpawnable(null);

        // The loop always runs m_Counter times. When Spawn returns false, the coroutine waits the
        // swarm's spawn time before the next pass. Spawn gets pos by reference, so the swarm can
        // move the spawn point between passes.
        for(int i = 0 ; i < this.m_Counter ; ++i)
        {
            if(!swarm.Spawn(ref pos))
            {
                yield return new WaitForSeconds(swarm.GetSpawnTime());
            }
        }

        // Clearing the flag lets the next left click start another swarm.
        this.m_IsCoroutineActive = 0x0;
    }
    #endregion
}
