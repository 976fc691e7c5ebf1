/*
 * Maps between user ids, device type and id pairs, and robot indexes. A static table of UserDef
 * entries indexed by user id is filled once in the static constructor and answers the id-to-type
 * lookups. SetRobotType can overwrite entries at run time. The reverse mapping and the index
 * conversions are arithmetic only and never read the table.
 */
using System;

/// <summary>
/// One table entry: a user id and the byte-sized type and id it maps to.
/// </summary>
public class UserDef
{
    public int userid;
    public byte type;
    public byte id;

    public UserDef(int _userid, byte _type, byte _id)
    {
        userid = _userid;
        type = _type;
        id = _id;
    }
}
public static class UserIDConvertor
{
    /// <summary>
    /// 250 slots indexed by user id; slots never filled stay null and read as unknown.
    /// </summary>
    private static UserDef[] m_arr; 

    static UserIDConvertor()
    {
        m_arr = new UserDef[250];

        // Robot slots take their type from StandardRobotTypeTab at the same index and use the user
        // id as the device id; 1 to 17, 101 to 117 and 201 to 210 are filled this way.
        for (int i = 1; i <= 11; ++i)
        {
            m_arr[i] = new UserDef(i, RobotLoginConfig.StandardRobotTypeTab[i], (byte)i);
        }
        for (int i = 101; i <= 111; ++i)
        {
            m_arr[i] = new UserDef(i, RobotLoginConfig.StandardRobotTypeTab[i], (byte)i);
        }

        // Environment slots share a device type per kind and use the suffix to tell units apart;
        // ENV_ISLAND gets id 0.
        m_arr[UserID.ENV_ISLAND] = new UserDef(UserID.ENV_ISLAND, DeviceID.ENV_ISLAND, 0);
        m_arr[UserID.ENV_MAINBUFF1] = new UserDef(UserID.ENV_MAINBUFF1, DeviceID.ENV_MAINBUFF,(byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_MAINBUFF2] = new UserDef(UserID.ENV_MAINBUFF2, DeviceID.ENV_MAINBUFF, (byte)DeviceIDSuffix.INDEX_02);
        m_arr[UserID.ENV_AIRPORT1] = new UserDef(UserID.ENV_AIRPORT1, DeviceID.ENV_AIRPORT, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_AIRPORT2] = new UserDef(UserID.ENV_AIRPORT2, DeviceID.ENV_AIRPORT, (byte)DeviceIDSuffix.INDEX_02);
        m_arr[UserID.ENV_MISSILE1] = new UserDef(UserID.ENV_MISSILE1, DeviceID.ENV_MISSILE, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_MISSILE2] = new UserDef(UserID.ENV_MISSILE2, DeviceID.ENV_MISSILE, (byte)DeviceIDSuffix.INDEX_02);
        m_arr[UserID.ENV_REDLIFT1] = new UserDef(UserID.ENV_REDLIFT1, DeviceID.ENV_LIFT, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_REDLIFT2] = new UserDef(UserID.ENV_REDLIFT2, DeviceID.ENV_LIFT, (byte)DeviceIDSuffix.INDEX_02);
        m_arr[UserID.ENV_BLUELIFT1] = new UserDef(UserID.ENV_BLUELIFT1, DeviceID.ENV_LIFT, (byte)DeviceIDSuffix.INDEX_05);
        m_arr[UserID.ENV_BLUELIFT2] = new UserDef(UserID.ENV_BLUELIFT2, DeviceID.ENV_LIFT, (byte)DeviceIDSuffix.INDEX_06);
        m_arr[UserID.ENV_REDFLYCAT] = new UserDef(UserID.ENV_REDFLYCAT, DeviceID.ENV_FLYCAT, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_BLUEFLYCAT] = new UserDef(UserID.ENV_BLUEFLYCAT, DeviceID.ENV_FLYCAT, (byte)DeviceIDSuffix.INDEX_02);
        m_arr[UserID.ENV_SUPPLY_RED1] = new UserDef(UserID.ENV_SUPPLY_RED1, DeviceID.ENV_SUPPLY_RED, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_SUPPLY_RED2] = new UserDef(UserID.ENV_SUPPLY_RED2, DeviceID.ENV_SUPPLY_RED, (byte)DeviceIDSuffix.INDEX_02);
        m_arr[UserID.ENV_SUPPLY_BLUE1] = new UserDef(UserID.ENV_SUPPLY_BLUE1, DeviceID.ENV_SUPPLY_RED, (byte)DeviceIDSuffix.INDEX_03);
        m_arr[UserID.ENV_SUPPLY_BLUE2] = new UserDef(UserID.ENV_SUPPLY_BLUE2, DeviceID.ENV_SUPPLY_RED, (byte)DeviceIDSuffix.INDEX_04);

        m_arr[UserID.ENV_REDMOTODOOR] = new UserDef(UserID.ENV_REDMOTODOOR, DeviceID.CLIENT_RED_MONITOR, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.ENV_BLUEMOTODOOR] = new UserDef(UserID.ENV_BLUEMOTODOOR, DeviceID.CLIENT_RED_MONITOR, (byte)DeviceIDSuffix.INDEX_02);

        m_arr[UserID.RedSupplyScreen] = new UserDef(UserID.RedSupplyScreen, RobotType.SUPPLYSCREEN, (byte)DeviceIDSuffix.INDEX_01);
        m_arr[UserID.BlueSupplyScreen] = new UserDef(UserID.BlueSupplyScreen, RobotType.SUPPLYSCREEN, (byte)DeviceIDSuffix.INDEX_02);

        for (int i = 12; i <= 17; ++i)
        {
            m_arr[i] = new UserDef(i, RobotLoginConfig.StandardRobotTypeTab[i], (byte)i);
        }
        for (int i = 112; i <= 117; ++i)
        {
            m_arr[i] = new UserDef(i, RobotLoginConfig.StandardRobotTypeTab[i], (byte)i);
        }

        for (int i = 201; i <= 210; ++i)
        {
            m_arr[i] = new UserDef(i, RobotLoginConfig.StandardRobotTypeTab[i], (byte)i);
        }
    }
    /// <summary>
    /// Replaces the whole entry and sets the device id to the user id; ids below 0 or at or above
    /// GROUPID are ignored without notice, and a type above 255 keeps only its low 8 bits.
    /// </summary>
    public static void SetRobotType(int _userid, int _type)
    {
        if (_userid < 0 || _userid >= UserID.GROUPID)
            return;

        m_arr[_userid] = new UserDef(_userid, (byte)_type, (byte)_userid);
    }
    /// <summary>
    /// The ref arguments are written only on success; for ids out of range or without an entry they
    /// keep the caller's values, so callers should set defaults first.
    /// </summary>
    public static void GetRobotTypeAndID(int _userid, ref byte _type, ref byte _id)
    {
        // Group targets such as CLIENTS_ALL (195) return the all-robots type and id 255 without a
        // table lookup.
        if (_userid >= UserID.ROBOTS_ALL && _userid <= UserID.RMAR_ALL)
        {
            _type = RobotType.ROBOT_TYPE_ALL;
            _id = 255;
            return;
        }

        if (_userid < 0 || _userid >= m_arr.Length)
            return;

        if (m_arr[_userid] == null)
            return ;

        _type = m_arr[_userid].type;
        _id = m_arr[_userid].id;
    }

    /// <summary>
    /// Returns 0 for ids at or below 0, at or above GROUPID, or without an entry; for environment
    /// entries the result is the suffix, such as 0 for ENV_ISLAND.
    /// </summary>
    public static int GetRobotID(int _userid)
    {
        if (_userid <= 0 || _userid >= UserID.GROUPID)
            return 0;

        if (m_arr[_userid] == null)
            return 0;

        return m_arr[_userid].id;
    }

    /// <summary>
    /// Robot-like device types pass the id through as the user id when it lies in 1 to 249, and
    /// environment types add the id to the first user id of their group.
    /// </summary>
    public static int GetRobotUserID(byte _type, byte _id)
    {
        if (_type == DeviceID.HERO || _type == DeviceID.ENGINEER || _type == DeviceID.INFANTRY_3 || 
            _type == DeviceID.INFANTRY_4 || _type == DeviceID.INFANTRY_5 || _type == DeviceID.SENTRY || _type == DeviceID.DART || _type == DeviceID.RADAR || _type == DeviceID.AIR 
            || _type == DeviceID.SMART_CIRCLE_SOUND || _type == DeviceID.SMART_CIRCLE_ALARM || _type == DeviceID.SMART_CIRCLE_PN || _type == DeviceID.UAV)
        {
            if (_id > 0 && _id < UserID.GROUPID)
                return _id;

            return 0;
        }

        switch (_type)
        {
            case DeviceID.ENV_ISLAND:
                return UserID.ENV_ISLAND;
            case DeviceID.ENV_MAINBUFF:
                // ENV_MAINBUFF with id 2 gives 2 + 22 - 1 = 23, which is ENV_MAINBUFF2; the id is
                // not range-checked in these cases.
                return _id + UserID.ENV_MAINBUFF1 - 1;
            case DeviceID.ENV_AIRPORT:
                return _id + UserID.ENV_AIRPORT1 - 1;
            case DeviceID.ENV_SUPPLY_RED:
                return _id + UserID.ENV_SUPPLY_RED1 - 1;
            case DeviceID.ENV_LIFT:
                return _id + UserID.ENV_REDLIFT1 - 1;
            case DeviceID.ENV_FLYCAT:
                return _id + UserID.ENV_REDFLYCAT - 1;
            case DeviceID.ENV_MISSILE:
                return _id + UserID.ENV_MISSILE1 - 1;
            case DeviceID.CLIENT_RED_MONITOR:
                return _id + UserID.ENV_REDMOTODOOR - 1;
            default:
                return 0;
        }
    }
    ////计算从机器人ID转换到机器人索引的
    public static int GetRobotIndexByID(int robot_id)
    {
        // Red ids map to id - 1 and blue ids to id - 90, so an id of 101 inside the blue range
        // gives index 11; ids outside both ranges give 0.
        if (RobotType.RED_HERO <= robot_id && RobotType.RED_ROBOT_MAX > robot_id)
        {
            return robot_id - 1;
        }
        else if (RobotType.BLUE_HERO <= robot_id && RobotType.BLUE_ROBOT_MAX > robot_id)
        {
            return robot_id - 90;
        }
        else
        {
            return 0;
        }
    }
    ////计算从机器人索引转换到机器人ID的
    public static int GetRobotIDByIndex(int index)
    {
        // Works from the Index bounds: index 11 inside the blue range gives id 101, and index 0
        // inside the red range gives id 1.
        if (Index.RED_HERO <= index && Index.RED_ROBOT_MAX > index)
        {
            return index + 1;
        }
        else if (Index.BLUE_HERO <= index && Index.BLUE_ROBOT_MAX > index)
        {
            return index + 90;
        }
        else
        {
            return 0;
        }
    }

}
