/*
 * Exercises the collection, deck, shop, wishlist, donation, gift and battle-reward jobs by
 * scripting the example host and checking both its printed callbacks and the server's account
 * state. Each test builds its own ServerTestHost inside a using block, so every run gets fresh
 * servers on new ports and a fresh data folder. Outputs are split per command with After and Each,
 * and account fields are read while holding Server.Sync. Tests with two players start one host per
 * player through Guest, and Battle coordinates two hosts so that both reach the match at the same
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using PrileTia.Endgods.Domain;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The collection, shop, gift, donation and battle-reward jobs as the UI presses them in the example host (its own
    /// process), against the stand-in servers of stubs/GameServer started here on free ports.
    /// </summary>
    public class ShopTests
    {
        /// <summary>
        /// This prefix registers one guest named Tester, so single-player tests can use
        /// OnlyAccount. The "wait 4" lets the login finish before the next commands run.
        /// </summary>
        const string Register = "APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\nwait 4\n";

        [Fact]
        public void Collection_AvatarSetsTheFaction_PortraitAndSkinOnlyOnceOwned()
        {
            using (ServerTestHost host = new ServerTestHost())
            {
                // Each purchase is tried once before buying and once after, so the same command's
                // output shows both the refused answer and the accepted one.
                string output = host.Run(Register +
                    "UIActionManager.SetFactionAsHeaven\nUIActionManager.SetAvatar 2\nPlayerManager.get_Faction\nUIActionManager.ConfirmAvatar\nwait 1\n" +
                    "APIManager.ChangePortrait {\"id\":1} _\nwait 1\n" +
                    "UIActionManager.BuyItem {\"id\":\"1\",\"type\":\"5\"} _\nwait 1\nUIActionManager.IsItemCollected {\"id\":\"1\",\"type\":\"5\"}\n" +
                    "APIManager.ChangePortrait {\"id\":1} _\nwait 1\n" +
                    "UIActionManager.BuyItem {\"id\":\"1001\",\"type\":\"4\"} _\nwait 1\n" +
                    "UIActionManager.SetHeroSkin {\"id\":1001,\"type\":4,\"heroid\":101}\nwait 1\nUIActionManager.GetHeroSelectedSkin {\"id\":101}\n");

                // SetFactionAsHeaven runs before SetAvatar 2, so "= HELL" shows that choosing the
                // avatar overrides the faction set just before it.
                Assert.Contains("= HELL", ServerTestHost.After(output, "PlayerManager.get_Faction"));
                // Each returns the matches in script order: index 0 is the ChangePortrait call
                // before portrait 1 (type 5) is bought, and index 1 is the call after.
                string[] portraits = ServerTestHost.Each(output, "APIManager.ChangePortrait");
                Assert.Contains("callback APIManager.ChangePortrait {\"comparebool\":false,\"message\":\"ITEM_NOT_PURCHASED\"}", portraits[0]);
                Assert.Contains("callback APIManager.ChangePortrait {\"comparebool\":true", portraits[1]);
                // Exactly two purchases succeed: portrait 1 (type 5) and skin 1001 (type 4).
                Assert.Equal(2, ServerTestHost.Each(output, "UIActionManager.BuyItem").Count(b => b.Contains("callback UIActionManager.BuyItem {\"comparebool\":true")));
                Assert.Contains("= {\"comparebool\":true", ServerTestHost.After(output, "UIActionManager.IsItemCollected"));
                Assert.Contains("= {\"id\":\"1001\",\"heroid\":\"101\"", ServerTestHost.After(output, "UIActionManager.GetHeroSelectedSkin"));
                // Server.Sync is held while reading the account's fields. OnlyAccount takes the
                // same lock again inside, which is allowed because Monitor locks are reentrant.
                lock (host.Server.Sync)
                {
                    Account account = host.OnlyAccount();
                    Assert.Equal(2, account.Profile.AvatarId);
                    Assert.Equal(1, account.Profile.Portrait);
                    // The purchased-heroes map is keyed by the hero id as a string ("101"), not an
                    // int.
                    Assert.Equal(1001, account.Game.HeavenHeroesPurchased["101"].CurrentSkin);
                    // Portrait 1 (200 gold) and skin 1001 (300 gold) are paid in gold alone.
                    Assert.Equal(500, account.Player.Gold);
                    // The gem balance stays at the new player's 100, because neither purchase used
                    // gems.
                    Assert.Equal(100, account.Player.Gem);
                }
            }
        }

        /// <summary>
        /// A name shorter than a username is refused; a fourth deck of one faction is refused (MAX_DECK_PER_FACTION 3),
        /// while overwriting one of them and a deck of the other faction are not.
        /// </summary>
        [Fact]
        public void Decks_SaveOverwriteAndRemove_ThreeNewDecksAFaction()
        {
            using (ServerTestHost host = new ServerTestHost())
            {
                // The name is filled in with string.Replace rather than string.Format, because the
                // JSON's braces would break Format's placeholders.
                string save = "UIActionManager.SaveDeck {\"input\":[\"{0}\"]} _\nwait 1\n";
                // Saves "ab" (too short), then first, second, third and fourth for Heaven. It then
                // overwrites first with a deck of 102 alone, removes second, saves one Hell deck
                // named hell, and loads first back under Heaven.
                string output = host.Run(Register +
                    "UIActionManager.SetFactionAsHeaven\nUIActionManager.SetSelectedDeck [{\"id\":101},{\"id\":102}]\n" +
                    string.Concat(new[] { "ab", "first", "second", "third", "fourth" }.Select(name => save.Replace("{0}", name))) +
                    "UIActionManager.SetSelectedDeck [{\"id\":102}]\nUIActionManager.OverwriteDeck {\"name\":\"first\"} _\nwait 1\n" +
                    "UIActionManager.RemoveDeck {\"name\":\"second\"} _\nwait 1\n" +
                    "UIActionManager.SetFactionAsHell\nUIActionManager.SetSelectedDeck [{\"id\":201}]\n" + save.Replace("{0}", "hell") +
                    "UIActionManager.SetFactionAsHeaven\nUIActionManager.LoadDeck {\"name\":\"first\"}\n");

                // In script order, saves[0] is "ab", saves[1] to saves[3] are first to third,
                // saves[4] is fourth and saves[5] is hell.
                string[] saves = ServerTestHost.Each(output, "UIActionManager.SaveDeck");
                Assert.Contains("callback UIActionManager.SaveDeck {\"comparebool\":false,\"message\":\"", saves[0]);
                Assert.DoesNotContain("OverwriteDeckOperation", saves[0]);
                for (int i = 1; i <= 3; i++)
                    Assert.Contains("callback UIActionManager.SaveDeck {\"comparebool\":true", saves[i]);
                Assert.Contains("callback UIActionManager.SaveDeck {\"comparebool\":false,\"message\":\"", saves[4]);
                // The search starts at "callback" so that digits earlier in that command's output
                // can't satisfy the check for the limit of 3 in the refusal message.
                Assert.Contains("3", saves[4].Substring(saves[4].IndexOf("callback")));
                Assert.DoesNotContain("OverwriteDeckOperation", saves[4]);
                Assert.Contains("callback UIActionManager.SaveDeck {\"comparebool\":true", saves[5]);
                Assert.Contains("callback UIActionManager.OverwriteDeck {\"comparebool\":true", output);
                Assert.Contains("callback UIActionManager.RemoveDeck {\"comparebool\":true", output);
                // The loaded deck starts with 102, which shows the overwrite stored the selection
                // made just before it ([102]) in place of [101, 102].
                Assert.Contains("= [{\"id\":\"102\"", ServerTestHost.After(output, "UIActionManager.LoadDeck"));
                lock (host.Server.Sync)
                {
                    Dictionary<string, Deck> decks = host.OnlyAccount().Game.HeroesDeck;
                    // The stored keys, sorted, are first, hell and third: second was removed, and
                    // "ab" and fourth were never stored.
                    Assert.Equal(new[] { "first", "hell", "third" }, decks.Keys.OrderBy(k => k).ToArray());
                    Assert.Equal(new List<int> { 102 }, decks["first"].SelectedHeroes);
                }
            }
        }

        /// <summary>
        /// The shop's refusals (owned, locked, too dear) are answered by the client's own checks: a player with gold and no
        /// gems can't buy a hero (paid in gems) but buys a portrait (paid in gold). An in-app purchase is refused by the
        /// billing stand-in and a PayPal order that was never made by the server.
        /// </summary>
        [Fact]
        public void Shop_RefusesOwnedLockedAndTooDear_IapRefused_Wishlist()
        {
            // The configure delegate runs before Server.Start, so the registered guest begins with
            // 0 gems.
            using (ServerTestHost host = new ServerTestHost(delegate(Settings s) { s.NewPlayer.Gem = 0; }))
            {
                // The first four buys are hero 101 (already owned), hero 103 (locked), hero 104
                // (costs gems), and portrait 1 (costs gold). The fifth, type 1, is an in-app
                // purchase.
                string output = host.Run(Register +
                    "UIActionManager.BuyItem {\"id\":\"101\",\"type\":\"3\"} _\nUIActionManager.BuyItem {\"id\":\"103\",\"type\":\"3\"} _\n" +
                    "UIActionManager.BuyItem {\"id\":\"104\",\"type\":\"3\"} _\nUIActionManager.BuyItem {\"id\":\"1\",\"type\":\"5\"} _\nwait 1\n" +
                    "UIActionManager.BuyItem {\"id\":\"1\",\"type\":\"1\"} _\nwait 1\nUIActionManager.VerifyIAPPaypalResult\nwait 1\n" +
                    "GameClientMgr.AddToWishlist HERO 103 _\nwait 1\nGameClientMgr.AddToWishlist HERO 103 _\nwait 1\n" +
                    "GameClientMgr.AddToWishlist SKIN 1001 _\nwait 1\nGameClientMgr.RemoveFromWishlist HERO 103 _\nwait 1\n");

                // buys[0] to buys[3] follow the four lines above in order, and buys[4] is the type
                // 1 purchase.
                string[] buys = ServerTestHost.Each(output, "UIActionManager.BuyItem");
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":false,\"message\":\"You already own that.\"}", buys[0]);
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":false,\"message\":\"That hero is not unlocked yet.\"}", buys[1]);
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":false,\"message\":\"Not enough gold or gems.\"}", buys[2]);
                // The three refusals come from checks in the client, so no BuyHeroOperation
                // appears in their output.
                Assert.DoesNotContain("BuyHeroOperation", string.Concat(buys.Take(3)));
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":true", buys[3]);
                Assert.Contains("IAPOperation::PurchaseFailed priletia.gold.small", buys[4]);
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":false", buys[4]);
                Assert.Contains("IAPPaypalVerifyResult: INVALID_ORDERID", output);
                // wishes holds the three AddToWishlist calls in order; the second adds HERO 103
                // again, which is refused as a duplicate.
                string[] wishes = ServerTestHost.Each(output, "GameClientMgr.AddToWishlist");
                Assert.Contains("callback GameClientMgr.AddToWishlist Completed", wishes[0]);
                Assert.Contains("callback GameClientMgr.AddToWishlist WISHLIST_ITEM_ALREADY_ADDED", wishes[1]);
                Assert.Contains("callback GameClientMgr.RemoveFromWishlist Completed", output);
                lock (host.Server.Sync)
                {
                    Account account = host.OnlyAccount();
                    // Entries are stored as "TYPE:id". Once HERO 103 is removed, only the skin
                    // remains.
                    Assert.Equal(new List<string> { "SKIN:1001" }, account.Wishlist);
                    // 1000 gold less the 200-gold portrait is 800.
                    Assert.Equal(800, account.Player.Gold);
                    Assert.Equal(0, account.Player.Gem);
                }
            }
        }

        /// <summary>
        /// A player who owns only 101 of Heaven has 104 ("needs 101 and 102") locked; buying 102 unlocks it on the
        /// server, the unlock popup shows, and not again at the next start; then 104 is bought.
        /// </summary>
        [Fact]
        public void HeroUnlock_BuyingTheHeroesItNeeds_UnlocksItOnce_ThenItIsBought()
        {
            // The new player owns hero 101 of Heaven plus 201 and 202, so 102 is still for sale
            // and 104 is locked until 102 is owned.
            using (ServerTestHost host = new ServerTestHost(delegate(Settings s)
            {
                s.NewPlayer.Heroes = new List<int> { 101, 201, 202 };
                s.NewPlayer.Gem = 1000;
            }))
            {
                string first = host.Run(Register +
                    "UIActionManager.CanBuyItem {\"id\":\"104\",\"type\":\"3\"}\nUIActionManager.BuyItem {\"id\":\"102\",\"type\":\"3\"} _\nwait 2\n");
                // This is checked between the two runs, so it shows the server recorded the unlock
                // when 102 was bought, before any new login.
                lock (host.Server.Sync)
                    Assert.Contains(104, host.OnlyAccount().Game.HeavenHeroesUnlocked);
                // A new process on the same data folder: AutoLogin logs back into the same guest,
                // and the unlock popup must not show again.
                string second = host.Run("UIActionManager.AutoLogin _\nwait 4\nUIActionManager.BuyItem {\"id\":\"104\",\"type\":\"3\"} _\nwait 1\n");

                Assert.Contains("= {\"comparebool\":false,\"message\":\"That hero is not unlocked yet.\"}", ServerTestHost.After(first, "UIActionManager.CanBuyItem"));
                // After(first, "wait 4") spans the registration's wait, so this shows no "popup
                // 17" line appears during login.
                Assert.DoesNotContain("popup 17 ", ServerTestHost.After(first, "wait 4"));
                string unlocked = ServerTestHost.After(first, "UIActionManager.BuyItem");
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":true", unlocked);
                // Exactly one "popup 17" line for id 104 follows the purchase of 102.
                Assert.Single(unlocked.Split('\n'), l => l.StartsWith("popup 17 {\"id\":\"104\""));
                Assert.Contains("callback UIActionManager.AutoLogin {\"comparebool\":true", second);
                Assert.DoesNotContain("popup 17 ", second);
                Assert.Contains("callback UIActionManager.BuyItem {\"comparebool\":true", ServerTestHost.After(second, "UIActionManager.BuyItem"));
                lock (host.Server.Sync)
                {
                    Account account = host.OnlyAccount();
                    Assert.True(account.Game.HeavenHeroesPurchased.ContainsKey("104"));
                    // 102 (250 gems) and 104 (400 gems) are paid in gems alone.
                    Assert.Equal(1000, account.Player.Gold);
                    // 1000 gems less 250 for 102 and 400 for 104 is 350.
                    Assert.Equal(350, account.Player.Gem);
                }
            }
        }

        /// <summary>An empty entry and more than the balance are refused before the server is asked.</summary>
        [Fact]
        public void Donation_ActiveDriveTakesAGoodAmount_AndListsTheDonor()
        {
            using (ServerTestHost host = new ServerTestHost())
            {
                // The three donations are an empty entry, 5000 (more than the new player's 1000
                // gold) and 50. The first two have no wait after them because the client refuses
                // them without a server round trip.
                string output = host.Run(Register +
                    "UIActionManager.GetDonationInfo {} _\nwait 1\nUIActionManager.CheckCanDonate {} _\n" +
                    "UIActionManager.SendDonation {\"input\":[\"\"]} _\nUIActionManager.SendDonation {\"input\":[\"5000\"]} _\n" +
                    "UIActionManager.SendDonation {\"input\":[\"50\"]} _\nwait 1\nUIActionManager.GetDonationLeaderboard {} _\nwait 1\n");

                Assert.Contains("\"hasactivedonation\":true}", ServerTestHost.After(output, "UIActionManager.GetDonationInfo"));
                Assert.Contains("callback UIActionManager.CheckCanDonate {\"comparebool\":true}", output);
                string[] donations = ServerTestHost.Each(output, "UIActionManager.SendDonation");
                Assert.Contains("callback UIActionManager.SendDonation {\"comparebool\":false,\"message\":\"Please enter an amount.\"}", donations[0]);
                Assert.Contains("callback UIActionManager.SendDonation {\"comparebool\":false,\"message\":\"You do not have enough to donate that much.\"}", donations[1]);
                // Neither refusal sent a SendDonationOperation.
                Assert.DoesNotContain("SendDonationOperation", donations[0] + donations[1]);
                Assert.Contains("callback UIActionManager.SendDonation {\"comparebool\":true", donations[2]);
                Assert.Contains("callback UIActionManager.GetDonationLeaderboard {\"list\":[{\"index\":1,\"amount\":50,\"UID\":\"100001\",\"battletag\":\"Tester#100001\",\"rank\":1", output);
                lock (host.Server.Sync)
                {
                    // The 50 went into the first donation drive listed, and 1000 - 50 leaves 950
                    // gold.
                    Assert.Equal(50, host.Server.Donations[0].CurrentAmount);
                    Assert.Equal(950, host.OnlyAccount().Player.Gold);
                }
            }
        }

        [Fact]
        public void Gift_SentByOnePlayer_SeenAndTakenByTheOther()
        {
            // Guest starts a separate host process for each player, each with its own data folder,
            // and returns once that player is logged in.
            using (ServerTestHost servers = new ServerTestHost())
            {
                ServerTestHost.Host sender = servers.Guest("Sender");
                ServerTestHost.Host receiver = servers.Guest("Receiver");
                // Account looks each player up by nickname under Server.Sync and fails unless
                // exactly one account has that nickname.
                long from = servers.Account("Sender").UId, to = servers.Account("Receiver").UId;

                sender.Run("GameClientMgr.GiftItem " + to + " PORTRAIT 1 _\nwait 1\n");
                // Marks the receiver's output length so that only the output printed from here on
                // is checked.
                int mark = receiver.Output.Length;
                // The leading "wait 1" gives the gift time to reach the receiver before it is
                // viewed at index 0 and then received.
                receiver.Run("wait 1\nAPIManager.ViewGift {\"index\":0,\"UID\":" + from + "} _\nwait 1\nAPIManager.RecieveGift {\"index\":0} _\nwait 1\n");

                Assert.Contains("callback GameClientMgr.GiftItem Completed", sender.Output);
                string received = receiver.Output.Substring(mark);
                Assert.Contains("\"itemsprite\":\"portrait_1\"", ServerTestHost.After(received, "APIManager.ViewGift"));
                Assert.Contains("callback APIManager.RecieveGift {\"comparebool\":true", received);
                lock (servers.Server.Sync)
                {
                    Account giver = servers.Server.Find(from);
                    Account taker = servers.Server.Find(to);
                    // The portrait's gift price is 20 gems.
                    Assert.Equal(80, giver.Player.Gem);
                    Assert.Contains(1, taker.Game.PortraitsCollected);
                    // Receiving the gift removes it from the list, so the list is empty again.
                    Assert.Empty(taker.Game.GiftsList);
                }
            }
        }

        /// <summary>
        /// Two PvP matches that the second player quits: the winner in room 2 (spinreward true) gets the spin at the
        /// battle's end and no second one; in room 1 (spinreward false) the spin is refused. The reward is added after each;
        /// the second win's exp reaches a level that unlocks a hero.
        /// </summary>
        [Fact]
        public void BattleReward_SpinAfterAWinInRoom2_RefusedInRoom1()
        {
            using (ServerTestHost servers = new ServerTestHost())
            {
                ServerTestHost.Host winner = servers.Guest("Winner");
                ServerTestHost.Host loser = servers.Guest("Loser");
                // Keeps the account object; its balances are read later while holding Server.Sync,
                // because the servers change them on their own threads.
                Account account = servers.Account("Winner");

                // Room 2 runs first, and its balances are recorded right after so that room 1's
                // gains can be checked as differences.
                string room2 = Battle(winner, loser, 2);
                int gold, gem;
                lock (servers.Server.Sync)
                {
                    gold = account.Player.Gold;
                    gem = account.Player.Gem;
                }
                string room1 = Battle(winner, loser, 1);

                Assert.Contains("battle ended: Win", room2);
                // In the winner's output, the first "wait 4" is the one Battle sends before
                // ExitBattle, so the spin is granted by the time the battle ends.
                Assert.Contains("SpinBattleRewardResult: Completed", ServerTestHost.After(room2, "wait 4"));
                string spin = ServerTestHost.After(room2, "GameManager.GetSpinRewardResult");
                Assert.Contains("= {\"comparebool\":true", spin);
                // The offset 15 is the length of "\"rewardamount\":", so the text up to the next
                // comma is the prize amount.
                int prize = int.Parse(spin.Substring(spin.IndexOf("\"rewardamount\":") + 15).Split(',')[0]);
                // The explicit spin after the battle is refused because the battle's end already
                // granted it.
                Assert.Contains("callback APIManager.SpinForReward {\"comparebool\":false", room2);
                Assert.Contains("callback APIManager.AddBattleReward {\"comparebool\":true}", room2);
                // 1000 gold and 100 gems, less room 2's entrance fee (100 gold), the win's 100 gold and the spin's prize (gold or gems).
                Assert.Equal(1100 + prize, gold + gem);

                Assert.Contains("battle ended: Win", room1);
                Assert.DoesNotContain("SpinBattleRewardOperation", ServerTestHost.After(room1, "wait 4"));
                Assert.Contains("callback APIManager.SpinForReward {\"comparebool\":false", room1);
                Assert.Contains("callback APIManager.AddBattleReward {\"comparebool\":true}", room1);
                lock (servers.Server.Sync)
                {
                    // The win's 100 gold; its exp took Heaven to level 2: the level's reward (200 gold) and hero 103 unlocked.
                    Assert.Equal(2, account.History.HeavenLevel);
                    // The gold recorded after room 2, plus 100 for the win, plus the 200-gold
                    // level reward. This also shows room 1 charged no entrance fee in gold.
                    Assert.Equal(gold + 100 + 200, account.Player.Gold);
                    Assert.Contains(103, account.Game.HeavenHeroesUnlocked);
                    Assert.Equal(2, account.Wins);
                    // LastBattle holds the most recent match, which was in room 1.
                    Assert.Equal(1, account.LastBattle.RoomTypeId);
                }
            }
        }

        /// <summary>
        /// A PvP match in the room, offered to both and accepted by both, which the loser quits once both are in the
        /// battle; the winner then asks for a spin and the reward and goes back to the lobby. Returns what the winner printed.
        /// </summary>
        static string Battle(ServerTestHost.Host winner, ServerTestHost.Host loser, int room)
        {
            // The join and play lines are the same for both players. Only the faction and deck set
            // before them differ.
            string join = "UIActionManager.SetGameAsPVP\nUIActionManager.SetSelectedStage {\"id\":" + room + "}\nUIActionManager.JoinGame _\nwait 1\n";
            string play = "wait 1\nUIActionManager.AcceptMatch\nwait 2\nUIActionManager.LoadSceneAsync InGame 4\nwait 3\n";
            // Marks the winner's output length so the returned text covers only this match.
            int mark = winner.Output.Length;
            // Run waits for each player's join lines to finish, so the winner is queued before the
            // loser joins.
            winner.Run("UIActionManager.SetFactionAsHeaven\nUIActionManager.SetSelectedDeck [{\"id\":101},{\"id\":102}]\n" + join);
            loser.Run("UIActionManager.SetFactionAsHell\nUIActionManager.SetSelectedDeck [{\"id\":201},{\"id\":202}]\n" + join);
            // Send doesn't wait, so both hosts accept the match and load the battle scene at the
            // same time. The test thread waits on the winner only after the loser's lines have
            // run.
            winner.Send(play);
            loser.Run(play);
            winner.Join();
            // The winner's "wait 4" covers the time in which the loser quits, so the battle ends
            // as a win before ExitBattle, the spin query and the reward request run.
            winner.Send("wait 4\nUIActionManager.ExitBattle\nGameManager.GetSpinRewardResult\nAPIManager.SpinForReward _\nwait 1\n" +
                "APIManager.AddBattleReward _\nwait 2\n");
            loser.Run("UIActionManager.QuitGame\nwait 3\nUIActionManager.ExitBattle\n");
            winner.Join();
            return winner.Output.Substring(mark);
        }
    }
}
