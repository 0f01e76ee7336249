// Stand-in for the Unibill billing plugin (not the real plugin): initialisation succeeds so the game can ask, but
// nothing is ever bought: purchases fail and purchase counts stay 0, unless a test's own call to
// Unibiller.SetPurchasedForTest marks a product as bought (the game and the host never call it).
using System;
using System.Collections.Generic;

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

public class PurchasableItem
{
	public PurchasableItem(string id)
	{
		Id = id;
	}

	public string Id { get; private set; }
}

public class PurchaseEvent
{
	public PurchaseEvent(PurchasableItem item, string receipt, string transactionId)
	{
		PurchasedItem = item;
		Receipt = receipt;
		TransactionId = transactionId;
	}

	public PurchasableItem PurchasedItem { get; private set; }
	public string Receipt { get; private set; }
	public string TransactionId { get; private set; }
}

public static class Unibiller
{
	private static readonly Dictionary<string, PurchasableItem> items = new Dictionary<string, PurchasableItem>();
	private static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();
	private static readonly List<string> boughtForTest = new List<string>();
	private static int transactions;
	private static bool initialised;

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseFailed;

	/// <summary>Always succeeds; onBillerReady is raised before this returns.</summary>
	public static void Initialise()
	{
		initialised = true;
		if (onBillerReady != null)
		{
			onBillerReady(UnibillState.SUCCESS);
		}
	}

	/// <summary>Any product id is known to the store stand-in.</summary>
	public static PurchasableItem GetPurchasableItemById(string productId)
	{
		PurchasableItem item;
		if (!items.TryGetValue(productId, out item))
		{
			item = new PurchasableItem(productId);
			items[productId] = item;
		}
		return item;
	}

	public static int GetPurchaseCount(string productId)
	{
		int count;
		purchaseCounts.TryGetValue(productId, out count);
		return count;
	}

	public static void initiatePurchase(string productId, string developerPayload = "")
	{
		initiatePurchase(GetPurchasableItemById(productId), developerPayload);
	}

	/// <summary>
	/// Fails (onPurchaseFailed) unless a test has marked the product with SetPurchasedForTest; that mark is used up by
	/// the purchase, which then completes (onPurchaseCompleteEvent). Both are raised before this returns.
	/// </summary>
	public static void initiatePurchase(PurchasableItem item, string developerPayload = "")
	{
		if (!initialised || !boughtForTest.Remove(item.Id))
		{
			if (onPurchaseFailed != null)
			{
				onPurchaseFailed(item);
			}
			return;
		}
		purchaseCounts[item.Id] = GetPurchaseCount(item.Id) + 1;
		transactions++;
		string transactionId = "test-transaction-" + transactions;
		string receipt = "test-receipt:" + item.Id + ":" + transactionId + ":" + developerPayload;
		if (onPurchaseCompleteEvent != null)
		{
			onPurchaseCompleteEvent(new PurchaseEvent(item, receipt, transactionId));
		}
	}

	/// <summary>For tests only: the next purchase of this product succeeds.</summary>
	public static void SetPurchasedForTest(string productId)
	{
		boughtForTest.Add(productId);
	}
}
