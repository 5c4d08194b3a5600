using UnityEngine;

public static class Constants
{
    // SCREENS
    public const float SCREEN_WIDTH_REF                     =   1024.0f;    // orthographic camera size = 768, resolution = 1024x768
    public const float SCREEN_HEIGHT_REF                    =   768.0f;     // orthographic camera size = 768, resolution = 1024x768
    public const float SCREEN_WIDTH_REF_HALF                =   512.0f;     // half of supra constant
    public const float SCREEN_HEIGHT_REF_HALF               =   384.0f;     // half of supra constant
    public const float SCREEN_WIDTH_REF_REVERSE             =  1f/Constants.SCREEN_WIDTH_REF;      // reversed unit size
    public const float SCREEN_HEIGHT_REF_REVERSE            =  1f/Constants.SCREEN_HEIGHT_REF;     // reversed unit size
    public const float SCREEN_RATIO_REF                     =   Constants.SCREEN_WIDTH_REF/Constants.SCREEN_HEIGHT_REF;  // reference ratio of screen
    public const float SCREEN_WIDTH                         =   Constants.SCREEN_WIDTH_REF;     // screen width in the tk2d (reference) units
    public const float SCREEN_HEIGHT                        =   Constants.SCREEN_HEIGHT_REF;    // screen height in the tk2d (reference) units

    // INVENTORY
    public const int ITEMS_COUNT_MAX_IN_INVENTORY           =   4;          // 4 is the maximum count in 
    
    // COUNT
    public const int LASERS_COUNT                           =   7;          // name itself 
    public const int WEAPONS_COUNT                          =   6;          // name itself 
    public const int FIELDITEMS_COUNT                       =   6;          // name itsefl
    public const int ENERGY_COUNT                           =   2;          // spam + boost
    public const int LASERS_SLOT_COUNT                      =   14;         // There are 14 laser slots (7 + 6 + 1 (reserved for premium items))
    public const int HOME_PLACE_COUNT                       =   5;          // total place capacity
    public const int HOME_PLACE_GIFT_LEVEL                  =   5;          // something is offered at level 5

    // APP NAME
    public const string APP_NAME                            =   "Laser Cross";   // A GREAT APPLICATION

    // FLOAT
    public const float FLOAT_FAR                            =   5120.0F;    // raycast far laser  
    public const float FLOAT_NEAR_ZERO                      =   0.001f;     // raycast near percent part on laser ray vector from 0 to 1
    public const float FLOAT_NEAR_ONE                       =   0.999f;     // raycast near percent part on laser ray vector from 0 to 1

    // References (Constants)
    public static readonly float SCREEN_WIDTH_REAL          =   Screen.width;
    public static readonly float SCREEN_HEIGHT_REAL         =   Screen.height;
    public static readonly float SCREEN_WIDTH_REAL_HALF     =   Constants.SCREEN_WIDTH_REAL*0.5f;
    public static readonly float SCREEN_HEIGHT_REAL_HALF    =   Constants.SCREEN_HEIGHT_REAL*0.5f;

    public static readonly float SCREEN_WIDTH_REAL_REVERSE  =   1.0f/Constants.SCREEN_WIDTH_REAL;      // reversed unit size
    public static readonly float SCREEN_HEIGHT_REAL_REVERSE =   1.0f/Constants.SCREEN_HEIGHT_REAL;     // reversed unit size

    public static readonly float SCREEN_RATIO_REAL          =   Constants.SCREEN_WIDTH_REAL*Constants.SCREEN_HEIGHT_REAL_REVERSE;   // real ratio of screen

    public static readonly float SCREEN_TK2D_TOTAL_WIDTH    =   Constants.SCREEN_HEIGHT_REF*Constants.SCREEN_RATIO_REAL;            // real width of the screen displayed with tk2d engine
    public static readonly float SCREEN_TK2D_TOTAL_WIDTH_HALF =  Constants.SCREEN_TK2D_TOTAL_WIDTH*0.5f;
    
    public static readonly float SCREEN_TK2D_USED_WIDTH     =   Constants.SCREEN_RATIO_REF*Constants.SCREEN_HEIGHT_REAL;            // width used with fixed ratio
    public static readonly float SCREEN_TK2D_DEATH_ZONE     =   Constants.SCREEN_WIDTH_REAL - Constants.SCREEN_TK2D_USED_WIDTH;    // width useless because of the ratio  
    public static readonly float SCREEN_TK2D_DEATH_ZONE_HALF=   Constants.SCREEN_TK2D_DEATH_ZONE*0.5f;    

