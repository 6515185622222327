/*
 * Shows a slider's position as a whole number on a UILabel on the same GameObject, scaled by max
 * and optionally followed by "/ max".
 */
using UnityEngine;

public class SliderController : MonoBehaviour {

	public UILabel			label;
	public int				max		= 100;
	public int				value	= 100;
	public bool				ShowMaxLabel;

	public bool				ready	= false;
	
	void Start ()
	{
		label = this.GetComponent< UILabel >();
		label.text = value.ToString();
		ready = true;
	}
	
    public void OnSliderChange (float input)
    {
		if (label == null)
			return;

		// Truncates, e.g. max 100 and input 0.456 give 45.
		value = (int)Mathf.Floor( max * input );

		if ( ShowMaxLabel )
		{
			label.text = value.ToString() + " / " + max.ToString(); 
		}
		else
		{
			label.text = value.ToString();
		}
	}
	
}
