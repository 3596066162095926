/*
 * Specializes the HUD for three-team matches. It sums members' DisplayLength per TeamID and orders
 * up to three teams by that total. Each team's total goes on a coloured progress bar capped at
 * WinWeight4, with a minimap flag on that team's longest snake. Update merges both dirty flags
 * into one RefreshPositionAndRank call. ProcessFightEnd in the base class calls the same method
 * with true to learn the local team's place. ShowFightEndRanks groups players by team, orders
 * teams the same way, and lists a header row followed by member rows for each team.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameUIController4vs4vs4 : GameUIController
{
	/// <summary>
	/// These fields are separate from the base class's private ones, which base Init would have
	/// filled; that method is not run here.
	/// </summary>
	private GObject _txtLength;
	private GObject _txtKillNum;
	private GObject _meFlag;
	private GLoader _firstFlag;
	private GLoader _secondFlag;
	private GLoader _thirdFlag;
	private GProgressBar _firstProgress;
	private GProgressBar _secondProgress;
	private GProgressBar _thirdProgress;

	int frames;
	float timeUsed;
	float fps;
	GObject _txtFps;

	public override void Start()
	{
		Tools.PlayBackGroudMusic();
	}

	public override void Init()
	{
		_txtFps = UI.GetChild("txtFps");
		_txtLength = UI.GetChild("length_txt");
		_txtKillNum = UI.GetChild("kills_txt");
		_meFlag = UI.GetChild("meFlag");
		_firstFlag = UI.GetChild("redFlag").asLoader;
		_secondFlag = UI.GetChild("greenFlag").asLoader;
		_thirdFlag = UI.GetChild("yellowFlag").asLoader;

		UI.GetChild("n6").onTouchBegin.Add(this.OnAccelerateStart);
		UI.GetChild("n6").onTouchEnd.Add(this.OnAccelerateEnd);


		_firstProgress = UI.GetChild("lengthRed").asProgress;
		_secondProgress = UI.GetChild("lengthGreen").asProgress;
		_thirdProgress = UI.GetChild("lengthYellow").asProgress;
		// All three bars share this maximum, so fullness compares team totals against the same
		// target.
		int weight = Cache.Instance.PlayerInfo.WinWeight4;
		_firstProgress.max = weight;
		_secondProgress.max = weight;
		_thirdProgress.max = weight;
		UI.GetChild("length_title").text = "达到" + weight + "胜利";

		DisplayKillNum(Player.Mine.KillNum);
		DisplayLength(Player.Mine.DisplayLength);
	}

	private float inteval = 1;

	/// <summary>
	/// Own throttle timestamp, starting at -1 so the first Update refreshes immediately.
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

	/// <summary>
	/// Teams fill three slots in the order their first member appears in Player.Players. A player
	/// from a fourth distinct team matches no branch and is ignored.
	/// </summary>
	public int RefreshPositionAndRank(bool returnRank = false)
	{
		Player first = null;
		Player second = null;
		Player third = null;
		uint firstPoint = 0;
		uint secondPoint = 0;
		uint thirdPoint = 0;

		int firstTeam = 0;
		int secondTeam = 0;
		int thirdTeam = 0;

		for (int i = 0; i < Player.Players.Count; ++i)
		{
			Player p = Player.Players[i];
			if (firstTeam == 0)
			{
				//第一名存在
				firstTeam = p.TeamID;
				first = p;
				firstPoint = p.DisplayLength;
			}
			else if (p.TeamID == firstTeam)
			{
				firstPoint += p.DisplayLength;
				// Only a strictly longer member replaces the flag holder, so on ties the earlier
				// member in the list keeps it.
				if (p.DisplayLength > first.DisplayLength)
					first = p;
			}
			else if (secondTeam == 0)
			{
				secondTeam = p.TeamID;
				second = p;
				secondPoint = p.DisplayLength;
			}
			else if (secondTeam == p.TeamID)
			{
				secondPoint += p.DisplayLength;
				if (p.DisplayLength > second.DisplayLength)
					second = p;
			}
			else if (thirdTeam == 0)
			{
				thirdTeam = p.TeamID;
				third = p;
				thirdPoint = p.DisplayLength;
			}
			else if (thirdTeam == p.TeamID)
			{
				thirdPoint += p.DisplayLength;
				if (p.DisplayLength > third.DisplayLength)
					third = p;
			}
		}
		//排序
		if (firstPoint < secondPoint)
		{
			// These three compare-and-swap steps order the slots by total, descending. Example:
			// totals 10, 30, 20 become 30, 10, 20, then 30, 20, 10. Equal totals keep their slot
			// order.
			Player temp = first;
			uint tempPoint = firstPoint;
			first = second;
			firstPoint = secondPoint;
			secondPoint = tempPoint;
			second = temp;
		}

		if (firstPoint < thirdPoint)
		{
			Player temp = first;
			uint tempPoint = firstPoint;
			first = third;
			firstPoint = thirdPoint;
			thirdPoint = tempPoint;
			third = temp;
		}

		if (secondPoint < thirdPoint)
		{
			Player temp = second;
			uint tempPoint = secondPoint;
			second = third;
			secondPoint = thirdPoint;
			thirdPoint = tempPoint;
			third = temp;
		}


		// A slot without a team, when fewer than three are present, leaves its bar and flag as
		// they were.
		if(first != null)
		{
			Color color = first.Color;
			// The flag is hidden when the team's longest member is the local player, since _meFlag
			// marks that snake.
			if (!first.isPlayer())
			{
				_firstFlag.visible = true;
				_firstFlag.url = first.ColorUrl;
				//头方向
				if (first.renderObj != null)
				{
					Transform head = (first.renderObj as SnakeController).Head;
					this.ShowPostion(head.position, _firstFlag);
				}
				
			}
			else
			{
				_firstFlag.visible = false;
			}

			_firstProgress.GetChild("bar").asImage.color = color;
			// The bar shows the team's summed length, not the flag holder's own length.
			_firstProgress.value = firstPoint;
		}

		if(second != null)
		{
			Color color = second.Color;
			if (!second.isPlayer())
			{
				_secondFlag.visible = true;
				_secondFlag.url = second.ColorUrl;
				//头方向
				if (second.renderObj != null)
				{
					Transform head = (second.renderObj as SnakeController).Head;
					this.ShowPostion(head.position, _secondFlag);
				}
				
			}
			else
			{
				_secondFlag.visible = false;
			}

			_secondProgress.GetChild("bar").asImage.color = color;
			_secondProgress.value = secondPoint;
		}

		if (third != null)
		{
			Color color = third.Color;
			if (!third.isPlayer())
			{
				_thirdFlag.visible = true;
				_thirdFlag.url = third.ColorUrl;
				//头方向
				if (third != null && third.renderObj != null)
				{
					Transform head = (third.renderObj as SnakeController).Head;
					this.ShowPostion(head.position, _thirdFlag);
				}
				
			}
			else
			{
				_thirdFlag.visible = false;
			}
			_thirdProgress.GetChild("bar").asImage.color = color;
			_thirdProgress.value = thirdPoint;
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

		// Place is found by comparing TeamIDs with the ordered slots. A team matching neither of
		// the top two counts as third.
		if (returnRank)
		{
			if (Player.Mine.TeamID == first.TeamID)
				return 1;
			if (Player.Mine.TeamID == second.TeamID)
				return 2;
			else
				return 3;
		}

		return 0;
	}

	public override void DisplayKillNum(ushort killNum)
	{
		_txtKillNum.text = killNum.ToString();
	}

	/// <summary>
	/// Only updates the text; the base version's best-score update is not made here.
	/// </summary>
	public override void DisplayLength(uint length)
	{
		_txtLength.text = length.ToString();
	}

	public override void ShowFightEndRanks()
	{
		// Maps TeamID to that team's players, in Player.Players order before the per-team sort.
		Dictionary<int, List<Player>> playerGroup = new Dictionary<int, List<Player>>();
		uint firstScore = 0;
		uint secondScore = 0;
		uint thirdScore = 0;
		int firstTeam = 0;
		int secondTeam = 0;
		int thirdTeam = 0;
		for (int i = 0; i < Player.Players.Count; i ++)
		{
			Player p  = Player.Players[i];
			if (!playerGroup.ContainsKey(p.TeamID))
				playerGroup[p.TeamID] = new List<Player>();
			playerGroup[p.TeamID].Add(p);
		}
		
		foreach (var list in playerGroup.Values)
		{
			// Sorting each team longest first decides member row order, and list[0] supplies the
			// TeamID.
			list.Sort(Compare);
			if (firstTeam == 0)
			{
				//第一名存在
				firstTeam = list[0].TeamID;
				for (int j = 0; j < list.Count; j ++)
				{
					firstScore += list[j].DisplayLength;
				}
			}
			else if (secondTeam == 0)
			{
				secondTeam = list[0].TeamID;
				for (int j = 0; j < list.Count; j++)
				{
					secondScore += list[j].DisplayLength;
				}
			}
			else
			{
				thirdTeam = list[0].TeamID;
				for (int j = 0; j < list.Count; j++)
				{
					thirdScore += list[j].DisplayLength;
				}
			}
		}

		//排序
		if (firstScore < secondScore)
		{
			
			uint tempPoint = firstScore;
			var temp = firstTeam;
			firstScore = secondScore;
			firstTeam = secondTeam;
			secondScore = tempPoint;
			secondTeam = temp;
		}

		if (firstScore < thirdScore)
		{
			uint tempPoint = firstScore;
			var temp = firstTeam;
			firstScore = thirdScore;
			firstTeam = thirdTeam;
			thirdScore = tempPoint;
			thirdTeam = temp;
		}

		if (secondScore < thirdScore)
		{
			uint tempPoint = secondScore;
			var temp = secondTeam;
			secondScore = thirdScore;
			secondTeam = thirdTeam;
			thirdScore = tempPoint;
			thirdTeam = temp;
		}

		GComponent rankWindow = UIPackage.CreateObject(Const.MainPackageName, "GameOverPanel444").asCom;
		Tools.SetComponentFullScreen(rankWindow);
		GList list444 = rankWindow.GetChild("rankList").asList;
		Player pMvp = GetMVP();
		// Rows are emitted for places 1 to 3 in order; a place whose team slot is 0 adds nothing.
		for (int i = 0; i < 3; i++)
		{
			int teamid = 0;
			string icon = "第1名";
			if (i == 0)
			{
				teamid = firstTeam;
			}
			else if (i == 1)
			{
				teamid = secondTeam;
				icon = "第2名";
			}
			else if (i == 2)
			{
				teamid = thirdTeam;
				icon = "第3名";
			}
			if (teamid == 0)
				continue;
			// Each team starts with a header row built from a separate item resource, carrying the
			// place icon. Member rows follow, using the list's default item.
			GObject obj = list444.AddItemFromPool(UIPackage.GetItemURL(Const.MainPackageName, "444排名条目"));
			obj.asCom.GetChild("icon").asLoader.url = UIPackage.GetItemURL(Const.MainPackageName, icon);
			int rank = 1;
			foreach (var p in playerGroup[teamid])
			{
				GComponent com = list444.AddItemFromPool().asCom;
				// Member numbering restarts at 1 within each team, while the MVP marker compares
				// against the single MVP found across all players.
				ShowRankItem(com, p, rank, pMvp);
				rank += 1;
			}
		}

		rankWindow.GetChild("ReturnBtn").onClick.Add(() => { ClearAndBackHome(rankWindow); });
		GRoot.inst.AddChild(rankWindow);
	}
}
