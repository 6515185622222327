// Stands in for OmotePlugin's handle to one shown ad view.
using System;

public class AdViewPromise
{
	string type;
	string position;
	int adId;
	bool shown = true;

	internal AdViewPromise(string type, string position, int adId)
	{
		this.type = type;
		this.position = position;
		this.adId = adId;
	}

	public void Remove()
	{
		if (!shown) return;
		shown = false;
		Console.WriteLine("[device] AdViewPromise.Remove() " + type + " " + position + " " + adId);
	}

	public void remove()
	{
		Remove();
	}
}
