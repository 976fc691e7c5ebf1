/// <summary>
/// Integer user ids for every kind of participant, grouped in bands. Field environment devices sit
/// at 19 to 37, between the ENV_NONE and ENV_END markers, and player clients at 40 to 59. Server
/// and observer roles take 60 to 77, display and recording clients start at 131, and group targets
/// run from 191 to 200. Several names share values, so a switch cannot use both names of an aliased
/// pair as case labels. UserIDConvertor indexes a 250-slot table with these ids and computes paired
/// ids as the first id plus a device suffix, so pairs must stay consecutive.
/// </summary>
public class UserID
{
	public const int ENV_NONE = 18; 
	
    /// <summary>
    /// GetRobotUserID reaches these through CLIENT_RED_MONITOR: device id 1 gives 1 + 19 - 1 = 19,
    /// and id 2 gives 20.
    /// </summary>
    public const int ENV_REDMOTODOOR = 19;
    public const int ENV_BLUEMOTODOOR = 20;
    public const int ENV_ISLAND = 21;
    /// <summary>
    /// Numbered pairs are reached as the first id plus the device suffix minus one; for example,
    /// ENV_AIRPORT with id 2 gives 2 + 24 - 1 = 25, which is ENV_AIRPORT2.
    /// </summary>
    public const int ENV_MAINBUFF1 = 22;
    public const int ENV_MAINBUFF2 = 23;
    public const int ENV_AIRPORT1 = 24;
    public const int ENV_AIRPORT2 = 25;
    public const int ENV_REDLIFT1 = 26;
    public const int ENV_REDLIFT2 = 27;
    public const int ENV_MISSILE1 = 28;
    public const int ENV_MISSILE2 = 29;
    public const int ENV_BLUELIFT1 = 30;
    public const int ENV_BLUELIFT2 = 31;
    public const int ENV_SUPPLY_RED1 = 32;
    public const int ENV_SUPPLY_RED2 = 33;
    public const int ENV_SUPPLY_BLUE1 = 34;
    public const int ENV_SUPPLY_BLUE2 = 35;
    public const int ENV_REDFLYCAT = 36;
    public const int ENV_BLUEFLYCAT = 37;
    public const int ENV_END = 39;

    /// <summary>
    /// CLIENT0 to CLIENT19 run from 40 to 59 in steps of one.
    /// </summary>
    public const int CLIENT0 = 40;
    public const int CLIENT1 = 41;
    public const int CLIENT2 = 42;
    public const int CLIENT3 = 43;
    public const int CLIENT4 = 44;
    public const int CLIENT5 = 45;
    public const int CLIENT6 = 46;
    public const int CLIENT7 = 47;
    public const int CLIENT8 = 48;
    public const int CLIENT9 = 49;
    public const int CLIENT10 = 50;
    public const int CLIENT11 = 51;
    public const int CLIENT12 = 52;
    public const int CLIENT13 = 53;
    public const int CLIENT14 = 54;
    public const int CLIENT15 = 55;
    public const int CLIENT16 = 56;
    public const int CLIENT17 = 57;
    public const int CLIENT18 = 58;
    public const int CLIENT19 = 59;

    /// <summary>
    /// These names alias CLIENT1 to CLIENT7 and CLIENT11 to CLIENT17; CLIENT_RED1 and CLIENT1 are
    /// both 41.
    /// </summary>
    public const int CLIENT_RED1 = 41;
    public const int CLIENT_RED2 = 42;
    public const int CLIENT_RED3 = 43;
    public const int CLIENT_RED4 = 44;
    public const int CLIENT_RED5 = 45;
    public const int CLIENT_RED6 = 46;
    public const int CLIENT_RED7 = 47;
    public const int CLIENT_BLUE1 = 51;
    public const int CLIENT_BLUE2 = 52;
    public const int CLIENT_BLUE3 = 53;
    public const int CLIENT_BLUE4 = 54;
    public const int CLIENT_BLUE5 = 55;
    public const int CLIENT_BLUE6 = 56;
    public const int CLIENT_BLUE7 = 57;

    /// <summary>
    /// A separate index scheme, not user ids: red runs 1 to 8 and blue 11 to 18, each value one
    /// above the previous, so CLIENT_INDEX_BLUE3 is 11 + 1 + 1 = 13.
    /// </summary>
    public const int CLIENT_INDEX_RED1 = 1;
    public const int CLIENT_INDEX_RED2 = CLIENT_INDEX_RED1 + 1;
    public const int CLIENT_INDEX_RED3 = CLIENT_INDEX_RED2 + 1;
    public const int CLIENT_INDEX_RED4 = CLIENT_INDEX_RED3 + 1;
    public const int CLIENT_INDEX_RED5 = CLIENT_INDEX_RED4 + 1;
    public const int CLIENT_INDEX_RED6 = CLIENT_INDEX_RED5 + 1;
    public const int CLIENT_INDEX_RED7 = CLIENT_INDEX_RED6 + 1;
    public const int CLIENT_INDEX_RED8 = CLIENT_INDEX_RED7 + 1;
    public const int CLIENT_INDEX_BLUE1 = 11;
    public const int CLIENT_INDEX_BLUE2 = CLIENT_INDEX_BLUE1 + 1;
    public const int CLIENT_INDEX_BLUE3 = CLIENT_INDEX_BLUE2 + 1;
    public const int CLIENT_INDEX_BLUE4 = CLIENT_INDEX_BLUE3 + 1;
    public const int CLIENT_INDEX_BLUE5 = CLIENT_INDEX_BLUE4 + 1;
    public const int CLIENT_INDEX_BLUE6 = CLIENT_INDEX_BLUE5 + 1;
    public const int CLIENT_INDEX_BLUE7 = CLIENT_INDEX_BLUE6 + 1;
    public const int CLIENT_INDEX_BLUE8 = CLIENT_INDEX_BLUE7 + 1;

