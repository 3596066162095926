/*
 * Specializes the HUD for one-on-one matches. Instead of a rank list and countdown, it shows two
 * length bars capped at a win target from Cache, plus coloured minimap flags. Update handles
 * either dirty flag with one RefreshPositionAndRank call. That call sorts Player.Players, takes
 * the first two players whose No is nonzero, and draws their flags and bars. ProcessFightEnd in
 * the base class calls it with true to get the local placing, and ShowFightEndRanks picks the same
 * top two for a winner and loser panel.
 */
using FairyGUI;
using System;
using UnityEngine;
public class GameUIController1vs1 : GameUIController
{
	/// <summary>
	/// These fields are separate from the base class's private ones. Base Init is never run, so
	/// those widgets stay unassigned here.
	/// </summary>
	private GObject _txtKillNum;
	private GObject _meFlag;
	private GLoader _firstFlag;
	private GLoader _secondFlag;
	private GProgressBar _firstProgress;
	private GProgressBar _secondProgress;

	/// <summary>
	/// Overrides Start without starting the countdown coroutine.
	/// </summary>
	public override void Start()
	{
		Tools.PlayBackGroudMusic();
	}

	public override void Init()
	{
		_txtKillNum = UI.GetChild("kills_txt");
		_meFlag = UI.GetChild("meFlag");
		_firstFlag = UI.GetChild("redFlag").asLoader;
		_secondFlag = UI.GetChild("greenFlag").asLoader;

		UI.GetChild("n6").onTouchBegin.Add(this.OnAccelerateStart);
		UI.GetChild("n6").onTouchEnd.Add(this.OnAccelerateEnd);

		_firstProgress = UI.GetChild("lengthMe").asProgress;
		_secondProgress = UI.GetChild("lengthOpponent").asProgress;
		// Both bars share this maximum; with a target of 200, a length of 100 fills half a bar.
		int weight = Cache.Instance.PlayerInfo.WinWeight1;
		_firstProgress.max = weight;
		_secondProgress.max = weight;
		UI.GetChild("length_title").text = "达到" + weight + "胜利";


		DisplayKillNum(Player.Mine.KillNum);
	}
	/// <summary>
	/// Own throttle timestamp, because the base field is private; it starts at -1 for the same
	/// reason.
	/// </summary>
	private float _nextProcessTime = -1;
	public override void Update()
	{
		if (Time.realtimeSinceStartup > _nextProcessTime)
		{
			_nextProcessTime = Time.realtimeSinceStartup + 0.3f;
			if (NeedRefreshRank || NeedRefreshPostion)
			{
				RefreshPositionAndRank();
				NeedRefreshRank = false;
				NeedRefreshPostion = false;
			}
		}
	}

	public int RefreshPositionAndRank(bool returnRank = false)
	{
		Player.Players.Sort(Compare);
		Player first = null;
		Player second = null;
		for (int i = 0; i < Player.Players.Count; ++i)
		{
			//第一名存在
			Player p = Player.Players[i];
			// Players whose No is 0 are skipped, so they never count as first or second.
			if (p.No == 0) continue;
			if (first == null)
				first = p;
			else
			{
				second = p;
				break;
			}
		}

		// A player with no render object shows an empty bar and no flag.
		if (first != null && first.renderObj != null)
		{
			Color color = first.Color;
			// No coloured flag is drawn for the local player, whose position _meFlag already
			// shows.
			if (!first.isPlayer())
			{
				_firstFlag.visible = true;
				_firstFlag.url = first.ColorUrl;
				Transform head = (first.renderObj as SnakeController).Head;
				this.ShowPostion(head.position, _firstFlag);
			}
			else
			{
				_firstFlag.visible = false;
			}

			// The bar's fill image takes the player's colour so it matches the flag.
			_firstProgress.GetChild("bar").asImage.color = color;
			_firstProgress.value = first.DisplayLength;

		}
		else
		{
			_firstFlag.visible = false;
			_firstProgress.value = 0;
		}
		if (second != null && second.renderObj != null)
		{
			Color color = second.Color;
			if (!second.isPlayer())
			{
				_secondFlag.visible = true;
				_secondFlag.url = second.ColorUrl;
				Transform head = (second.renderObj as SnakeController).Head;
				this.ShowPostion(head.position, _secondFlag);
			}
			else
			{
				_secondFlag.visible = false;
			}


			_secondProgress.GetChild("bar").asImage.color = color;
			_secondProgress.value = second.DisplayLength;
		}
		else
		{
			_secondProgress.value = 0;
			_secondFlag.visible = false;
		}

		if (Player.Mine.renderObj != null)
		{
			_meFlag.visible = true;
			Transform head = (Player.Mine.renderObj as SnakeController).Head;
			this.ShowPostion(head.position, _meFlag);
		}else
		{
			_meFlag.visible = false;
		}

		// Returns 1 when the local player is first by length, otherwise 2; without returnRank it
		// returns 0.
		if (returnRank)
		{
			if (first.isPlayer()) return 1;
			else return 2;
		}
		return 0;
	}

	public override void DisplayKillNum(ushort killNum)
	{
		_txtKillNum.text = killNum.ToString();
	}


	/// <summary>
	/// Length is ignored because the progress bars already display it.
	/// </summary>
	public override void DisplayLength(uint length)
	{
		return;
	}

	/// <summary>
	/// Picks first and second exactly as RefreshPositionAndRank does, after the same descending
	/// length sort.
	/// </summary>
	public override void ShowFightEndRanks()
	{
		Player.Players.Sort(Compare);
		Player first = null;
		Player second = null;
		for (int i = 0; i < Player.Players.Count; ++i)
		{
			//第一名存在
			Player p = Player.Players[i];
			if (p.No == 0) continue;
			if (first == null)
				first = p;
			else
			{
				second = p;
				break;
			}
		}

		GComponent rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverPanel1v1").asCom;
		Tools.SetComponentFullScreen(rankWindow);
		GList list = rankWindow.GetChild("rankList").asList;

		GComponent comWinner = rankWindow.GetChild("winner").asCom;

		
		ShowRankItem(comWinner, first, true);


		GComponent comLooser = rankWindow.GetChild("looser").asCom;
		// With only one eligible player, the loser card is hidden.
		if (second != null)
		{
			ShowRankItem(comLooser, second, false);
		}
		else
		{
			comLooser.visible = false;
		}

		rankWindow.GetChild("ReturnBtn").onClick.Add(() => { ClearAndBackHome(rankWindow); });
		GRoot.inst.AddChild(rankWindow);

	}

	/// <summary>
	/// Fills a winner or loser card. Unlike the base overload, it shows no rank number or MVP
	/// marker.
	/// </summary>
	protected void ShowRankItem(GComponent item, Player player, bool isWinner)
	{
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
		btnAdd.data = player;
		btnAdd.onClick.Add(AddFriend);
	}

}
