using UnityEngine;

public enum MASK_TYPE : int
{
    mask_t_encrypt        = 1,
    mask_t_compress       = 2,
    mask_t_intersvr       = 4, //internection-server
    mask_t_no_encrypt     = 16,
    mask_t_min_head       = 32, //短包头
}
// 主要命令码
enum CMD : byte
{
    CONTROL_OUT_STATUS    = 1,
};

// 命令类型
public enum CMD_SOURCE : byte
{
    SOURCE_NONE         = 0,            // 空command（主线程）
    SOURCE_GATE         = 1,
    SOURCE_HOME         =2,
    SOURCE_ROOM         = 3,            // 都可能来自
};
// 线层和逻辑层协议通讯协议定义
// 线程状态
public enum STATUS : int
{
    STATUS_NOTING           = 0,   //初始状态
    STATUS_CONNECTING,             //连接等待状态（只在异步连接情况下有用）
    STATUS_WORKING = 4,                   //工作状态
    STATUS_CONNECTFAIL = -1,              //连接失败状态(只在同步成功状态下有用)－－－需要逻辑层处理跳转回登陆界面
    STATUS_DROPPED = 2,                   //当前连接已经中断

    // status for gate logic 
    STATUS_GATE_CON_ING = 10,             //正在连接GATE
    STATUS_GATE_CON_OK,
    STATUS_GATE_CON_FAILED,
    STATUS_GATE_DROPPED,


	STATUS_HOME_CON_ING = 20,              //正在连接HOME
	STATUS_HOME_CON_OK,
	STATUS_HOME_CON_FAILED,
	STATUS_HOME_DROPPED,

	// status for room logic
	STATUS_ROOM_WORKING = 30,             //已经链接上房间服务器，工作状态(相当于线层的STATUS.STATUS_WORKING)
	STATUS_ROOM_FAILED,                  //链接房间失败状态
	STATUS_ROOM_DROPPED,                 //当前房间连接已经中断
};


public enum eSTC : int
{
	empty = 0, // placeholder to make first item start as 1
	login_gate_rsp = 1,
	get_home_list_rsp = 2,
	get_cfg_rsp = 3,

	system_notify = 5,
	con_home_ok = 9,
	login_home_rsp = 10, // （离线发送
	relogin_home_rsp = 11, 	// （离线发送）
	kick = 20,
	
	

	room_connect = 50,
	room_verify_res = 51,

	room_in = 52,
	room_out = 53,
	room_select = 54,
	room_all_ready = 55,
	room_all_start = 56,
	room_pause = 57,
	room_command = 58,
	room_sync = 59,
	room_ping = 60,

	room_touch = 61,
	room_msg = 62,
	room_progress = 63,
	room_fight_result = 64,
    room_refresh_prop = 65,
	//rpg related
	
	// 发送给玩家
	room_nearby_found = 90,			// notify the player a new RPGObject got nearby from the player's view
	room_nearby_lost = 91,			// notify the player a new RPGObject nearby from the player's view has been lost
    room_nearby_apply = 92,
    room_nearby_error = 93,
    
    
	//玩家信息
    
    acct_charlist = 101,
    acct_create ,
    get_char_info,
    acct_tranning,
    reset_nickname,
    reset_title,
    fight_teach,
    system_boot,
    close_boot,
    get_other_charinfo,
    clear_cd,
	// 系统

    notice = 112,
	pvp_alloc_ok = 990,
    pvp_visit_ok = 991,
	pvp_quick_reg_res = 1030,
	pvp_quick_unreg_res = 1031,
	pvp_quick_match_res = 1032,
	pvp_qr_reg_res = 1033,
	pvp_qr_confirm_res = 1034,
	pvp_qr_match_res = 1035,
    pvp_quick_confirm_res = 1036,
	pvp_elo_reg_res = 1037,
	pvp_elo_unreg_res = 1038,
	pvp_elo_rank_res = 1039,
	pvp_elo_pre_result = 1040,
	pvp_elo_result = 1041,
	pvp_elo_match = 1042,
    pvp_get_video_list_res = 1043,
    pvp_get_video = 1044,
}

public enum eCTS : int
{
	empty = 0, // placeholder to make first item start as 1
	login_gate = 1,
	get_home_list = 2,
	get_cfg = 3,
	agree_service = 4,
	
	login_home = 10, // （离线发送
	relogin_home = 11, 	// （离线发送）
	
	
	
	room_verify = 50,
	room_select_req = 51,
	room_ready_req = 52,
	room_start_req = 53,
	room_pause_req = 54,
	room_command = 55,
	room_touch = 56,
	room_msg = 57,
	room_progress = 58,
	room_fight_result = 59,
	
	room_visit_verify = 60,
	room_end_fight_req = 61,
	
	room_ping = 70,
	
    acct_charlist = 101,
    acct_create ,
    get_char_info,
    acct_tranning,
    reset_nickname,
    reset_title,
    fight_teach,
    system_boot,
    close_boot,
    get_other_charinfo,
    clear_cd,
	pvp_quick_reg = 1030,
	pvp_quick_unreg = 1031,
	pvp_qr_reg = 1032,
	pvp_qr_confirm = 1033,
	pvp_quick_confim = 1034,
	pvp_elo_reg = 1035,
	pvp_elo_unreg = 1036,
	pvp_elo_rank = 1037,
	pvp_elo_result = 1038,
	pvp_get_video_list = 1039,
	pvp_get_video = 1040,
};
public struct logic_cmd_t
{
    public  int     cmdType;
    //jason content
    public  string  jsonData;
    //byte array content
    public  byte[]  byteData;
    //for cds debugging
    public  int     logicCmd;
    public  int     param;
};

public struct mt_sendcmd_t
{
    public CMD_SOURCE       netType;
    public logic_cmd_t      cmd;
};
public struct mt_netcmd_t
{
    public int              cmdType;    //for outside net command-exchange, if err != 0，it doesnot have params
    public int              err;
};
public struct mt_msgcmd_t
{
    public CMD_SOURCE       netType;
    public object           cmd;
};

public enum RollDirInt
{
	LEFT = 0,		// 往左移动
	TOP  = 1, 
	RIGHT = 2,
	DOWN = 3,
	NONE = 4,
};

public enum RollPathPlay
{
	NORMAL = 0,		// 正常
	RUNOFF = 1,
	LONGSTOP = 2,
};

public enum  RollGameType : byte
{
	STAR = 0,
}
public static class RollSound
{
	public const int PASS = 506;
	public const int ROLLING = 519;
	public const int MOVE = 513;
	public const int WRONG = 515;
	public const int STAR = 520;
	public const int REACHED = 518;
	public const int TON = 533;
	

}
