/*
 * Shows the sprite from states picked by the State index on the sibling Image, which is fetched on
 * the first set and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SpriteState : MonoBehaviour 
{
	public	Sprite[]	states;

	private	int			state;
	
	private Image		imageComponent = null;
	
	public int State
	{
		get{ return this.state; }
		set
		{ 
			state	= value;

			if( this.imageComponent == null )
			{
				this.imageComponent = GetComponent<Image>();
			}

			imageComponent.sprite = states[state];

		}

	}
}
