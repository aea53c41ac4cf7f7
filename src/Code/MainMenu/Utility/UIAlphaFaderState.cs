/*
 * Moves a value linearly from start to end at rate per second and clamps it at end; Update returns
 * the value as alpha and reports true once end is reached.
 */
using UnityEngine;

public class UIAlphaFaderState
{
	private	float	rate;
	private float	start;
	private float	end;
	
	private float	position;
	
	public UIAlphaFaderState( float _rate, float _start, float _end )
	{
		this.position	=	this.start =	_start;
		this.end	=	_end;
		// The sign follows the direction; for example, start 1, end 0 and rate 2 give -2, so the
		// fade finishes after 0.5 s.
		this.rate	=	this.end < this.start ? -_rate : _rate;
	}
	
	//return true if the state has completed...
	public bool Update(float deltaTime, out float alpha)
	{
		this.position += this.rate * deltaTime;
		
		if(this.rate < 0)
		{
			this.position = Mathf.Max( this.end, this.position );
		}
		else
		{
			this.position = Mathf.Min( this.end, this.position );
		}

		alpha = this.position;
		
		if(this.position == this.end)
		{
			return true;
		}
		
		return false;
	}
}
