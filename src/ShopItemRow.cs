using UnityEngine;

/// <summary>
/// One row of the shop: a suit or a power-up, its current price, how many are owned, and its Buy
/// and (for suits) Wear buttons.
/// </summary>
public class ShopItemRow : MonoBehaviour {
	public UILabel titleLabel;
	public UILabel priceLabel;
	public UILabel numPurchasedLabel;
	public UIButton buyButton;
	public UIButton wearButton;
	public GameObject wearingMarker;

	private ShopItem item;
	private bool wearing = false;

	public bool Wearing {
		get { return wearing; }
	}

	// Suits carry a skin texture; power-ups have none.
	private bool IsSuit {
		get { return !string.IsNullOrEmpty(item.skinTexture); }
	}

	public void Init(ShopItem item, GameManager gameManager, int numPurchased) {
		this.item = item;
		int itemId = item.id;

		titleLabel.text = item.title;
		EventDelegate.Add(buyButton.onClick, () => gameManager.ShopBuyItem(itemId));
		if (IsSuit) {
			EventDelegate.Add(wearButton.onClick, () => gameManager.ShopWearItem(itemId));
		}

		SetWearing(false);
		SetNumPurchased(numPurchased);
	}

	public void SetNumPurchased(int n) {
		priceLabel.text = (item.price + item.priceIncrement * n).ToString();
		numPurchasedLabel.text = n.ToString();
		// Suit 0 is worn free; other suits once owned. Power-up rows never show Wear.
		NGUITools.SetActive(wearButton.gameObject, IsSuit && (item.id == 0 || n > 0));
	}

	public void SetWearing(bool onOff) {
		wearing = onOff;
		NGUITools.SetActive(wearingMarker, onOff);
	}
}
