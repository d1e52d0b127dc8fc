/*
 * Keeps one payments component and serializes purchases: a purchase that starts blocks further
 * BuyItem calls for half a second, and a coroutine on the surviving instance releases the block.
 */
using UnityEngine;
using System.Collections;

public class ProductManager : MonoBehaviour {
	
	static ProductPaymentsBase productPayments;

	static bool isLocked;
	
	static ProductManager instance = null;

	void Awake() 
	{
		if (productPayments != null)
		{
			// Only this component is destroyed, not its GameObject, and the first instance's
			// payments stay in use.
			Destroy(this);
			return;
		}
		instance = this;
        productPayments = gameObject.AddComponent<ProductPaymentsSoomla>();
    }

	public static PurchaseCall BuyItem(Package package, System.Action<Package> purchaseCompleted, System.Action<Package> purchaseCanceled)
	{
		if (isLocked)
		{
            return PurchaseCall.Busy;
		}

        bool gotPurchase = productPayments.BuyItem(package, purchaseCompleted, purchaseCanceled);

		if (gotPurchase)
        {
            isLocked = true;

            if (instance != null)
            {
                instance.StartCoroutine("TimedLock");
            }
            else
            {
                // With no instance to run the timer, the lock is dropped at once, so later calls
                // are not left Busy.
                isLocked = false;
            }
            return PurchaseCall.Made;
        }
        return PurchaseCall.Failed;
	}

	public static string GetProductPrice(Package package)
	{
		return productPayments.GetProductPrice(package);
	}

	public IEnumerator TimedLock()
	{
		yield return new WaitForSeconds(0.5f);
		isLocked = false;
	}
}
