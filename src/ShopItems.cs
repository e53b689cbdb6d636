/*
 * Switches a shop between a suit screen (1) and a powerup screen (2) by swapping the two button
 * sprites and playing position tweens on both containers. Both toggle methods route to
 * ShopToggleScreens, which acts only on a change of screen.
 */
using UnityEngine;

public class ShopItems : MonoBehaviour
{
	 // The widget backgrounds to scroll upon.
    public UIWidget suitContainer;
	public UIScrollView suitScrollView;
	public UIGrid suitGrid;
    public UISprite suitBackgroundSprite;
	
    public UIWidget powerupContainer;
    public UIScrollView powerupScrollView;
	public UIGrid powerupGrid;
    public UISprite powerupBackgroundSprite;
	
    public UISprite suitBtn;
    public UISprite powerupBtn;
	
    /// <summary>
    /// Starts at 1, so the suit screen counts as showing and an initial request for 1 does nothing.
    /// </summary>
    private int currentScreen=1;
	
    public void ShopToggleSuitsOn() 
	{
        ShopToggleScreens(1);
    }
	
    public void ShopTogglePowerupsOn() 
	{
        ShopToggleScreens(2);
    }
	
    public void ShopToggleScreens(int screen)
    {
        if (screen != currentScreen) 
		{
			
			suitBtn.spriteName = (screen == 1) ? "button_gold" : "button_red";
            powerupBtn.spriteName = (screen == 2) ? "button_gold" : "button_red";
			
	        // setup the tweeners with global variables.
	        TweenPosition snap1 = suitContainer.GetComponent<TweenPosition>();
	        TweenPosition snap2 = powerupContainer.GetComponent<TweenPosition>();
			
	        // Any value other than 1 takes the powerup branch, yet a button turns gold only for
	        // exactly 1 or 2.
	        if(screen == 1)
			{
				
				snap1.PlayForward();
				suitScrollView.ResetPosition();
				snap2.PlayReverse();
				
			}else{
				
				snap1.PlayReverse();
				snap2.PlayForward();
				powerupScrollView.ResetPosition();
				
			}
        }
        currentScreen = screen;
    }
}