    public static readonly float SCREEN_WIDTH_RATIO         =   Constants.SCREEN_WIDTH_REF*Constants.SCREEN_WIDTH_REAL_REVERSE;   
    public static readonly float SCREEN_HEIGHT_RATIO        =   Constants.SCREEN_HEIGHT_REF*Constants.SCREEN_HEIGHT_REAL_REVERSE;
    public static readonly float SCREEN_WIDTH_RATIO_REVERSE =   1.0f/Constants.SCREEN_WIDTH_RATIO;
    public static readonly float SCREEN_HEIGHT_RATIO_REVERSE=   1.0f/Constants.SCREEN_HEIGHT_RATIO;

    public static readonly float SCREEN_FROM_REAL_TO_REF_RATIO = Constants.SCREEN_RATIO_REAL/Constants.SCREEN_RATIO_REF;       // real/reference screen size
   
    public static readonly Vector3 SCREEN_BOTTOM_LEFT       = new Vector3(0f,0f,0f);  // left corner
    public static readonly Vector3 SCREEN_BOTTOM_RIGHT      = new Vector3(Constants.SCREEN_WIDTH_REF,0f,0f); // right corner
    public static readonly Vector3 SCREEN_TOP_RIGHT         = new Vector3(Constants.SCREEN_WIDTH_REF,Constants.SCREEN_HEIGHT_REF,0f); // right corner
    public static readonly Vector3 SCREEN_TOP_LEFT          = new Vector3(0f,Constants.SCREEN_HEIGHT_REF,0f); // left corner
    public static readonly Vector3 SCREEN_MIDDLE            = new Vector3(Constants.SCREEN_WIDTH_REF_HALF,Constants.SCREEN_HEIGHT_REF_HALF,0f); // middle
    public static readonly Vector3 SCREEN_SIZE              = new Vector3(Constants.SCREEN_WIDTH_REF,Constants.SCREEN_HEIGHT_REF,0f);
    public static readonly Bounds SCREEN_BOUNDS             = new Bounds(Constants.SCREEN_MIDDLE,Constants.SCREEN_SIZE);

    public static readonly Color INTERFACE_GLOW_COLOR_HIGHLIGHT = new Color32(0,186,255,255);   
    public static readonly Color INTERFACE_GLOW_COLOR_BASE      = new Color32(0,186,255,155);
    public static readonly Color INTERFACE_GLOW_COLOR_MENU      = new Color32(0,186,255,215);
    public static readonly Color INTERFACE_COLOR_BASE           = new Color32(167,231,255,155);

    public static readonly Color COLOR_PRESSED              =   Color.green;
    public static readonly Color COLOR_UNLOCKED             =   Color.white;
    public static readonly Color COLOR_LOCKED               =   Color.grey;

    public static readonly Vector2 VECTOR2_FAR              =   new Vector2(Constants.FLOAT_FAR,Constants.FLOAT_FAR);
    public static readonly Vector3 VECTOR3_FAR              =   Constants.VECTOR2_FAR;
    public static readonly Vector3 VECTOR3_LEFT             =   new Vector3(-1.0F,0.0F,0.0F);   // for spark
    public static readonly Vector3 VECTOR3_INVALID          =   new Vector3(float.MaxValue,float.MaxValue,float.MaxValue);   // no position yet

    // GAMEOBJECT NAME
    public const string DEFAULT_PLAYER_WORLD                =   "_Player";  // to stick to the root GameObject in Unity2d
	public const string FX_CONFIG_FILENAME					=	"FxConfig"; // to deal with FX Set instantiation settings

    // PARSING DATAS
    public const char CHAR_DATAS_DELIMITER                  =   '#';
    public const char CHAR_FIELD_DELIMITER                  =   ';';
    public const char CHAR_PASSWORD_MASK                    =   '*';        // reserved for encryption mask

    // Vars
    public const byte NUCLEARBATTERIES_PURCHASED   =   5;       // initialized constant to the number
    public const byte NUCLEARBATTERIES_MAXSTOCK    =   99;      // maximum stock for the player's accumulator
    
