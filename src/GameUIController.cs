/*
 * Drives the in-match heads-up display of a snake game built on FairyGUI. Assigning a component to
 * UI runs Init, which wires up the widgets. Update then checks two dirty flags at most every 0.3
 * seconds, re-sorting the rank list or moving the minimap markers. Other code sets NeedRefreshRank
 * and NeedRefreshPostion, and this class clears them once handled. The static Instance is set in
 * Awake and cleared in OnDestroy, and ClearAndBackHome and ProcessFightEnd use it to reach the
 * live controller. At match end ProcessFightEnd picks a result panel, and each panel's return
 * button tears the match down through ClearAndBackHome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;

public class GameUIController : MonoBehaviour
{
	//处理头顶箭头逻辑的间隔
	private float _nextProcessTime = -1;
	//世界地图宽高
	private float _worldMapWidth = 54.64f;
	private float _worldMapHeight = 30.64f;
	//小地图显示区域宽高
	private float _miniMapWidth = 320;
	private float _miniMapHeight = 128;

	public static GameUIController Instance;

	private GComponent _ui;

	public GComponent UI
	{
		get { return _ui; }
		// Assigning runs Init, which reads Player.Mine. UI must therefore be set only after the
		// local player exists, and before Start touches _txtTimeLeft.
		set
		{
			_ui = value;
			Init();
		}
	}



	private void Awake()
	{
		Instance = this;
	}

	public virtual void Start()
	{
		// Endless mode has no countdown. Other modes start RefreshTime, which rewrites the text
		// once per second.
		if (MainUIController.Instance.FightMode == FightMode.EndLess)
			_txtTimeLeft.visible = false;
		else
			StartCoroutine(RefreshTime());

		Tools.PlayBackGroudMusic();
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Set from outside when lengths or positions change, and cleared by Update once acted on, so
	/// bursts of changes cost one refresh per 0.3 s.
	/// </summary>
	public bool NeedRefreshRank { get; internal set; }
	public bool NeedRefreshPostion { get; internal set; }

	
	public virtual void Update()
	{
		if (Time.realtimeSinceStartup > _nextProcessTime)
		{
			_nextProcessTime = Time.realtimeSinceStartup + 0.3f;
			if (NeedRefreshRank)
			{
				ShowRank();
				NeedRefreshRank = false;
			}
			if (NeedRefreshPostion)
			{
				RefreshPostion();
				NeedRefreshPostion = false;
			}
		}
	}

	private void RefreshPostion()
	{
		// Without the local snake's render object the method returns early, so the leader flag is
		// not updated either.
		if (Player.Mine.renderObj != null)
		{
			Transform head = (Player.Mine.renderObj as SnakeController).Head;
			ShowPostion(head.position, _meFlag);
		}
		else return;

		// Players[0] is the leader only after ShowRank has sorted the list. The flag appears only
		// when there is more than one player and the leader is someone else.
		if (Player.Players.Count > 1 && !Player.Players[0].isPlayer() && Player.Players[0].renderObj != null)
		{
			_firstFlag.visible = true;
			Transform head = (Player.Players[0].renderObj as SnakeController).Head;
			ShowPostion(head.position, _firstFlag);
		}
		else
		{
			_firstFlag.visible = false;
		}

		
	}

	public void ShowPostion(Vector2 position, GObject flag)
	{
		// Example: position.x 13.66 gives 13.66/54.64+0.5 = 0.75, so the flag sits at 240 px. Y is
		// inverted because UI y grows downward: position.y 7.66 gives 0.5-0.25 = 0.25, which is 32
		// px.
		float x = position.x / _worldMapWidth + 0.5f;
		float y = 0.5f - position.y / _worldMapHeight;
		// Clamping pins snakes outside the world extent to the minimap edge.
		x = Mathf.Clamp01(x);
		y = Mathf.Clamp01(y);
		flag.xy = new Vector2(x * _miniMapWidth, y * _miniMapHeight);
	}


	private GObject _meFlag;
	private GObject _firstFlag;

	private GObject _txtTimeLeft;
	private GObject _txtFps;


	/// <summary>
	/// Negating CompareTo sorts by DisplayLength descending, longest snake first.
	/// </summary>
	protected int Compare(Player a, Player b)
	{
		return -a.DisplayLength.CompareTo(b.DisplayLength);
	}

	public virtual void Init()
	{
		_txtLength = UI.GetChild("length_txt");
		_txtKillNum = UI.GetChild("kills_txt");
		_meFlag = UI.GetChild("meFlag");
		_firstFlag = UI.GetChild("firstFlag");
		_txtTimeLeft = UI.GetChild("timeLeft_txt");
		_txtFps = UI.GetChild("txtFps");

		
		UI.GetChild("n6").onTouchBegin.Add(this.OnAccelerateStart);
		UI.GetChild("n6").onTouchEnd.Add(this.OnAccelerateEnd);


		this._rankList = UI.GetChild("rank").asList;
		// In virtual mode only visible rows are built. ItemRender reads Player.Players by index,
		// so row order is whatever order the list was last sorted into.
		this._rankList.SetVirtual();
		this._rankList.itemRenderer = this.ItemRender;
		this._rankList.numItems = 0;

		DisplayKillNum(Player.Mine.KillNum);
		DisplayLength(Player.Mine.DisplayLength);
	}

	private float inteval = 1;
	private int frames;
	private float timeUsed;
	private float fps;

	/// <summary>
	/// Example: 125 seconds left shows "2:05", 45 shows "45", and zero or below shows "0". The loop
	/// ends only when the coroutine is stopped with this component.
	/// </summary>
	IEnumerator RefreshTime()
	{
		while (true)
		{
			int lefttime = Player.Mine.LeftTime();
			if (lefttime > 0)
			{
				int m = lefttime / 60;
				int s = lefttime % 60;
				if (m > 0)
					_txtTimeLeft.text = (m.ToString() + ":" + s.ToString().PadLeft(2, '0'));
				else
					_txtTimeLeft.text = s.ToString();
			}
			else
			{
				lefttime = 0;
				_txtTimeLeft.text = "0";
			}
			yield return new WaitForSeconds(1);
		}
		
	}

	public void OnAccelerateEnd(EventContext context)
	{
		KBEngine.Event.fireIn("ReqUpdateAccel", (byte)0);
	}

	public void OnAccelerateStart(EventContext context)
	{
		// Snakes of length 5 or less never request acceleration. The release event is still sent
		// unconditionally.
		if (Player.Mine.BodyLength <= 5)
			return;
		KBEngine.Event.fireIn("ReqUpdateAccel", (byte)1);
	}

	void ItemRender(int index, GObject item)
	{
		Player player = Player.Players[index];
		GComponent com = item.asCom;
		GTextField rankTxt = com.GetChild("n0").asTextField;
		GTextField nameTxt = com.GetChild("n1").asTextField;
		GTextField lengthTxt = com.GetChild("n2").asTextField;
		rankTxt.text = (index + 1).ToString();
		nameTxt.text = player.Name;
		lengthTxt.text = player.DisplayLength.ToString();

		// Rows are recycled, so colours must be reset to white for others, not only set to red for
		// the local player.
		if (player.isPlayer())
		{
			rankTxt.color = Color.red;
			nameTxt.color = Color.red;
			lengthTxt.color = Color.red;
		}
		else
		{
			rankTxt.color = Color.white;
			nameTxt.color = Color.white;
			lengthTxt.color = Color.white;
		}

	}

	private GObject _txtLength;
	private GObject _txtKillNum;
	private GList _rankList;

	
	
	public virtual void DisplayKillNum(ushort killNum)
	{
		_txtKillNum.text = killNum.ToString();
	}
	/// <summary>
	/// Cached so the endless game-over panel can show the last reported length.
	/// </summary>
	private uint _length;
	public virtual void DisplayLength(uint length)
	{
		_length = length;
		_txtLength.text = length.ToString();
		MainUIController.Instance.ShowBestScore(length);
	}

	private void ShowRank()
	{
		// After the descending sort, players with positive length form a prefix of the list.
		// Setting numItems to their count hides zero-length players at the tail.
		Player.Players.Sort(Compare);
		int r = 0;
		for (int i = 0; i < Player.Players.Count; ++ i)
		{
			if (Player.Players[i].DisplayLength > 0)
				r++;
		}
		// Dropping to 0 before setting r forces the virtual list to re-render every row even when
		// the count did not change.
		_rankList.numItems = 0;
		_rankList.numItems = r;
	}

	/// <summary>
	/// Scores each player as kills minus deaths. Ties go to the longer DisplayLength, then the
	/// smaller Pid. Example: 5/2 and 4/1 both score 3; at equal length the lower Pid wins. An empty
	/// list returns null.
	/// </summary>
	protected Player GetMVP()
	{
		Player mvp = null;
		// Starting at Int32.MinValue means the first player always takes the first branch, so mvp
		// is set before any tie comparison reads it.
		int maxpoint = Int32.MinValue;
		for (int i = 0; i < Player.Players.Count; i ++)
		{
			Player p = Player.Players[i];
			int point = p.KillNum - p.DieCount;
			if (point > maxpoint)
			{
				mvp = p;
				maxpoint = point;
			}
			else if (point == maxpoint)
			{
				if (p.DisplayLength > mvp.DisplayLength)
					mvp = p;
				else if (p.DisplayLength == mvp.DisplayLength && p.Pid < mvp.Pid)
					mvp = p;
			}
		}

		return mvp;
	}

	public virtual void ShowFightEndRanks()
	{
		if (MainUIController.Instance.FightMode == FightMode.EndLess)
		{
			ShowEndLessFightOver();
			return;
		}

		Player.Players.Sort(Compare);

		GComponent rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverPanel10").asCom;
		Tools.SetComponentFullScreen(rankWindow);
		GList list = rankWindow.GetChild("rankList").asList;

		Player pMvp = GetMVP();
		

		// Rank is the position in the length-sorted list plus one.
		for (int i = 0; i < Player.Players.Count; i++)
		{
			Player p = Player.Players[i];
			GComponent com = list.AddItemFromPool().asCom;
			ShowRankItem(com, p, i + 1, pMvp);
		}

		rankWindow.GetChild("ReturnBtn").onClick.Add(() => { ClearAndBackHome(rankWindow); });
		GRoot.inst.AddChild(rankWindow);
	}


	protected void ShowRankItem(GComponent item, Player player, int rank, Player mvp)
	{
		// The top three get a loader image looked up by a name built from the rank number. Lower
		// ranks use the rank text.
		if (rank <= 3)
		{
			GObject icon = item.GetChild("icon");
			if (icon != null)
				icon.asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, "第" + rank);
		}
		else
		{
			item.GetChild("rank").text = rank.ToString();
		}

		item.GetChild("rank").text = rank.ToString();
		if (mvp == player)
			item.GetChild("mvp").visible = true;
		else
			item.GetChild("mvp").visible = false;
		item.GetChild("figure").icon = player.HeadIcon;
		GTextField txtName = item.GetChild("name").asTextField; 
		txtName.text = player.Name;
		if (player.isPlayer())
		{
			txtName.color = Color.red;
		}
		item.GetChild("length").text = player.DisplayLength.ToString();
		item.GetChild("kill").text = player.KillNum + "/" + player.DieCount;



		item.GetChild("score").text = player.Reward.ToString();
		var btnAdd = item.GetChild("btnAdd");
		// The Player is stored on the button so AddFriend can recover it from the click sender.
		btnAdd.data = player;
		btnAdd.onClick.Add(AddFriend);
	}

	protected void AddFriend(EventContext context)
	{
		// Refuses to add the local player; any other player's No is sent to the base entity's
		// reqFriendAdd call.
		var p = (context.sender as GObject).data as Player;
		if (p.isPlayer())
		{
			Dialog.ShowFlash("不能添加自己为好友");
			return;
		}
		Player.Mine.baseCall("reqFriendAdd", p.No);
		Dialog.ShowFlash("请求已发送");
	}

	private void ShowEndLessFightOver()
	{
		// Placing comes from the list's current order, which is the last sort performed on
		// Player.Players.
		int rank = Player.Players.IndexOf(Player.Mine) + 1;
		GComponent overWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverPanel").asCom;
		Tools.SetComponentFullScreen(overWindow);
		overWindow.GetChild("length_txt").text = _length.ToString();
		overWindow.GetChild("kills_txt").text = Player.Mine.KillNum.ToString();
		overWindow.GetChild("rank_txt").text = rank.ToString();
		overWindow.GetChild("ReturnBtn").onClick.Add(() => { ClearAndBackHome(overWindow);});

		GRoot.inst.AddChild(overWindow);
	}

	/// <summary>
	/// Static so result-panel lambdas can call it. It empties Player.Players, destroys snakes and
	/// food, disposes the given window (null for a forced end) and the HUD, then shows the main UI.
	/// </summary>
	protected static void ClearAndBackHome(GComponent overWindow)
	{
		Player.Players.Clear();
		SnakeController.DestroySnakes();
		FoodController.DestroyFoods();
		if (overWindow != null)
		{
			overWindow.Dispose();
		}
		if (Instance != null)
		{
			Instance.UI.Dispose();
		}
		MainUIController.Instance.Show(true);
	}

	internal void ProcessFightEnd(bool forceOver = false)
	{
		if (forceOver)
		{
			ClearAndBackHome(null);
			return;
		}
		// Endless mode goes to ShowFightEndRanks, which in turn diverts to the single-player
		// panel.
		if (MainUIController.Instance.FightMode == FightMode.EndLess)
		{
			ShowFightEndRanks();
		}
		else
		{
			int rank = 0;
			switch (MainUIController.Instance.FightMode)
			{
				case FightMode.Nomal:
					rank = Player.Players.IndexOf(Player.Mine) + 1;
					break;
				case FightMode.FourVsFour:
					// The cast assumes the live controller is the subclass matching the fight
					// mode. RefreshPositionAndRank(true) also redraws the HUD once more.
					rank = (Instance as GameUIController4vs4vs4).RefreshPositionAndRank(true);
					break;
				case FightMode.OneVsOne:
					rank = (Instance as GameUIController1vs1).RefreshPositionAndRank(true);
					rank = rank <= 2 ? rank : 2;
					break;
			}
			GComponent rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverRank").asCom;
			Tools.SetComponentFullScreen(rankWindow);
			rankWindow.GetChild("rank_txt").text = rank.ToString();
			rankWindow.GetChild("length_txt").text = Player.Mine.DisplayLength.ToString();
			// Clicking anywhere closes the rank popup and opens the full result panel. The call is
			// virtual, so the subclass's own panel is used.
			rankWindow.onClick.Add(() => { rankWindow.Dispose(); Instance.ShowFightEndRanks();});

			GRoot.inst.AddChild(rankWindow);
		}
	}

}
