/*
 * Numeric codes shared across the program: event and HP-change kinds, game phases, robot and
 * device kinds, robot IDs, buff IDs and UI states, plus one table loaded from a file.
 * HpChangeType, HitType, PunishType and DeathType copy BattleTypeID's numbers, and RobotType and
 * DeviceID copy RobotUserID's and RobotType's, so these groups stay numerically in step with their
 * source. RobotLoginConfig is the only class with methods: LoadConfig reads a comma-separated file
 * row by row into StandardRobotTypeTab through ParseEntityString, and GetConfig hands that same
 * table out.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One number space, 1 to 19 with no gaps, for hits, penalties, kills and HP recoveries. The
/// narrower classes below copy these values and HpChangeDescription is indexed by them, so
/// renumbering here moves all of them at once.
/// </summary>
public class BattleTypeID
{
    public const int HIT_BULLET		= 1;
    public const int HIT_GOLF		= 2;
    public const int HIT_CRASH		= 3;

    public const int SERVER_KILL	= 4;
    
    public const int WARNING		= 5;
    public const int OVER_POWER		= 6;
    public const int OVER_FREQ      = 7;
    public const int OVER_SPEED		= 8;
    public const int OVER_HEAT		= 9;
    public const int MODULE_OFFLINE = 10;
    public const int WIFI_OFFLINE	= 11;

    /// <summary>
    /// HIT_MISSILE sits at 12, after the penalty codes, not beside the other hits at 1 to 3, so hit
    /// kinds can't be tested as one numeric range.
    /// </summary>
    public const int HIT_MISSILE = 12;

    //=====BuffTpye=====
    public const int RECOVER_SAPPER = 13;
    public const int RECOVER_RFID	= 14;
    public const int RECOVER_AIRPORT = 15;
    public const int SERVER_RESET = 16;

    public const int RECOVER_GUARD_KILL = 17;
    public const int RECOVER_GUARD_ATTACK = 18;

    public const int RECVER_PERFORMANCE = 19;
}

/// <summary>
/// A separate small number space: RecordType.HP_CHANGE and BattleTypeID.HIT_BULLET are both 1 but
/// belong to different sets, so a value needs its class known to be read.
/// </summary>
public class RecordType
{
    public const int HP_CHANGE = 1;
    public const int TRIGGER_EVENT= 2;
    public const int ROBOT_DEATH = 3;
}

/// <summary>
/// Every constant copies the BattleTypeID value of the same name, so the two compare equal as ints.
/// RECOVER_PERFORMANCE takes its value, 19, from BattleTypeID.RECVER_PERFORMANCE.
/// </summary>
public class HpChangeType
{
    public const int HIT_GOLF       = BattleTypeID.HIT_GOLF;
    public const int HIT_MISSILE    = BattleTypeID.HIT_MISSILE;
    public const int HIT_BULLET		= BattleTypeID.HIT_BULLET;
    public const int HIT_CRASH		= BattleTypeID.HIT_CRASH;
    public const int WARNING		= BattleTypeID.WARNING;
    public const int OVER_POWER     = BattleTypeID.OVER_POWER;
    public const int OVER_FREQ      = BattleTypeID.OVER_FREQ;
    public const int OVER_SPEED     = BattleTypeID.OVER_SPEED;
    public const int OVER_HEAT      = BattleTypeID.OVER_HEAT;
    public const int MODULE_OFFLINE = BattleTypeID.MODULE_OFFLINE;
    public const int WIFI_OFFLINE   = BattleTypeID.WIFI_OFFLINE;
    public const int SERVER_KILL    = BattleTypeID.SERVER_KILL;

    public const int RECOVER_SAPPER = BattleTypeID.RECOVER_SAPPER;
    public const int RECOVER_RFID   = BattleTypeID.RECOVER_RFID;
    public const int RECOVER_AIRPORT   = BattleTypeID.RECOVER_AIRPORT;
    public const int SERVER_RESET = BattleTypeID.SERVER_RESET;

    public const int RECOVER_GUARD_KILL = BattleTypeID.RECOVER_GUARD_KILL;
    public const int RECOVER_GUARD_ATTACK = BattleTypeID.RECOVER_GUARD_ATTACK;
    public const int RECOVER_PERFORMANCE = BattleTypeID.RECVER_PERFORMANCE;

	/// <summary>
	/// Indexed directly by the HP-change code: entry 0 is a placeholder and entry n describes
	/// BattleTypeID value n, e.g. HpChangeDescription[HpChangeType.HIT_MISSILE] is entry 12. The 20
	/// entries cover codes 0 to 19, so a code of 20 or above, or a negative one, throws
	/// IndexOutOfRangeException; a new code needs a string at the matching position.
	/// </summary>
	public static string[] HpChangeDescription = new string[] {
        "none", 
        "小子弹", 
        "高尔夫", 
        "撞击",
        "服务器杀死",
        "警告", 
        "超功率",
        "超频率", 
        "超速度", 
        "超热量", 
        "模块离线", 
        "Wifi离线",
        "飞镖", 
        "工程车恢复",
        "RFID恢复",
        "停机坪恢复",
        "服务器重置",
        "哨兵击杀回血",
        "哨兵攻击回血",
        "性能恢复"
    };
}	

/// <summary>
/// The four hit codes 1, 2, 3 and 12, taken from BattleTypeID.
/// </summary>
public class HitType
{
	public const int HIT_GOLF       = BattleTypeID.HIT_GOLF;
    public const int HIT_MISSILE    = BattleTypeID.HIT_MISSILE;
    public const int HIT_BULLET		= BattleTypeID.HIT_BULLET;
	public const int HIT_CRASH		= BattleTypeID.HIT_CRASH;
}

/// <summary>
/// Penalty codes copied from BattleTypeID: 4 to 8, 10 and 11.
/// </summary>
public class PunishType
{
	public const int WARNING		= BattleTypeID.WARNING;
    public const int OVER_POWER	    = BattleTypeID.OVER_POWER;
    public const int OVER_FREQ      = BattleTypeID.OVER_FREQ;       
    public const int OVER_SPEED		= BattleTypeID.OVER_SPEED;
    public const int MODULE_OFFLINE = BattleTypeID.MODULE_OFFLINE;
    public const int WIFI_OFFLINE   = BattleTypeID.WIFI_OFFLINE;
    public const int SERVER_KILL    = BattleTypeID.SERVER_KILL;
}


public class DeathType
{
    public const int HIT_GOLF       = BattleTypeID.HIT_GOLF;
    /// <summary>
    /// HIT_GUN holds BattleTypeID.HIT_MISSILE, 12, so a death stored as DeathType.HIT_GUN equals
    /// HpChangeType.HIT_MISSILE.
    /// </summary>
    public const int HIT_GUN        = BattleTypeID.HIT_MISSILE;
    public const int HIT_BULLET		= BattleTypeID.HIT_BULLET;
    public const int HIT_CRASH		= BattleTypeID.HIT_CRASH;
    public const int WARNING		= BattleTypeID.WARNING;
    public const int OVER_POWER     = BattleTypeID.OVER_POWER;
    public const int OVER_FREQ      = BattleTypeID.OVER_FREQ;
    public const int OVER_SPEED     = BattleTypeID.OVER_SPEED;
    public const int MODULE_OFFLINE = BattleTypeID.MODULE_OFFLINE;
    public const int WIFI_OFFLINE   = BattleTypeID.WIFI_OFFLINE;
    public const int SERVER_KILL    = BattleTypeID.SERVER_KILL;
    public const int OVER_HEAT      = BattleTypeID.OVER_HEAT;
}

public class WarningLevel
{
    public const int LEVEL_ONE		= 1;
    public const int LEVEL_TWO		= 2;
}


/// <summary>
/// Phases are numbered 1 to 8 with no 0 member, so a zero-initialized phase field matches none of
/// them.
/// </summary>
public class GameProgressType
{
    public const int FREE           = 1;
    public const int PREPARE        = 2;
    public const int SELFCHECK      = 3;
    public const int FREEZE         = 4;
    public const int BATTLE         = 5;
    public const int BATTLE_VALIDATE= 6;
    public const int BATTLE_CONFIRM = 7;
    public const int PAUSE = 8;
}


/// <summary>
/// Robot and field-object kinds in one byte: robots 1 to 8, field objects 35 to 54, other endpoints
/// at 64 to 67, 0x50 and 0x80, and the two wildcards at 254 and 255. INVALID is 0, so a new zeroed
/// byte reads as no kind.
/// </summary>
public class RobotType
{
    public const byte INVALID       =  0;
    public const byte INFANTRY		=  1;
    public const byte HERO			=  2;
    public const byte SAPPER		=  3;
    public const byte GUARD		    =  4;
    public const byte AIRPLANE	    =  5;
    public const byte MISSILE_LAUNCHER = 6;
    public const byte RADAR		    =  7;
    public const byte OUTPOST	    =  8;

    // robotmodel在(35~60)
    public const byte SUPPLY        = 35;
    public const byte ISLAND        = 36;
    public const byte MAIN_BUFF     = 37;
    public const byte AIRPORT       = 38;
    public const byte LIFT          = 39;
    public const byte FLYCAT        = 40;
    public const byte SUPPLYSCREEN  = 41;
    public const byte MISSILESILO   = 48;
    public const byte MOTODOOR      = 49;
    public const byte FIREPOINT     = 52;
    public const byte TIMNECOUNT    = 53;
    public const byte GROUNDLIGHTEFFECT = 54;

    public const byte SERVERUI      = 64;
    public const byte PCCLIENT      = 0x50;
    public const byte BASESTATION   = 0x80;


    /// <summary>
    /// The two highest byte values are kept for targets covering several kinds; ROBOT_TYPE_ALL is
    /// 255, the largest a byte holds.
    /// </summary>
    public const byte ROBOT_BUT_BASE 	= 254;
    public const byte ROBOT_TYPE_ALL 	= 255;

    public const byte ENV_DEVICE_X  = 65;
    public const byte ENV_DEVICE_Y  = 66;
    public const byte ENV_DEVICE_Z  = 67;

    // 机器人ID范围: 红方 [RED_HERO, RED_ROBOT_MAX), 蓝方 [BLUE_HERO, BLUE_ROBOT_MAX)
    public const byte RED_HERO      = RobotUserID.ROBOT_RED1;
    public const byte RED_ROBOT_MAX = RobotUserID.ROBOT_REDMAX;
    public const byte BLUE_HERO     = RobotUserID.ROBOT_BLUE1;
    public const byte BLUE_ROBOT_MAX = RobotUserID.ROBOT_BLUEMAX;
}


public class DeviceType
{
    //device_type1
    public const byte MAIN_CONTROLLER = 1;
    public const byte AMOR = 2;
    public const byte SHOOTER = 3;
    public const byte RFID = 4;
    public const byte BLOOD_BAR = 5;
    public const byte CAMERA = 6;
    public const byte VIDEO_TRANSFER = 7;
    public const byte WIFI = 8;
    public const byte MOTOR_DRIVER = 9;
    public const byte ROBOT_CONTROL = 10;
    public const byte BLOOD_POOL = 11;
    public const byte TRAP = 12;
    public const byte AIRCRAFT_TRIGGER = 13;
    public const byte LOCATOR = 14;
    public const byte POWERMGR = 15;
    public const byte CAPACITANCE = 16;
    public const byte LASERDET = 17;

    /// <summary>
    /// Module codes lie apart from the consecutive 1 to 17 above: 0x93 (147) for the base robot
    /// module, 0x20 to 0x22 (32 to 34) for three environment modules, 0x80 (128) for PC and 0xFF,
    /// the largest byte, for all.
    /// </summary>
    public const byte BASEROBOT_MODULE = 0x93;
    public const byte ENVDEVICE_MODULEA = 0x20;
    public const byte ENVDEVICE_MODULEB = 0x21;
    public const byte ENVDEVICE_MODULEC = 0x22;

    public const byte PC        = 0x80;
    public const byte ALL       = 0xFF;
}

public class GameWinType
{
    public const int WINNER_RED		 =   1; // 红方获胜
    public const int WINNER_BLUE	 =   2; // 蓝方获胜
    public const int Tie	     =   3; // 平局
}

public class WinMode
{
    public const int BASEBLOOD       =   1; 
    public const int ALLROBOTBLOOD   =   2;
    public const int ROBOTALIVENUMBER=   3; 
}

public class GameModeType
{
    public const int STANDARD_MODE        =   1;// 单局标准赛
    public const int ICRA_MODE	          =   2;// 循环赛
    public const int TECH_CHANLLENGE_MODE =   3;// 技术挑战赛
    public const int STUDENT_MODE         =   4;// 学生赛
    public const int USER_A_MODE          =   5;// 用户A模式
    public const int USER_B_MODE          =   6;
    public const int Individual_MODE =   7;// 单人赛

}

public class RobotStatusType
{
    public const int NOT_JOIN_BATTLE	= -1; // 未出场
    public const int DEATH				= 0; // 死亡
    public const int ALIVE				= 1; // 存活
}

public class ClientStatus
{
    public const int ONLINE				= 1; // Client在线
    public const int OFFLINE				= 2; // Client离线
}
/// <summary>
/// Numbered differently from ClientStatus: here OFFLINE is 0 and ONLINE 1, there ONLINE is 1 and
/// OFFLINE 2, so a status value means something only with its class known.
/// </summary>
public class EnvStatus{
    public const int OFFLINE        =       0;
    public const int ONLINE         =       1;    
}
/// <summary>
/// Buff IDs 1 to 25 with no gaps; each level of one effect is its own ID, e.g. BuffID_SubADPCT_LV1
/// to LV4 are 10 to 13.
/// </summary>
public class BuffID
{
    public const int BuffID_AddHPStatVal_LV1 = 1; //机器人定点回血buffer
    public const int BuffID_AddHPStatVal_LV2 = 2;
    public const int BuffID_AddHPStatPCT_LV1 = 3;
    public const int BuffID_AddHPStatPCT_LV2 = 4;
    public const int BuffID_AddHPStatPCT_LV3 = 5;
    public const int BuffID_AddHPContVal_LV1 = 6;
    public const int BuffID_AddHPContVal_LV2 = 7;
    public const int BuffID_AddHPContPCT_LV1 = 8;
    public const int BuffID_AddHPContPCT_LV2 = 9;
    public const int BuffID_SubADPCT_LV1 = 10;
    public const int BuffID_SubADPCT_LV2 = 11;
    public const int BuffID_SubADPCT_LV3 = 12;
    public const int BuffID_SubADPCT_LV4 = 13;
    public const int BuffID_InCincibilityForever = 14;
    public const int BuffID_SubDefendence_LV1 = 15;//机器人伤害衰减buffer
    public const int BuffID_SubDefendence_LV2 = 16;
    public const int BuffID_AccCoolRatePCT = 17;//机器人降温系数buffer
    public const int BuffID_Giddy = 18;//机器人眩晕buffer
    public const int BuffID_DeathDuration = 19;
    public const int BuffID_InCincibilityInTime = 20;
    public const int BuffID_RestorePCT = 21;//机器人补给点或停机坪buffer
    public const int BuffID_SubADPCT_BaseNoGuard = 22;
    public const int BuffID_SubADPCT_BaseWithGuard = 23;
    public const int BuffID_SmallRune = 24;//小能量机关buffer
    public const int BuffID_BigRune = 25;//大能量机关buffer
}

public class BuffExcuteType
{
    public const int ADD_BUFF = 1;
    public const int REMOVE_BUFF = 2;
    public const int CLR_BUFF = 3;
}

/// <summary>
/// Each color is one byte per channel in 0xRRGGBB order, as Red 0xFF0000 and Blue 0x0000FF show,
/// and the Half colors use 0x7F per lit channel. Orange holds Red's value and Cyan holds Blue's, so
/// each pair compares equal. These are static fields, not const, so they can be reassigned at run
/// time and can't serve as case labels in a switch.
/// </summary>
public class EnergyRune_LightColor
{
    public static uint Black			= 0X000000;
    public static uint White			= 0XFFFFFF;
    public static uint HalfWhite		= 0X7F7F7F;
    public static uint Red				= 0XFF0000;
    public static uint HalfRed		    = 0X7F0000;
    public static uint Blue			    = 0X0000FF;
    public static uint HalfBlue		    = 0X00007F;
    public static uint Orange			= 0xFF0000;
    public static uint Cyan			    = 0x0000FF;
}

/// <summary>
/// Small rune states are 0 to 3 and big rune states the same four phases plus 4, e.g.
/// Big_Activating 0x06 is Small_Activating 0x02 + 4. For these eight values the low two bits give
/// the phase and bit 2 tells big from small: 6 &amp; 3 is 2 and 6 &amp; 4 is 4.
/// </summary>
public class ATTACKRUNE_LOGIC_STATE
{
    public const byte Small_Disable		   = 0x00;
    public const byte Small_Available		   = 0x01;
    public const byte Small_Activating		   = 0x02;
    public const byte Small_Achieved		   = 0x03;
    
    public const byte Big_Disable			   = 0x04;
    public const byte Big_Available			   = 0x05;
    public const byte Big_Activating			   = 0x06;
    public const byte Big_Achieved		       = 0x07;
}
/// <summary>
/// For every state above, shifting right by two gives this type, e.g. Big_Activating 0x06 &gt;&gt;
/// 2 is 1, BigRune.
/// </summary>
public class ATTACKRUNE_TYPE
{
    public const byte SmallRune = 0x00;
    public const byte BigRune = 0x01;
}

/// <summary>
/// Reliving to DeathByServerKill, 5 to 8, hold the same numbers as UIExceptionType's uiReliving to
/// uiDeathByServerKill, and Normal 0 matches uiNormal; 1 to 4 have no member here.
/// </summary>
public class RobotDeathType
{
    public const int Normal = 0;
    public const int Reliving = 5;
    public const int CanRelive = 6;
    public const int DeathInterval = 7;
    public const int DeathByServerKill = 8;
}
public class UIExceptionType {
    public const int uiNormal = 0;
    public const int uiBatteryWeak = 1;
    public const int uiWifiWeak = 2;
    public const int uiModuleOffline = 3;  
    public const int uiWifiOffline = 4;
    public const int uiReliving = 5;
    public const int uiCanRelive = 6;
    public const int uiDeathResult = 7;
    public const int uiDeathByServerKill = 8;
}
public class UIRobotBkImgType {
    public const int uiRbNoJoin = 1;
    public const int uiRbSurvivalJoin = 2;
    public const int uiRbDeadJoin = 3;
}

public class SupplyFailType
{
    public const byte None = 0;
    public const byte Warning = 1;
    public const byte Error = 2;
}
public class AirplaneStatusType
{
    public const byte AIRPLANE_NONE = 0x00;
    public const byte AIRPLANE_NOT_STOP = 0x01;
    public const byte AIRPLANE_STOP = 0x02;
}

public class RouteType 
{
    public const int ServerToClient = 1;
    public const int ClientToClient = 2;
}

public class NetObjectType
{
    public const int Infantary = 1;
    public const int Bullet = 2;
    public const int ResvcEnergyRune = 3;
    public const int ResvcSupply = 4;
    public const int ResvcBaseStation = 5;
    public const int ResvcElevator = 6;
    public const int ResvcAirport = 7;
    public const int Aerial = 8;
}

public class SupplyErrorCodeType
{
    public const byte None = 0;
    public const byte BulletGear0 = 1;
    public const byte BulletGear1 = 2;
    public const byte Loadselector0 = 3;
    public const byte Box0 = 4;
    public const byte Box1 = 5;
    public const byte Box2 = 6;
    public const byte Relase = 7;
    public const byte Scales = 8;
}
//通过regisitClient设置机器人登录类型
public class RobotLoginConfig {
    /// <summary>
    /// The one object Instance hands out; it carries no data, since the table and both loaders are
    /// static.
    /// </summary>
    private static RobotLoginConfig m_instance;

    public static RobotLoginConfig Instance
    {
        // Created on first read and kept afterwards; the constructor is private, so this getter is
        // the only way to obtain an object.
        get {
            if (m_instance == null) {
                m_instance = new RobotLoginConfig();
            }
            return m_instance;
        } 
    }

    private RobotLoginConfig() {
        
    }

    /// <summary>
    /// Returns the live table itself, not a copy, so changes made through it show for every caller;
    /// before any LoadConfig or ParseEntityString call it is empty.
    /// </summary>
    public static Dictionary<int, byte> GetConfig() {
        return StandardRobotTypeTab;
    }

    /// <summary>
    /// Reads the whole file as UTF-8 and feeds each data row to ParseEntityString. A missing file
    /// throws FileNotFoundException before the table changes. The table is never cleared, so
    /// loading twice merges both files, the later value winning for a repeated adapter ID.
    /// </summary>
    public static void LoadConfig(string path) {
        if (!File.Exists(path)) {
            throw new FileNotFoundException("file not found : " + path);
        }
        StringReader reader = new StringReader(File.ReadAllText(path, System.Text.Encoding.UTF8));
        // The first line is dropped without parsing, so the file's first row never reaches the
        // table; for an empty file this returns null and the loop below runs zero times.
        reader.ReadLine();
        string line = "";
        while ((line = reader.ReadLine()) != null) {
            // Only fully empty lines are skipped; a line of spaces still goes to
            // ParseEntityString, where Convert.ToInt32 throws FormatException.
            if (line == "") continue;
            ParseEntityString(line.Split(','));
        } 
    }
    
    /// <summary>
    /// Takes one split row: field 0 is the adapter ID, field 1 the robot kind, and later fields are
    /// ignored, so 65001,3,1 maps 65001 to 3. A repeated ID replaces the earlier kind rather than
    /// failing.
    /// </summary>
    public static void ParseEntityString(string[] entityString)//65001,3,1
    {
        try
        {
            int adapterID = Convert.ToInt32(entityString[0]);
            // The kind is parsed as int and cast to byte; in the default unchecked context a value
            // above 255 keeps only its low byte, so 300 is stored as 44.
            byte robotType = (byte)Convert.ToInt32(entityString[1]);
            if (StandardRobotTypeTab.ContainsKey(adapterID))
            {
                StandardRobotTypeTab[adapterID] = robotType;
            }
            else
            {
                StandardRobotTypeTab.Add(adapterID, robotType);
            }

        }
        catch (Exception ex)
        {
            // Any failure, such as a non-number field or a row of fewer than two fields
            // (IndexOutOfRangeException), is printed through Utility.PrintException and thrown
            // again, so LoadConfig stops at that row with earlier rows already stored.
            Utility.PrintException(ex);
            throw ex;
        }
    }

    public static Dictionary<int, byte> StandardRobotTypeTab = new Dictionary<int, byte>();
}
/// <summary>
/// Red IDs run 1 to 17 and blue IDs are the same plus 100, e.g. ROBOT_BLUEGUARD 107 is
/// ROBOT_REDGUARD 7 + 100; neutral devices use 201 to 210. Role names and ENV_DEVICE names are
/// aliases of numbered IDs, so ROBOT_REDBASE and ROBOT_RED10 are both 10.
/// </summary>
public class RobotUserID
{
    //从RobotUserCID.xlsx拷贝
    public const int ROBOT0					= 0;
    public const int ROBOT_RED1			    = 1;
    public const int ROBOT_RED2			    = 2;
    public const int ROBOT_RED3			    = 3;
    public const int ROBOT_RED4			    = 4;
    public const int ROBOT_RED5			    = 5;
    public const int ROBOT_RED6			    = 6;
    public const int ROBOT_RED7			    = 7;
    public const int ROBOT_RED8			    = 8;
    public const int ROBOT_RED9			    = 9;
    public const int ROBOT_RED10			= 10;
    public const int ROBOT_RED11			= 11;
    /// <summary>
    /// ROBOT_REDMAX, 12, is the first ID past the numbered red robots and equals ROBOT_RED12 and
    /// ROBOT_RED_ENV_DEVICE1; ROBOT_ALLREDMAX, 18, bounds the wider red range that includes the
    /// environment devices.
    /// </summary>
    public const int ROBOT_REDMAX			= 12;
    public const int ROBOT_REDAIRPLANE      =6;
    public const int ROBOT_REDGUARD         =7;
    public const int ROBOT_REDLAUNCH        =8;
    public const int ROBOT_REDRADAR         =9;
    public const int ROBOT_REDBASE          =10;
    public const int ROBOT_REDOUTPOST       =11;

    public const int ROBOT_RED12  = 12;
    public const int ROBOT_RED13  = 13;
    public const int ROBOT_RED14  = 14;
    public const int ROBOT_RED15  = 15;
    public const int ROBOT_RED16  = 16;
    public const int ROBOT_RED17  = 17;
    public const int ROBOT_ALLREDMAX  = 18;


    public const int ROBOT_RED_ENV_DEVICE1      =12;
    public const int ROBOT_RED_ENV_DEVICE2      =13;
    public const int ROBOT_RED_ENV_DEVICE3      =14;
    public const int ROBOT_RED_ENV_DEVICE4      =15;
    public const int ROBOT_RED_ENV_DEVICE5      =16;
    public const int ROBOT_RED_ENV_DEVICE6      =17;


    public const int ROBOT_BLUE1   = 101;
    public const int ROBOT_BLUE2   = 102;
    public const int ROBOT_BLUE3   = 103;
    public const int ROBOT_BLUE4   = 104;
    public const int ROBOT_BLUE5   = 105;
    public const int ROBOT_BLUE6   = 106;
    public const int ROBOT_BLUE7   = 107;
    public const int ROBOT_BLUE8   = 108;
    public const int ROBOT_BLUE9   = 109;
    public const int ROBOT_BLUE10  = 110;
    public const int ROBOT_BLUE11  = 111;
    /// <summary>
    /// As on the red side, ROBOT_BLUEMAX 112 equals ROBOT_BLUE12 and ROBOT_BLUE_ENV_DEVICE1, and
    /// ROBOT_ALLBLUEMAX 118 bounds the wider blue range.
    /// </summary>
    public const int ROBOT_BLUEMAX = 112;

    public const int ROBOT_BLUEAIRPLANE  = 106;
    public const int ROBOT_BLUEGUARD  = 107;
    public const int ROBOT_BLUELAUNCH  = 108;
    public const int ROBOT_BLUERADAR  = 109;
    public const int ROBOT_BLUEBASE  = 110;
    public const int ROBOT_BLUEOUTPOST  = 111;


    public const int ROBOT_BLUE12  = 112;
    public const int ROBOT_BLUE13  = 113;
    public const int ROBOT_BLUE14  = 114;
    public const int ROBOT_BLUE15  = 115;
    public const int ROBOT_BLUE16  = 116;
    public const int ROBOT_BLUE17  = 117;

    public const int ROBOT_BLUE_ENV_DEVICE1 = 112;
    public const int ROBOT_BLUE_ENV_DEVICE2      =113;
    public const int ROBOT_BLUE_ENV_DEVICE3      =114;
    public const int ROBOT_BLUE_ENV_DEVICE4      =115;
    public const int ROBOT_BLUE_ENV_DEVICE5      =116;
    public const int ROBOT_BLUE_ENV_DEVICE6      =117;

    public const int ROBOT_ALLBLUEMAX = 118;

    /// <summary>
    /// ROBOT_MAX, 250, lies above every ID in this class, the neutral devices at 201 to 210
    /// included.
    /// </summary>
    public const int ROBOT_MAX     = 250; 
    public const int ROBOT_ENV_DEVICE_NEUTRAL1     = 201;
    public const int ROBOT_ENV_DEVICE_NEUTRAL2     = 202;
    public const int ROBOT_ENV_DEVICE_NEUTRAL3     = 203;
    public const int ROBOT_ENV_DEVICE_NEUTRAL4     = 204;
    public const int ROBOT_ENV_DEVICE_NEUTRAL5     = 205;
    public const int ROBOT_ENV_DEVICE_NEUTRAL6     = 206;
    public const int ROBOT_ENV_DEVICE_NEUTRAL7     = 207;
    public const int ROBOT_ENV_DEVICE_NEUTRAL8     = 208;
    public const int ROBOT_ENV_DEVICE_NEUTRAL9     = 209;
    public const int ROBOT_ENV_DEVICE_NEUTRAL10     = 210;

}

/// <summary>
/// Device kinds as UserIDConvertor names them: robots and field devices take RobotType's kinds.
/// </summary>
public class DeviceID
{
    /// <summary>
    /// Several names share one kind: the three infantry names are all 1, and AIR and UAV are both
    /// 5, so a DeviceID value alone can't tell them apart.
    /// </summary>
    public const byte INFANTRY_3 = RobotType.INFANTRY;
    public const byte INFANTRY_4 = RobotType.INFANTRY;
    public const byte INFANTRY_5 = RobotType.INFANTRY;
    public const byte HERO = RobotType.HERO;
    public const byte ENGINEER = RobotType.SAPPER;
    public const byte SENTRY = RobotType.GUARD;
    public const byte AIR = RobotType.AIRPLANE;
    public const byte UAV = RobotType.AIRPLANE;
    public const byte DART = RobotType.MISSILE_LAUNCHER;
    public const byte RADAR = RobotType.RADAR;
    public const byte SMART_CIRCLE_SOUND = RobotType.ENV_DEVICE_X;
    public const byte SMART_CIRCLE_ALARM = RobotType.ENV_DEVICE_Y;
    public const byte SMART_CIRCLE_PN = RobotType.ENV_DEVICE_Z;

    public const byte ENV_SUPPLY_RED = RobotType.SUPPLY;
    public const byte ENV_ISLAND = RobotType.ISLAND;
    public const byte ENV_MAINBUFF = RobotType.MAIN_BUFF;
    public const byte ENV_AIRPORT = RobotType.AIRPORT;
    public const byte ENV_LIFT = RobotType.LIFT;
    public const byte ENV_FLYCAT = RobotType.FLYCAT;
    public const byte ENV_MISSILE = RobotType.MISSILESILO;
    public const byte CLIENT_RED_MONITOR = RobotType.MOTODOOR;
}

/// <summary>
/// The number of one device among several of the same kind.
/// </summary>
public enum DeviceIDSuffix
{
    INDEX_01 = 1,
    /// <summary>
    /// Members after INDEX_01 count up by one, so INDEX_06 is 6; there is no 0 member.
    /// </summary>
    INDEX_02,
    INDEX_03,
    INDEX_04,
    INDEX_05,
    INDEX_06,
}

/// <summary>
/// Robot indexes: red robots 1-11 are 0-10, blue robots 101-111 are 11-21.
/// </summary>
public class Index
{
    /// <summary>
    /// Slots are 0-based: red ID n sits at n - 1 and blue ID n at n - 90, e.g. ROBOT_BLUE3 (103) at
    /// 13. The maxima are exclusive, so RED_ROBOT_MAX (11) equals BLUE_HERO, unlike
    /// RobotType.RED_ROBOT_MAX, which is the ID 12.
    /// </summary>
    public const int RED_HERO = 0;
    public const int RED_ROBOT_MAX = 11;
    public const int BLUE_HERO = 11;
    public const int BLUE_ROBOT_MAX = 22;
}

namespace SASCore
{
    /// <summary>
    /// Byte 0 of the mirror header: which robot link a datagram came in on.
    /// </summary>
    public enum ChannelType : byte
    {
        /// <summary>
        /// Backed by byte so a value fits one header byte; any other byte still casts to this type
        /// without error and matches no member.
        /// </summary>
        unknown = 0,
        robotWifi = 1,
        robotVideo = 2,
    }
}