    // DEBUG KEYS
    public const KeyCode KEY_LEVEL_FINISHED                 =   KeyCode.Return;     // Used to debug a level by pressing a Key that calls OnLevelFinished
    public const KeyCode KEY_KILL_ALL                       =   KeyCode.K;          // Used to kill all spawned Enemies in game during the level
    public const KeyCode KEY_BUY_ALL                        =   KeyCode.A;          // Used to buy all the Equipment so that we can equip some if unlocked
    public const KeyCode KEY_LOG_MEMORY                     =   KeyCode.M;          // Used to log the Memory content
    public const KeyCode KEY_PAUSE                          =   KeyCode.P;          // Used to pause the game while playing

    // SAVINGS ENTRIES
    public const string SAVE_ENTRY_SOUNDENABLED             =   "SoundEnabled";     // Argument bool : is Sound enabled
    public const string SAVE_ENTRY_LEVELBYCITY              =   "City_{0}";         // BEWARE KEEP formatting HOLDER !!! Argument byte[] : current highest level reached in the city
    public const string SAVE_ENTRY_CURRENTLEVELID           =   "CurrentLevelId";   // Argument int : the current level designated by its Id
    public const string SAVE_ENTRY_PLAYERLEVEL              =   "PlayerLevel";      // Argument uint : the current player level
    public const string SAVE_ENTRY_COINS                    =   "PlayerCoins";      // Argument uint : the amount of coins the player has
    public const string SAVE_ENTRY_NUCLEARBATTERIES         =   "NuclearBatteriesCount";// Argument uint : the amount of nuclear batteries the player has
    public const string SAVE_ENTRY_EQUIPMENT                =   "{0}_{1}";          // BEWARE KEEP formatting HOLDER !!! Argument EquipmentSO[] : equipment savings (type, id, unlocked/reward, equipped)
    public const string SAVE_ENTRY_KNOWNENEMIES             =   "EnemiesKnown";     // Argument uint[] : enemies known with index describing position in series, count describing enemies routes known
    public const string SAVE_ENTRY_CAPTUREDENEMIES          =   "CapturedEnemies";  // Argument uint[] : enemies captured with index describing the the enemy index, and count the number
    public const string SAVE_ENTRY_ITEMSTOCK                =   "ItemStock_{0}";    // BEWARE KEEP formatting HOLDER ONLY FOR MAGNOCHARGE !!! Argument uint[] : stock for item except for NANO and MAGNOCHARGE (INFINITE)
    public const string SAVE_ENTRY_HOMEPLACES               =   "HomePlaces";       // Argument bool[] : isLocked with HOME_PLACE_COUNT size (giftId incorporated)
    public const string SAVE_ENTRY_HOMEMISSION              =   "HomeMission";      // Argument bool[] 0=current mission don't exist, 1=created  
    public const string SAVE_ENTRY_BONUSMISSIONS            =   "BonusMissions";    // Argument string[] format done by the Missions.Factory (guidFromGO)
    public const string SAVE_ENTRY_LEVELATTEMPT             =   "LevelAttempt{0}";  // BEWARE KEEP formatting HOLDER !!! Argument byte[] : record the difficulty achieved at a level (numbered from 0)
    public const string SAVE_ENTRY_SCORE                    =   "TotalScore";       // Argument uint : total score
    public const string SAVE_ENTRY_TOTALWATCHAD             =   "TotalWatchAd";     // Argument ushort : total number of Ad seen by the player
    public const string SAVE_ENTRY_TOTALSUCCESSFRIEND       =   "TotalSuccessFriend";// Argument ushort : total number of facebook sucessfull share
    public const string SAVE_ENTRY_EQUIPMENTALREADYSAW      =   "EquipAlreadySaw_{0}";// BEWARE KEEP formatting HOLDER !!! Argument equipment already saw in its category
    public const string SAVE_ENTRY_EQUIPMENTALREADYUSED     =   "EquipAlreadyUsed_{0}";// BEWARE KEEP formatting HOLDER !!! Argument equipment already used in its category
    public const string SAVE_ENTRY_SPAMALREADYUSED          =   "SpamAlreadyUsed";  // Argument bool spamUsed :the spam was already used at least once
    public const string SAVE_ENTRY_BOOSTALREADYUSED         =   "BoostAlreadyUsed"; // Argument bool boostUsed :the boost was already used at least once

    // RESSOURCES PATH
    public const string PATH_TO_TK2DTEXTMESH_PREFAB         =   "Prefabs/Utilities/TextMesh";
}
