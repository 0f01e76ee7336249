// Stand-in for the game's servers (not the real server): the lobby's teams, donations (community
// goals) and boss fights.
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.UserType;

namespace GameServer
{
	public partial class Lobby
	{
		private ServerResult HandleCommunity(Account a, ClientRequestCode request, string json, out object response)
		{
			response = null;
			switch (request)
			{
			case ClientRequestCode.CreateTeamRequest:
				response = new CreateTeamResponse();
				return CreateTeam(a, Read<CreateTeamRequest>(json));
			case ClientRequestCode.DisbandTeamRequest:
			{
				response = new DisbandTeamResponse();
				Team team;
				ServerResult check = Leader(a, Read<DisbandTeamRequest>(json).TeamID, out team);
				if (check == ServerResult.SUCCESS)
				{
					Disband(team);
				}
				return check;
			}
			case ClientRequestCode.UpdateTeamSettingRequest:
			{
				response = new UpdateTeamSettingResponse();
				UpdateTeamSettingRequest r = Read<UpdateTeamSettingRequest>(json);
				Team team;
				ServerResult check = Leader(a, r.TeamID, out team);
				if (check == ServerResult.SUCCESS && (r.Flags & TeamSettingFlags.TeamMode) != 0)
				{
					team.Info.Mode = r.Mode;
				}
				if (check == ServerResult.SUCCESS && (r.Flags & TeamSettingFlags.TeamLogo) != 0 && r.Logo != null)
				{
					team.Info.Logo = r.Logo;
				}
				return check;
			}
			case ClientRequestCode.TeamMemberRequest:
				response = new TeamMemberResponse();
				return TeamMember(a, Read<TeamMemberRequest>(json));
			case ClientRequestCode.GetTeamInfoRequest:
			{
				Team team;
				if (!_server.Teams.TryGetValue(Read<GetTeamInfoRequest>(json).TeamID, out team))
				{
					return ServerResult.TEAM_DOEST_NOT_EXIST;
				}
				response = new GetTeamInfoResponse() { TeamInfo = Info(team) };
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.GetTeamListRequest:
				response = new GetTeamListResponse() { TeamList = _server.Teams.Values.Select(Info).ToList() };
				return ServerResult.SUCCESS;
			case ClientRequestCode.GetTeamPendingListRequest:
			{
				List<TeamMemberInfo> pending = new List<TeamMemberInfo>();
				foreach (Team team in _server.Teams.Values)
				{
					bool leader = team.Info.LeaderID == a.UId;
					pending.AddRange(team.Members.Values.Where(m => Pending(m) && (leader || m.MemberID == a.UId)));
				}
				response = new GetTeamPendingListResponse() { TeamPendingList = pending };
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.SearchTeamRequest:
			{
				string name = Read<SearchTeamRequest>(json).TeamName ?? "";
				response = new SearchTeamResponse() { TeamList = _server.Teams.Values.Where(t => t.Info.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Select(Info).ToList() };
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.GetRecommendedTeamListRequest:
				response = new GetRecommendedTeamListResponse() { TeamList = _server.Teams.Values.Where(t => t.Info.Mode != TeamMode.Private && t.Info.MemCount < t.Info.MaxMemCount)
					.OrderByDescending(t => t.Info.NetWin).Take(10).Select(Info).ToList() };
				return ServerResult.SUCCESS;
			case ClientRequestCode.GetDonationRewardListRequest:
			{
				GetDonationRewardListResponse r = new GetDonationRewardListResponse();
				r.DonationRewards.AddRange(_server.Donations);
				foreach (DonationLog log in _server.DonationLogs.Where(l => l.UId == a.UId))
				{
					int sum;
					r.MyDonations.TryGetValue(log.DId, out sum);
					r.MyDonations[log.DId] = sum + (int)log.Amount;
				}
				response = r;
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.SendDonationRequest:
				response = new SendDonationResponse();
				return Donate(a, Read<SendDonationRequest>(json));
			case ClientRequestCode.GetDonationSummaryRequest:
			{
				long id = Read<GetDonationSummaryRequest>(json).DonationId;
				if (!_server.Donations.Any(d => d.Id == id))
				{
					return ServerResult.INVALID_DONATION_ID;
				}
				GetDonationSummaryResponse r = new GetDonationSummaryResponse();
				foreach (IGrouping<long, DonationLog> donor in _server.DonationLogs.Where(l => l.DId == id).GroupBy(l => l.UId).OrderByDescending(g => g.Sum(l => l.Amount)))
				{
					Account donorAccount = _server.Find(donor.Key);
					r.DonationSummary.Add(new DonationLog() { Id = donor.Last().Id, DId = id, UId = donor.Key, Amount = donor.Sum(l => l.Amount), CreaTime = donor.Last().CreaTime,
						BattleTag = donorAccount.Profile.BattleTag, PortraitId = donorAccount.Profile.Portrait, Rank = r.DonationSummary.Count + 1 });
				}
				response = r;
				return ServerResult.SUCCESS;
			}
			case ClientRequestCode.BossFightRequest:
				return BossFight(a, Read<BossFightRequest>(json), out response);
			default:
				return ServerResult.INVALID_OPCODE;
			}
		}

		#region Teams

		private static bool Pending(TeamMemberInfo m)
		{
			return m.Status == TeamMemberStatus.RequestPending || m.Status == TeamMemberStatus.InvitePending;
		}

		private static TeamInfo Info(Team team)
		{
			team.Info.TeamMembers = team.Members.Values.Where(m => m.Status == TeamMemberStatus.Active).ToList();
			team.Info.MemCount = team.Info.TeamMembers.Count;
			return team.Info;
		}

		/// <summary>Whether the account can join a team now: not active in one, not in its penalty time after leaving.</summary>
		private static ServerResult CanJoin(Account a)
		{
			if (a.TeamMember == null || Pending(a.TeamMember))
			{
				return ServerResult.SUCCESS;
			}
			return a.TeamMember.CanJoin;
		}

		private ServerResult Leader(Account a, int teamId, out Team team)
		{
			if (!_server.Teams.TryGetValue(teamId, out team))
			{
				return ServerResult.TEAM_DOEST_NOT_EXIST;
			}
			return team.Info.LeaderID == a.UId ? ServerResult.SUCCESS : ServerResult.TEAM_NOT_AUTHORIZED;
		}

		private TeamMemberInfo Record(Team team, Account a, TeamMemberStatus status)
		{
			TeamMemberInfo m = new TeamMemberInfo() { MemberID = a.UId, TeamID = team.Info.ID, Nickname = a.Profile.Nickname, BattleTag = a.Profile.BattleTag,
				Portrait = a.Profile.Portrait, Role = TeamMemberRole.Member, Status = status };
			team.Members[a.UId] = m;
			if (CanJoin(a) == ServerResult.SUCCESS)
			{
				a.TeamMember = m;
			}
			return m;
		}

		private void Activate(Team team, Account a, TeamMemberInfo m)
		{
			m.Status = TeamMemberStatus.Active;
			m.DateJoined = DateTime.UtcNow;
			m.DateLeft = null;
			a.TeamMember = m;
			foreach (Team other in _server.Teams.Values)
			{
				TeamMemberInfo pending;
				if (other != team && other.Members.TryGetValue(a.UId, out pending) && Pending(pending))
				{
					other.Members.Remove(a.UId);
				}
			}
			Info(team);
		}

		private ServerResult CreateTeam(Account a, CreateTeamRequest r)
		{
			string name = (r.Name ?? "").Trim();
			if (name.Length < 3 || name.Length > 30)
			{
				return ServerResult.INVALID_KEYWORD;
			}
			if (_server.Teams.Values.Any(t => string.Equals(t.Info.Name, name, StringComparison.OrdinalIgnoreCase)))
			{
				return ServerResult.TEAM_NAME_ALREADY_EXIST;
			}
			ServerResult check = CanJoin(a);
			if (check != ServerResult.SUCCESS)
			{
				return check;
			}
			if (!_server.Charge(a, _server.Settings.Team.CreateGold, 0))
			{
				return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			}
			Team team = new Team();
			team.Info = new TeamInfo() { ID = _server.NewTeamId(), Name = name, LeaderID = a.UId, LeaderBattleTag = a.Profile.BattleTag, Logo = r.Logo ?? new TeamLogo(),
				Mode = r.Mode, MaxMemCount = _server.Settings.Team.MaxMembers };
			_server.Teams[team.Info.ID] = team;
			TeamMemberInfo leader = Record(team, a, TeamMemberStatus.Active);
			leader.Role = TeamMemberRole.Leader;
			Activate(team, a, leader);
			_server.Invalidate(a, UpdateDataType.TEAMMEMBERINFO | UpdateDataType.PLAYERINFO);
			return ServerResult.SUCCESS;
		}

		private void Disband(Team team)
		{
			_server.Teams.Remove(team.Info.ID);
			foreach (TeamMemberInfo m in team.Members.Values)
			{
				Account member = _server.Find(m.MemberID);
				if (member.TeamMember == m)
				{
					member.TeamMember = null;
					_server.Invalidate(member, UpdateDataType.TEAMMEMBERINFO);
				}
			}
		}

		private ServerResult TeamMember(Account a, TeamMemberRequest r)
		{
			Team team;
			if (!_server.Teams.TryGetValue(r.TeamID, out team))
			{
				return ServerResult.TEAM_DOEST_NOT_EXIST;
			}
			bool leader = team.Info.LeaderID == a.UId;
			Account target = r.MemberID != 0 ? _server.Find(r.MemberID) : a;
			if (target == null)
			{
				return ServerResult.INVALID_USERID;
			}
			TeamMemberInfo record;
			team.Members.TryGetValue(target.UId, out record);
			bool full = Info(team).MemCount >= team.Info.MaxMemCount;
			ServerResult check;
			switch (r.Action)
			{
			case TeamAction.Invite:
				if (!leader)
				{
					return ServerResult.TEAM_NOT_AUTHORIZED;
				}
				check = CanJoin(target);
				if (check != ServerResult.SUCCESS)
				{
					return check;
				}
				if (record != null && Pending(record))
				{
					return ServerResult.TEAM_MEMBER_IN_PENDING_STATUS;
				}
				Record(team, target, TeamMemberStatus.InvitePending);
				break;
			case TeamAction.Apply:
				target = a;
				team.Members.TryGetValue(a.UId, out record);
				check = CanJoin(a);
				if (check != ServerResult.SUCCESS)
				{
					return check;
				}
				if (team.Info.Mode == TeamMode.Private)
				{
					return ServerResult.TEAM_NOT_AUTHORIZED;
				}
				if (full)
				{
					return ServerResult.TEAM_MEMCOUNT_EXCEEDED;
				}
				record = Record(team, a, team.Info.Mode == TeamMode.Public ? TeamMemberStatus.Active : TeamMemberStatus.RequestPending);
				if (record.Status == TeamMemberStatus.Active)
				{
					Activate(team, a, record);
				}
				break;
			case TeamAction.Accept:
				// The leader accepts a request, or the invited player accepts the invitation.
				if (record == null || !(leader && record.Status == TeamMemberStatus.RequestPending || target == a && record.Status == TeamMemberStatus.InvitePending))
				{
					return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
				}
				if (full)
				{
					return ServerResult.TEAM_MEMCOUNT_EXCEEDED;
				}
				Activate(team, target, record);
				break;
			case TeamAction.Reject:
				if (record == null || !Pending(record) || !(leader || target == a))
				{
					return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
				}
				record.Status = TeamMemberStatus.RequestRejected;
				team.Members.Remove(target.UId);
				if (target.TeamMember == record)
				{
					target.TeamMember = null;
				}
				break;
			case TeamAction.Block:
			case TeamAction.Kick:
				if (!leader)
				{
					return ServerResult.TEAM_NOT_AUTHORIZED;
				}
				if (record == null || target == a)
				{
					return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
				}
				record.Status = TeamMemberStatus.Kicked;
				record.DateLeft = DateTime.UtcNow;
				team.Members.Remove(target.UId);
				break;
			case TeamAction.Leave:
				target = a;
				team.Members.TryGetValue(a.UId, out record);
				if (record == null || record.Status != TeamMemberStatus.Active)
				{
					return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
				}
				record.Status = TeamMemberStatus.Left;
				record.DateLeft = DateTime.UtcNow;
				team.Members.Remove(a.UId);
				if (leader)
				{
					TeamMemberInfo next = Info(team).TeamMembers.FirstOrDefault();
					if (next == null)
					{
						Disband(team);
						break;
					}
					Promote(team, next);
				}
				break;
			case TeamAction.Transfer:
				if (!leader)
				{
					return ServerResult.TEAM_NOT_AUTHORIZED;
				}
				if (record == null || record.Status != TeamMemberStatus.Active || target == a)
				{
					return ServerResult.TEAM_MEMBER_DOEST_NOT_EXIST;
				}
				team.Members[a.UId].Role = TeamMemberRole.Member;
				Promote(team, record);
				break;
			default:
				return ServerResult.INVALID_OPCODE;
			}
			Info(team);
			_server.Invalidate(target, UpdateDataType.TEAMMEMBERINFO);
			if (target != a)
			{
				_server.Invalidate(a, UpdateDataType.TEAMMEMBERINFO);
			}
			return ServerResult.SUCCESS;
		}

		private void Promote(Team team, TeamMemberInfo member)
		{
			member.Role = TeamMemberRole.Leader;
			team.Info.LeaderID = member.MemberID;
			team.Info.LeaderBattleTag = member.BattleTag;
			_server.Invalidate(_server.Find(member.MemberID), UpdateDataType.TEAMMEMBERINFO);
		}

		#endregion

		#region Donations

		private ServerResult Donate(Account a, SendDonationRequest r)
		{
			DonationReward d = _server.Donations.FirstOrDefault(x => x.Id == r.DonationId);
			if (d == null || r.Amount <= 0)
			{
				return ServerResult.INVALID_DONATION_ID;
			}
			if (d.Status != DonationRewardStatus.Pending && d.Status != DonationRewardStatus.Donating)
			{
				return ServerResult.INVALID_DONATION_INACTIVE;
			}
			if (!_server.Charge(a, d.Currency == CurrencyType.Gold ? r.Amount : 0, d.Currency == CurrencyType.Gem ? r.Amount : 0))
			{
				return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
			}
			d.CurrentAmount += r.Amount;
			d.DonationsCount++;
			d.Status = DonationRewardStatus.Donating;
			if (d.CurrentAmount >= d.ExpectedAmount)
			{
				// The goal is reached: its reward (a PvP boost) is active from now.
				d.Status = DonationRewardStatus.Active;
				d.ActiveTime = DateTime.UtcNow;
				d.EndTime = DateTime.UtcNow.AddMinutes(d.Duration);
			}
			_server.DonationLogs.Add(new DonationLog() { Id = _server.NewDonationLogId(), DId = d.Id, UId = a.UId, Amount = r.Amount, CreaTime = DateTime.UtcNow,
				BattleTag = a.Profile.BattleTag, PortraitId = a.Profile.Portrait });
			_server.Invalidate(a, UpdateDataType.PLAYERINFO);
			return ServerResult.SUCCESS;
		}

		#endregion

		#region Boss fights

		/// <summary>Action 0 lists the bosses, 1 starts a fight (pays the fee, counts a try), 2 ends it with the damage done.</summary>
		private ServerResult BossFight(Account a, BossFightRequest r, out object response)
		{
			if (a.BossDay != DateTime.UtcNow.Date)
			{
				a.BossDay = DateTime.UtcNow.Date;
				a.BossTries = 0;
			}
			BossFightResponse answer = new BossFightResponse() { Action = r.Action, BossList = _server.Bosses.Where(b => b.Status != BossStatus.Disabled).ToList() };
			response = answer;
			answer.ToDayTries = Math.Max(0, _server.Settings.BossTriesPerDay - a.BossTries);
			if (r.Action == 0)
			{
				return ServerResult.SUCCESS;
			}
			BossInfo boss = _server.Bosses.FirstOrDefault(b => b.BossId == r.BossId);
			if (boss == null)
			{
				return ServerResult.INVALID_ITEMID;
			}
			answer.SelectedBoss = boss;
			if (r.Action == 1)
			{
				if (!boss.IsAlive)
				{
					return ServerResult.ROOM_CLOSED;
				}
				if (a.BossTries >= _server.Settings.BossTriesPerDay)
				{
					return ServerResult.INVAILD_LIMIT_REACHED;
				}
				if (!_server.Charge(a, boss.CurrencyType == CurrencyType.Gold ? boss.EntranceFee : 0, boss.CurrencyType == CurrencyType.Gem ? boss.EntranceFee : 0))
				{
					return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
				}
				a.BossTries++;
				answer.ToDayTries--;
				_server.Invalidate(a, UpdateDataType.PLAYERINFO);
				return ServerResult.SUCCESS;
			}
			if (r.Action != 2)
			{
				return ServerResult.INVALID_OPCODE;
			}
			int damage = Math.Max(0, Math.Min(r.Damage, boss.CurHealth));
			if (boss.IsAlive)
			{
				boss.CurHealth -= damage;
				if (boss.CurHealth <= 0)
				{
					boss.Status = BossStatus.Dead;
					boss.KilledTime = DateTime.UtcNow;
					boss.KillerUid = a.UId;
				}
			}
			Dictionary<long, BossScore> scores;
			if (!_server.BossScores.TryGetValue(boss.BossId, out scores))
			{
				scores = new Dictionary<long, BossScore>();
				_server.BossScores[boss.BossId] = scores;
			}
			BossScore score;
			if (!scores.TryGetValue(a.UId, out score))
			{
				score = new BossScore() { UId = a.UId };
				scores[a.UId] = score;
			}
			score.Damage += damage;
			score.Duration += r.Duration;
			score.Matches++;
			answer.EndMatchExp = boss.GetExpForDamage(damage);
			_server.AddExp(a, r.Faction, answer.EndMatchExp);
			_server.Invalidate(a, UpdateDataType.HISTORYRECORDINFO | UpdateDataType.PLAYERINFO | UpdateDataType.GAMEINFO);
			return ServerResult.SUCCESS;
		}

		#endregion
	}
}
