// Stands in for the OmotePlugin ad and analytics plug-in (conversions, sessions, events, ad views).
using System;
using System.Collections.Generic;

public class OmotePlugin
{
	static string installId;
	static bool installIdSent;
	static List<string> parameters = new List<string>();

	static void Print(string call)
	{
		Console.WriteLine("[device] OmotePlugin." + call);
	}

	// The install id is made on the device the first time it is needed and kept until deleted.
	public static string GetInstallIdLocal()
	{
		if (string.IsNullOrEmpty(installId)) installId = Guid.NewGuid().ToString();
		return installId;
	}

	// The id the service knows: there once a conversion has been sent with it.
	public static string GetInstallId()
	{
		return installIdSent ? installId : string.Empty;
	}

	public static void deleteInstallId()
	{
		Print("deleteInstallId()");
		installId = null;
		installIdSent = false;
	}

	public static void DeleteAppViewerId()
	{
		Print("DeleteAppViewerId()");
	}

	public static void SendConversion(string cvId)
	{
		Print("SendConversion(" + cvId + ") installId=" + GetInstallIdLocal());
		installIdSent = true;
	}

	public static void SendSession()
	{
		Print("SendSession() installId=" + GetInstallIdLocal());
	}

	public static void AddParameter(string key, string value)
	{
		parameters.Add(key + "=" + value);
	}

	// Sends the parameters added since the last send, then starts a new list.
	public static void SendLtv(int ltvId)
	{
		Print("SendLtv(" + ltvId + ") " + string.Join("&", parameters.ToArray()));
		parameters.Clear();
	}

	public static void SendEvent(int eventId, string eventName, string label, string orderId, string sku, string itemName, double price, int quantity, string currency)
	{
		Print("SendEvent(" + eventId + ", " + eventName + ", " + label + ", " + orderId + ", " + sku + ", " + itemName + ", " + price + ", " + quantity + ", " + currency + ")");
	}

	public static AdViewPromise ShowAd(string type, string position, int adId, int size)
	{
		Print("ShowAd(" + type + ", " + position + ", " + adId + ", " + size + ")");
		return new AdViewPromise(type, position, adId);
	}

	public static AdViewPromise ShowAdAutoSize(string type, string position, int adId, int size)
	{
		Print("ShowAdAutoSize(" + type + ", " + position + ", " + adId + ", " + size + ")");
		return new AdViewPromise(type, position, adId);
	}

	// No ad view is drawn on this device, so it takes no height.
	public static int GetAdHeight()
	{
		return 0;
	}
}