    public const int ServerUI = 60;
    
    public const int ChallengeClient_Red = 61;
    public const int ChallengeClient_Blue = 62;

    public const int OB0 = 63;
    public const int OB1 = 64;
    public const int OB2 = 65;
    public const int ServerLog = 66;
    public const int ServerMap = 67;
    public const int ServerMap1 = 68;
    public const int ServerMap2 = 69;
    public const int ServerMap3 = 70;
    public const int MC1 = 71;
    public const int MC2 = 72;
    public const int MC3 = 73;
    public const int MC4 = 74;
    public const int MC5 = 75;
    public const int MC6 = 76;

    public const int AUTOTEST = 77;

    public const int MAX_USER_ID = 80;

    public const int VIDEO_RECORD_CLIENT1 = 131;
    public const int VIDEO_RECORD_CLIENT2 = 132;
    public const int VIDEO_RECORD_CLIENT3 = 133;
    public const int VIDEO_RECORD_CLIENT4 = 134;
    public const int VIDEO_RECORD_CLIENT5 = 135;

    public const int SITELIGHT_CLIENT = 143;

    public const int VIDEOJUDGE_CLIENT = 144;

    public const int RedSupplyScreen = 145;
    public const int BlueSupplyScreen = 146;

    /// <summary>
    /// ScreenVideoClient12 is 148, beside ScreenVideoClient1, while ScreenVideoClient2 to 11 start
    /// at 180.
    /// </summary>
    public const int ScreenVideoClient1 = 147;  
    public const int ScreenVideoClient12 = 148;

    public const int ServerLog1 = 150;
    public const int ServerLog2 = 151;
    public const int ServerLog3 = 152;
    public const int ServerLog4 = 153;
    public const int ServerLog5 = 154;
    public const int ServerLog6 = 155;

    public const int ServerUI1 = 156;
    public const int ServerUI2 = 157;
    public const int ServerUI3 = 158;
    public const int ServerUI4 = 159;
    public const int ServerUI5 = 160;
    public const int ServerUI6 = 161;
    public const int ServerEnvUI1 = 162;
    public const int ServerEnvUI2 = 163;
    public const int ServerEnvUI3 = 164;
    public const int ServerEnvUI4 = 165;
    public const int ServerEnvUI5 = 166;
    public const int ServerEnvUI6 = 167;

    public const int AR_BLOOD_CLIENT1 = 170;
    public const int AR_BLOOD_CLIENT2 = 171;
    public const int AR_BLOOD_CLIENT3 = 172;
    public const int AR_BLOOD_CLIENT4 = 173;
    public const int AR_BLOOD_CLIENT5 = 174;
    public const int AR_BLOOD_CLIENT6 = 175;
    public const int AR_BLOOD_CLIENT7 = 176;
    public const int AR_BLOOD_CLIENT8 = 177;
    public const int AR_BLOOD_CLIENT9 = 178;
    public const int AR_BLOOD_CLIENT10 = 179;  
    
    public const int ScreenVideoClient2 = 180;
    public const int ScreenVideoClient3 = 181;
    public const int ScreenVideoClient4 = 182;
    public const int ScreenVideoClient5 = 183;
    public const int ScreenVideoClient6 = 184;
    public const int ScreenVideoClient7 = 185;
    public const int ScreenVideoClient8 = 186;
    public const int ScreenVideoClient9 = 187;
    public const int ScreenVideoClient10 = 188 ;
    public const int ScreenVideoClient11 = 189;
    
    /// <summary>
    /// UserIDConvertor rejects single user ids at or above this value in SetRobotType and
    /// GetRobotID, and its table has exactly 250 slots, so a larger value would let SetRobotType
    /// index past the end.
    /// </summary>
    public const int GROUPID = 250;

    /// <summary>
    /// GetRobotTypeAndID treats every id from ROBOTS_ALL through RMAR_ALL the same way, returning
    /// ROBOT_TYPE_ALL with id 255, so this range must stay contiguous with these two ids as its
    /// ends.
    /// </summary>
    public const int ROBOTS_ALL = 191;
    public const int ROBOTS_RED_ALL = 192;
    public const int ROBOTS_BLUE_ALL = 193;
    public const int ENVS_ALL = 194;

    public const int CLIENTS_ALL = 195;
    public const int PLAYER_CLIENTS_ALL = 196;
    public const int PLAYER_CLIENTS_RED_ALL = 197;
    public const int PLAYER_CLIENTS_BLUE_ALL = 198;

    public const int SERVERUI_ALL = 199;

    public const int RMAR_ALL = 200;
}
