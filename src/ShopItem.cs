// One thing the shop sells: a suit or a power-up. GameConsts.ShopItems holds the full lists.
public class ShopItem {
	public int id;
	public string title;
	public int price;
	// Added to the price for each one already owned.
	public int priceIncrement;
	// Upgrades: seconds added to the power-up for each one owned.
	public float levelIncrement;
	// Texture name under Runner/Skins/; empty for power-ups.
	public string skinTexture;
	// The row showing this item while the shop is open.
	public ShopItemRow shopItemRow;

	public ShopItem(int id, string title, int price, int priceIncrement, float levelIncrement, string skinTexture) {
		this.id = id;
		this.title = title;
		this.price = price;
		this.priceIncrement = priceIncrement;
		this.levelIncrement = levelIncrement;
		this.skinTexture = skinTexture;
		this.shopItemRow = null;
	}
}
